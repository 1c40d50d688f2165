/*
 * The app's web server, which passes its folder argument unchanged to the MvcServer base.
 */
namespace QuareLia.SpeedCheck.Models
{
    using QuareLia.Common.WebHosting;

    public class SpeedCheckServer : MvcServer
    {
        public SpeedCheckServer(string fileFolder)
            : base(fileFolder)
        {
        }
    }
}
