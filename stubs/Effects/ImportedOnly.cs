// Stand-in for the namespaces the scripts only import (Earth Sky Weather, Save Game Free serializers, Pool Manager): a namespace exists only while it holds a type.
namespace DigitalRuby.EarthSkyWeather
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace BayatGames.SaveGameFree.Serializers
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace PathologicalGames
{
    internal static class NamespacePlaceholder
    {
    }
}
