/*
 * Holds the camera controller linked to this trigger object; it has no logic of its own.
 */
using UnityEngine;

public class CamTrigger : MonoBehaviour
{
    public CamControllerBase camController;
}
