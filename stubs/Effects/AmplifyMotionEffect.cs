// Stand-in for the Amplify Motion asset's AmplifyMotionEffect (camera motion blur): a plain behaviour; the game only switches it on and off.
using UnityEngine;

public class AmplifyMotionEffect : MonoBehaviour
{
}
