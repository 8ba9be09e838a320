/*
 * When the skybox material is named NatureDaySkybox, turns it each frame at the SettingsManager
 * speed.
 */
using System.Collections;
using UnityEngine;

public class SkyboxRotate : MonoBehaviour
{
    private void Start()
    {
        if (RenderSettings.skybox == null)
        {
            return;
        }

        if (RenderSettings.skybox.name == "NatureDaySkybox")
        {
            StartCoroutine(RotateSkybox());
        }
    }

    private IEnumerator RotateSkybox()
    {
        while (true)
        {
            // Angle is Time.time times the speed, modulo 360; at t = 100 with speed 5, 500 % 360 =
            // 140.
            RenderSettings.skybox.SetFloat("_Rotation", Time.time * ManagerBase<SettingsManager>.Instance.skyboxRotateSpeed % 360f);
            yield return null;
        }
    }
}
