/*
 * Checks DefaultJsConnector and FileAppSettings directly, without starting the app: text lookup
 * with its fallback, the events the connector raises, and setting values by property name.
 */
namespace QuareLia.Tests
{
    using System.IO;
    using QuareLia.Common;
    using QuareLia.SpeedCheck.Models;
    using Xunit;

    /// <summary>
    /// The rules of the common library's own calls: DefaultJsConnector and the settings.
    /// </summary>
    public class CommonTests
    {
        [Fact]
        public void JsConnectorGivesTextsAndFallsBackToTheKey()
        {
            var connector = new DefaultJsConnector();
            // Before any texts are set, GetText returns the key itself.
            Assert.Equal("title", connector.GetText("title"));

            connector.SetLanguageTexts(@"{ ""title"": ""Geschwindigkeit"" }");
            Assert.Equal("Geschwindigkeit", connector.GetText("title"));
            // A key absent from the loaded JSON also falls back to the key.
            Assert.Equal("missing", connector.GetText("missing"));
        }

        [Fact]
        public void JsConnectorRaisesItsLogAndScriptEvents()
        {
            var connector = new DefaultJsConnector();
            ScriptLogEventArgs logged = null;
            InvokeScriptEventArgs invoked = null;
            connector.ScriptLog += (sender, e) => logged = e;
            connector.InvokeJavascript += (sender, e) => invoked = e;

            connector.Log("page loaded");
            connector.SetHtmlLoading("Loading", 40, "4 of 10");

            Assert.Equal("page loaded", logged.Message);
            Assert.Equal("setLoadingProgress", invoked.MethodName);
            // The three arguments must arrive in call order; Assert.Equal compares the boxed
            // elements, so 40 has to stay an int.
            Assert.Equal(new object[] { "Loading", 40, "4 of 10" }, invoked.Arguments);
        }

        [Fact]
        public void SettingsSetValuesByNameAndLoadDefaultsWithoutAFile()
        {
            // Removing the file first makes Load return defaults, where SelectedLanguage is null.
            File.Delete(FileAppSettings.SettingsFilePath);
            var settings = FileAppSettings.Load<SpeedCheckAppSettings>();
            Assert.Null(settings.SelectedLanguage);

            settings.SetValue("SelectedLanguage", "de");
            Assert.Equal("de", settings.SelectedLanguage);

            settings.SetValue("SelectedLanguage", 5);
            settings.SetValue("UnknownSetting", "fr");
            // A value of the wrong type and an unknown setting name are both ignored without
            // throwing, leaving the earlier value in place.
            Assert.Equal("de", settings.SelectedLanguage);
        }
    }
}
