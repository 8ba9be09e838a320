/*
 * Forwards a button press to the shared SaveManager's cloud save.
 */
using UnityEngine;

public class SaveToCloudButton : MonoBehaviour
{
    public void SaveToCloud()
    {
        ManagerBase<SaveManager>.Instance.SaveToCloud();
    }
}
