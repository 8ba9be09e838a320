// Stand-in for the Facebook SDK (Facebook.Unity), which the scripts only import: a namespace exists only while it holds a type.
namespace Facebook.Unity
{
    internal static class NamespacePlaceholder
    {
    }
}
