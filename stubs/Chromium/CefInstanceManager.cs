// Stand-in for the embedded Chromium browser plugin's connection to the browser process; with no
// process there is never a connection.
public class CefInstanceManager
{
    public bool IsConnected()
    {
        return false;
    }
}
