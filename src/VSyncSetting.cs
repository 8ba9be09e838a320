using UnityEngine;


/// <summary>
/// This component has no members and no behaviour.
/// </summary>
public class VSyncSetting : MonoBehaviour
{
}
