// Stand-in for PUN classic's PhotonPlayer: one client in the current room as this client knows it (ID, name, custom properties).
using System.Linq;
using ExitGames.Client.Photon;

public class PhotonPlayer
{
    internal PhotonPlayer(bool isLocal, int id, string nickName, Hashtable properties = null)
    {
        IsLocal = isLocal;
        ID = id;
        NickName = nickName;
        CustomProperties = properties ?? new Hashtable();
    }

    public int ID { get; internal set; }
    public bool IsLocal { get; }
    public bool IsInactive { get; internal set; }
    public Hashtable CustomProperties { get; internal set; }
    public bool IsMasterClient => PhotonNetwork.offlineMode ? IsLocal : PhotonNetwork.room != null && PhotonNetwork.room.MasterClientId == ID;

    string nickName;

    public string NickName
    {
        get => nickName;
        set
        {
            // The null check lets the constructor set the first name of any player, remote ones
            // included; PUN's setter refuses every change to a remote player's name.
            if (nickName != null && !IsLocal)
            {
                UnityEngine.Debug.LogError("Error: Cannot change the name of a remote player!");
                return;
            }
            // Only null is ignored here, so an empty name is accepted, whereas PUN's setter also
            // ignores an empty string.
            if (value == null || value == nickName)
            {
                return;
            }
            nickName = value;
            if (IsLocal && PhotonNetwork.LocalMember != null)
            {
                PhotonNetwork.LocalMember.NickName = value;
            }
        }
    }

    public static PhotonPlayer Find(int ID)
    {
        if (PhotonNetwork.player.ID == ID)
        {
            return PhotonNetwork.player;
        }
        return PhotonNetwork.room?.players.FirstOrDefault(p => p.ID == ID);
    }

    // A null value removes the key. Without expected values the change applies at once (callback included); with them, on the next frame if they match.
    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null)
    {
        if (propertiesToSet == null)
        {
            return;
        }
        var props = new Hashtable(propertiesToSet);
        Room room = PhotonNetwork.room;
        if (PhotonNetwork.offlineMode || room == null || room.cloud == null)
        {
            if ((IsLocal || room?.players.Contains(this) == true) && PhotonCloud.Matches(CustomProperties, expectedValues))
            {
                PhotonCloud.Merge(CustomProperties, props);
                PhotonNetwork.Send("OnPhotonPlayerPropertiesChanged", new object[] { this, props });
            }
            return;
        }
        PhotonCloud.Member member = room.cloud.members.FirstOrDefault(m => m.ActorId == ID);
        if (member == null || !room.players.Contains(this))
        {
            return;
        }
        if (expectedValues == null || expectedValues.Count == 0)
        {
            PhotonCloud.Merge(CustomProperties, props);
            PhotonCloud.Merge(member.props, props);
            PhotonNetwork.Send("OnPhotonPlayerPropertiesChanged", new object[] { this, props });
            return;
        }
        var expected = new Hashtable(expectedValues);
        PhotonNetwork.Later(() =>
        {
            if (PhotonCloud.Matches(member.props, expected))
            {
                PhotonCloud.Merge(member.props, props);
                PhotonNetwork.OnPlayerProps(room.cloud, ID, props);
            }
            else
            {
                UnityEngine.Debug.LogWarning("SetCustomProperties of player " + this + " refused: an expected value does not match.");
            }
        });
    }

    public override bool Equals(object obj) => obj is PhotonPlayer p && p.ID == ID;
    public override int GetHashCode() => ID;

    public override string ToString()
    {
        string name = string.IsNullOrEmpty(NickName) ? $"#{ID:00}" : $"'{NickName}'";
        return name + (IsInactive ? " (inactive)" : "") + (IsMasterClient ? " (master)" : "");
    }
}
