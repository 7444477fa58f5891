/*
 * Keeps named server endpoints and joins one with a NetworkRoute into a full request URL. Each
 * endpoint is parsed once, when configured, into protocol, host, port and base path, and to() puts
 * those parts back together with the route's filled path appended.
 */
using System;
using System.Collections.Generic;

namespace com.telbeno.common.network
{
    public class NetworkEndpoints
    {
        private Dictionary<string, Endpoint> map = new Dictionary<string, Endpoint>();

        public class Endpoint
        {
            public string endPointId;
            public string protocol;
            public string hostname;
            public int port;

            public string serverPath = "";

            public Endpoint(string url)
            {
                parseUrl(url);
            }

            public void parseUrl(string url)
            {
                int protocolIndex = url.IndexOf("://");
                protocol = url.Substring(0, protocolIndex);

                url = url.Substring(protocolIndex + 3);

                int pathStartIndex = url.IndexOf("/");
                if (pathStartIndex > -1)
                {
                    serverPath = url.Substring(pathStartIndex);
                    url = url.Substring(0, pathStartIndex);
                }

                int portStartIndex = url.IndexOf(":");
                if (portStartIndex > -1)
                {
                    hostname = url.Substring(0, portStartIndex);
                    port = Convert.ToInt32(url.Substring(portStartIndex + 1));
                }
                else
                {
                    hostname = url;
                    // Without an explicit port, https gets 443 and any other protocol gets 80.
                    port = protocol == "https" ? 443 : 80;
                }
            }


            public string to(NetworkRoute route)
            {
                // The port is always written out, so a default port still appears, as in ":443".
                return $"{protocol}://{hostname}:{port.ToString()}{serverPath}{route}";
            }
        }

        public void config(string endPointId, string url)
        {
            config(endPointId, new Endpoint(url));
        }

        public void config(string endPointId, Endpoint endpoint)
        {
            map[endPointId] = endpoint;
        }

        /// <summary>
        /// An id never passed to config makes the dictionary lookup throw KeyNotFoundException.
        /// </summary>
        public string to(string endPointId, NetworkRoute route)
        {
            return map[endPointId].to(route);
        }
    }

}
