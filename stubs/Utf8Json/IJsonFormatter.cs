// Stand-in for Utf8Json's Utf8Json.IJsonFormatter: the untyped base of every formatter.
namespace Utf8Json
{
    public interface IJsonFormatter
    {
    }
}
