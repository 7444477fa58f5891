/*
 * Pairs a request method with a route template; create gives a new NetworkRoute, so each request
 * fills its placeholders separately.
 */
using System;

namespace com.telbeno.common.network
{
    public class NetworkRouteConfig
    {
        public RequestMethod method;
        public String route;

        public NetworkRouteConfig(RequestMethod pMethod, String pRoute)
        {
            method = pMethod;
            route = pRoute;
        }

        public NetworkRoute create()
        {
            return new NetworkRoute(this);
        }
    }
}
