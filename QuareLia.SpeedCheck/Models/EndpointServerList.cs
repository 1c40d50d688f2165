/*
 * Loads servers.json from the program folder into a map from region name to server array, through
 * a single shared instance. Each server gets its region as Location, and the region names are kept
 * sorted. A random server of a region is handed out on request.
 */
namespace QuareLia.SpeedCheck.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using QuareLia.Common;

    public class EndpointServerList
    {
        const string ServerListFile = "servers.json";

        /// <summary>
        /// The instance, and so the file load, is created when the type is first used.
        /// </summary>
        public static EndpointServerList Instance = new EndpointServerList();

        public Dictionary<string, EndpointServerInfo[]> Servers { get; set; }

        public IEnumerable<string> ServerRegions { get; private set; }

        Random Random { get; set; } = new Random();

        EndpointServerList()
        {
            this.LoadServerList();
        }

        void LoadServerList()
        {
            var path = CommonUtils.CombineProgramFolder(ServerListFile);
            this.Servers = CommonUtils.DeserializeJsonFile<Dictionary<string, EndpointServerInfo[]>>(path);

            // The region names are sorted once with the default string comparer and copied into a
            // list.
            this.ServerRegions = this.Servers.Keys.OrderBy(q => q).ToList();

            foreach (var item in this.Servers)
            {
                foreach (var i in item.Value)
                {
                    // Location comes from the map key, so the JSON entries need not carry it.
                    i.Location = item.Key;
                }
            }
        }

        public EndpointServerInfo GetRandomServer(string regionName)
        {
            this.Servers.TryGetValue(regionName, out var list);
            // An unknown region gives null.
            if (list == null) return null;

            // Next(n) returns an index from 0 to n - 1, so each server of the region is equally
            // likely.
            return list[Random.Next(list.Length)];
        }
    }

    public class EndpointServerInfo
    {
        public string Ip { get; set; }

        public int Port { get; set; }

        public string Location { get; set; }
    }
}
