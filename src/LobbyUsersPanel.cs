/*
 * Each frame shows the Photon count of players currently in rooms; its init and destroy hooks do
 * nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class LobbyUsersPanel : MonoBehaviour, IInitializableUI
{
    [SerializeField]
    private Text usersText;

    public void OnInitializeUI()
    {
    }

    private void OnDestroy()
    {
    }

    private void Update()
    {
        usersText.text = PhotonNetwork.countOfPlayersInRooms.ToString();
    }
}
