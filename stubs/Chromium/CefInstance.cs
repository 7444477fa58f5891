// Stand-in for the embedded Chromium browser plugin's page instance. With no browser engine it
// never initializes and a script sent to it has no page to run on.
public class CefInstance
{
    public bool IsInitialized => false;

    public void Eval(string script)
    {
    }
}
