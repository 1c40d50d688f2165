/*
 * Exposes a "log" route that hands its "message" parameter to the server's WriteLog and returns an
 * empty result.
 */
namespace QuareLia.SpeedCheck.Controllers
{
    using QuareLia.Common.WebHosting.Mvc;

    public class LogController : ApiController
    {
        [Route("log")]
        public IActionResult Log()
        {
            var message = this.Parameters["message"];

            this.Server.WriteLog(message);

            return new EmptyActionResult();
        }
    }
}
