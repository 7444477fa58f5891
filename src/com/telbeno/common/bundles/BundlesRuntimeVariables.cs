/*
 * Process-wide mutable holder for a bundles URL string.
 */
namespace com.telbeno.common.bundles
{
    public static class BundlesRuntimeVariables
    {
        public static string bundlesURL;
    }
}
