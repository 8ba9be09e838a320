/*
 * Enables the enter button only once BundlePatcher reports the patch has ended, rechecking at
 * start and on the pass and success events; the fail event is not handled, so a failure leaves it
 * disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameEnterButton : MonoBehaviour
{
    [SerializeField] private BundlePatcher bundlePatcher;
    [SerializeField] private Button myButton;

    // Start is called before the first frame update
    void Start()
    {
        UpdateButtonState();
        bundlePatcher.PatchPassEvent += UpdateButtonState;
        bundlePatcher.PatchSuccessEvent += UpdateButtonState;
    }

    private void OnDestroy()
    {
        bundlePatcher.PatchPassEvent -= UpdateButtonState;
        bundlePatcher.PatchSuccessEvent -= UpdateButtonState;
    }

    private void UpdateButtonState()
    {
        myButton.interactable = bundlePatcher.IsPatchingEnd;
    }

    // Update is called once per frame
    void Update()
    {

    }
}
