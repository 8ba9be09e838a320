/*
 * iPhone players get iosUrl, and every other platform gets androidUrl.
 */
using UnityEngine;

public class UrlButton : MonoBehaviour
{
    [SerializeField]
    private string androidUrl;

    [SerializeField]
    private string iosUrl;

    public void PressUrlButton()
    {
        Application.OpenURL(Application.platform == RuntimePlatform.IPhonePlayer ? iosUrl : androidUrl);
    }
}
