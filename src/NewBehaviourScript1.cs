/*
 * Keeps its GameObject alive when a new scene loads.
 */
using UnityEngine;

public class NewBehaviourScript1 : MonoBehaviour
{
    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}
