/*
 * Routes that read and set the selected language code in the shared app settings, and open a given
 * web address with the system's default handler.
 */
namespace QuareLia.SpeedCheck.Controllers
{
    using System;
    using System.Diagnostics;
    using QuareLia.Common.WebHosting.Mvc;
    using QuareLia.SpeedCheck.Models;

    public class SettingsController : ApiController
    {
        [Route("settings/get-language-code")]
        public IActionResult GetLanguageCode()
        {
            return this.String(AppCore.AppSettings.SelectedLanguage);
        }

        [Route("settings/set-language-code")]
        public void SetLanguageCode()
        {
            var value = this.Parameters["code"];
            // The change is kept only in memory until AppCore.Shutdown saves the settings.
            AppCore.AppSettings.SelectedLanguage = value;
        }

        [Route("launch/url")]
        public void LaunchUrl()
        {
            var targetUrl = this.Parameters["url"];
            // Only absolute http or https URIs reach Process.Start. Other schemes and relative or
            // malformed text are ignored.
            if (Uri.TryCreate(targetUrl, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(uri.AbsoluteUri);
            }
        }
    }
}
