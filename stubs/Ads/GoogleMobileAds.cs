// Stand-in for Google Mobile Ads (GoogleMobileAds.Api), which the scripts only import: a namespace exists only while it holds a type.
namespace GoogleMobileAds.Api
{
    internal static class NamespacePlaceholder
    {
    }
}
