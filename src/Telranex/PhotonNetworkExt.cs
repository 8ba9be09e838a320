/*
 * Sets or clears Photon custom properties on a player or room, one key at a time. Every method
 * clears and refills the same two static Hashtables before sending, so they only ever hold the
 * current call's entries. Two calls running at once would overwrite each other's entries.
 */
using ExitGames.Client.Photon;

namespace Telranex
{
    public static class PhotonNetworkExt
    {
        private static Hashtable properties = new Hashtable();
        private static Hashtable expectedValues = new Hashtable();

        public static void SetCustomProperty(this PhotonPlayer player, string propertyKey, object propertyValue)
        {
            properties.Clear();
            properties.Add(propertyKey, propertyValue);
            player.SetCustomProperties(properties);
        }

        /// <summary>
        /// expectedValues goes in as the expected properties, so the change applies only if the key
        /// currently holds expectedValue.
        /// </summary>
        public static void SetCustomProperty(this PhotonPlayer player, string propertyKey, object propertyValue, object expectedValue)
        {
            properties.Clear();
            properties.Add(propertyKey, propertyValue);
            expectedValues.Clear();
            expectedValues.Add(propertyKey, expectedValue);
            player.SetCustomProperties(properties, expectedValues);
        }

        public static void SetCustomProperty(this Room room, string propertyKey, object propertyValue)
        {
            properties.Clear();
            properties.Add(propertyKey, propertyValue);
            room.SetCustomProperties(properties);
        }

        public static void SetCustomProperty(this Room room, string propertyKey, object propertyValue, object expectedValue)
        {
            properties.Clear();
            properties.Add(propertyKey, propertyValue);
            expectedValues.Clear();
            expectedValues.Add(propertyKey, expectedValue);
            room.SetCustomProperties(properties, expectedValues);
        }


        /// <summary>
        /// Sends null for every key the player currently has, which Photon treats as removing that
        /// property.
        /// </summary>
        public static void ClearCustomProperties(this PhotonPlayer player)
        {
            properties.Clear();
            foreach (var item in player.CustomProperties)
            {
                properties.Add(item.Key, null);
            }
            player.SetCustomProperties(properties);
        }
    }
}
