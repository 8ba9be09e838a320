/*
 * Re-raises Unity's trigger and collision callbacks on this object as public events, so other
 * components can react to this collider without being attached to it. Each callback checks for
 * subscribers first and passes the Collider or Collision on unchanged.
 */
using UnityEngine;

/// <summary>
/// A Collider is required for these physics callbacks to be raised on this object.
/// </summary>
[RequireComponent(typeof(Collider))]
public class TriggerEvents : MonoBehaviour
{
    public delegate void TriggerEventHandler(Collider other);
    public event TriggerEventHandler TriggerEnterEvent;
    public event TriggerEventHandler TriggerExitEvent;
    public event TriggerEventHandler TriggerStayEvent;

    public delegate void CollisionEventHandler(Collision collision);
    public event CollisionEventHandler CollisionEnterEvent;
    public event CollisionEventHandler CollisionExitEvent;
    public event CollisionEventHandler CollisionStayEvent;

    private void OnTriggerEnter(Collider other)
    {
        if (TriggerEnterEvent != null)
            TriggerEnterEvent(other);
    }

    /// <summary>
    /// Stay callbacks repeat on each physics step while the contact lasts.
    /// </summary>
    private void OnTriggerStay(Collider other)
    {
        if (TriggerStayEvent != null)
            TriggerStayEvent(other);
    }

    private void OnTriggerExit(Collider other)
    {
        if (TriggerExitEvent != null)
            TriggerExitEvent(other);
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (CollisionEnterEvent != null)
            CollisionEnterEvent(collision);
    }

    private void OnCollisionStay(Collision collision)
    {
        if (CollisionStayEvent != null)
            CollisionStayEvent(collision);
    }

    private void OnCollisionExit(Collision collision)
    {
        if (CollisionExitEvent != null)
            CollisionExitEvent(collision);
    }
}
