/*
 * Shows the panel only while a patch is running: from BundlePatcher's start event until
 * IsPatchingEnd turns true on pass or success. It starts hidden, since isStartPatching is false on
 * the first check.
 */
using UnityEngine;

public class PatchingPanel : MonoBehaviour
{
    [SerializeField] private BundlePatcher bundlePatcher;

    private bool isStartPatching;

    // Start is called before the first frame update
    void Start()
    {
        bundlePatcher.PatchStartEvent += OnStartPatching;
        bundlePatcher.PatchPassEvent += UpdatePanelState;
        bundlePatcher.PatchSuccessEvent += UpdatePanelState;
        UpdatePanelState();
    }

    private void OnDestroy()
    {
        bundlePatcher.PatchStartEvent -= OnStartPatching;
        bundlePatcher.PatchPassEvent -= UpdatePanelState;
        bundlePatcher.PatchSuccessEvent -= UpdatePanelState;
    }

    private void OnStartPatching()
    {
        isStartPatching = true;
        UpdatePanelState();
    }

    private void UpdatePanelState()
    {
        // A pass without an earlier start event keeps the panel hidden, because isStartPatching
        // stays false.
        gameObject.SetActive(isStartPatching && !bundlePatcher.IsPatchingEnd);
    }

    private void DisablePanel()
    {
        gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
