/*
 * Marks a parameterless controller method with the request path it serves.
 */
namespace QuareLia.Common.WebHosting.Mvc {
    using System;

    public class RouteAttribute : Attribute {
        public string Url { get; set; }

        public RouteAttribute(string url) {
            this.Url = url;
        }
    }
}
