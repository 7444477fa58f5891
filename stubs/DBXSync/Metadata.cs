// Stand-in for the Dropbox Sync asset's Metadata: what a finished transfer gives back about the file.
namespace DBXSync
{
    public class Metadata
    {
    }
}
