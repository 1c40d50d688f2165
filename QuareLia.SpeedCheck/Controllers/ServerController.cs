/*
 * Web routes that list regions, pick a random server in a region, start a download test against
 * one, and report a test's progress by id. Testers live in a static dictionary shared by all
 * requests. This lets a later status call find a tester that a download call created. The download
 * route returns the tester as JSON, and its Id is the key for polling.
 */
namespace QuareLia.SpeedCheck.Controllers
{
    using System.Collections.Generic;
    using QuareLia.Common.WebHosting.Mvc;
    using QuareLia.SpeedCheck.Models;
    using System.Net;

    public class ServerController : ApiController
    {
        static Dictionary<string, ConnectionTester> Testers = new Dictionary<string, ConnectionTester>();

        [Route("server/regions")]
        public IActionResult<IEnumerable<string>> GetRegionList()
        {
            return this.Json(EndpointServerList.Instance.ServerRegions);
        }

        [Route("server/details")]
        public IActionResult<EndpointServerInfo> GetServer()
        {
            var regionName = this.Parameters["region"];
            var info = EndpointServerList.Instance.GetRandomServer(regionName);
            return this.Json(info);
        }

        [Route("server/download")]
        public IActionResult<ConnectionTester> TestDownload()
        {
            // The "server" parameter is used as a region name, and a random server of that region
            // is tested.
            var regionName = this.Parameters["server"];
            var info = EndpointServerList.Instance.GetRandomServer(regionName);

            var tester = new ConnectionTester(info.Ip, info.Port);
            // The tester is stored before Start so that a status poll can find it as soon as the
            // id is known.
            Testers[tester.Id] = tester;
            tester.Start(ConnectionTesterOperation.Download);

            return this.Json(tester);
        }

        [Route("tester/status")]
        public IActionResult GetStatus()
        {
            var id = this.Parameters["id"];

            Testers.TryGetValue(id, out var tester);
            // An unknown id gives a 404 status instead of a JSON body.
            if (tester == null) return this.StatusCode(HttpStatusCode.NotFound);

            return this.Json(tester);
        }
    }
}
