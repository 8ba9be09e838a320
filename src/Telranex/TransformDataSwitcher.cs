/*
 * Declares an empty MonoBehaviour with no fields or behaviour.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Telranex
{
    public class TransformDataSwitcher : MonoBehaviour
    {
    }
}
