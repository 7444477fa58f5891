/*
 * Two-valued outcome, ok or error, for network operations.
 */
namespace com.telbeno.common.network
{
    public enum Status
    {
        ok,
        error
    }
}
