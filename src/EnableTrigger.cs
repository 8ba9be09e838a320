/*
 * Activates every listed object while the spawned ball is inside this trigger and deactivates them
 * when it leaves.
 */
using System.Collections.Generic;
using UnityEngine;
using Telranex;

public class EnableTrigger : MonoBehaviour
{
    [SerializeField]
    private List<GameObject> switchGameObjects;

    private void OnTriggerEnter(Collider other)
    {
        // Other colliders are ignored; the match is against the current BallSpawner.Ball object
        // itself.
        if(other.gameObject == BallSpawner.Ball)
        {
            switchGameObjects.ForEach(x => x.SetActive(true));
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject == BallSpawner.Ball)
        {
            switchGameObjects.ForEach(x => x.SetActive(false));
        }
    }
}
