/*
 * Holds one request's copy of a route template and fills its {name} placeholders through its own
 * StringFormatter. ToString gives the path that NetworkEndpoints appends to the endpoint URL.
 */
using com.telbeno.common.utils;
using System;

namespace com.telbeno.common.network
{
    public class NetworkRoute
    {
        public NetworkRouteConfig config;

        private StringFormatter formatter;

        public NetworkRoute(NetworkRouteConfig pConfig)
        {
            config = pConfig;
            formatter = new StringFormatter(config.route);
        }

        public NetworkRoute SET(String parameter, int value)
        {
            return SET(parameter, Convert.ToString(value));
        }

        /// <summary>
        /// Returns this so calls chain, as in SET("id", 7).SET("page", "2").
        /// </summary>
        public NetworkRoute SET(String parameter, String value)
        {
            formatter.Set("{" + parameter + "}", value);

            return this;
        }

        public override String ToString()
        {
            return formatter.ToString();
        }
    }
}
