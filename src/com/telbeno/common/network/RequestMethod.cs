/*
 * HTTP request verbs available to the network code: POST and GET.
 */
namespace com.telbeno.common.network
{
    public enum RequestMethod
    {
        POST,
        GET
    }
}
