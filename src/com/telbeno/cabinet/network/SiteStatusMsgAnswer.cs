namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// Answer of the site status request: the site's open state and its current drop, either null
    /// when the server sends none.
    /// </summary>
    public class SiteStatusMsgAnswer
    {
        public SiteStatusAnswer siteStatus;
        public DropStatusAnswer dropStatus;
    }
}
