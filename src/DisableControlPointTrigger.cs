/*
 * When any collider leaves this trigger, closes the parent golf hole's control point, but only if
 * that hole is in use and saved.
 */
using UnityEngine;

public class DisableControlPointTrigger : MonoBehaviour
{
    private GolfHole myGolfHole;

    private void Start()
    {
        myGolfHole = GetComponentInParent<GolfHole>();
    }

    private void OnTriggerExit(Collider other)
    {
        if(myGolfHole.IsGolfHoleUsed && myGolfHole.IsCPSaved)
        {
            myGolfHole.CloseCPAnim();
        }
    }
}
