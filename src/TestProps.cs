/*
 * Every frequency seconds, sends the same TEST entry to the local Photon player's custom
 * properties, reusing one Hashtable.
 */
using UnityEngine;
using ExitGames.Client.Photon;
public class TestProps : MonoBehaviour
{
    [SerializeField]
    private float frequency = 1;
    private float time = 0;
    private Hashtable props = new Hashtable { { "TEST", 123} };
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        time += Time.deltaTime;
        if (time > frequency)
        {
            // Resetting to zero drops the overshoot, so the real intervals run slightly longer
            // than frequency.
            time = 0;
            PhotonNetwork.player.SetCustomProperties(props);
        }
    }
}
