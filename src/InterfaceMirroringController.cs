/*
 * Flips child UI elements between left-hand and right-hand layouts to follow the hand setting in
 * SettingsManager. OnInitializeUI collects every MirroringUIObject under this object and runs one
 * pass at once. It then reruns the same pass when a save load ends or the mirroring panel raises
 * its event. A pass does work only if the setting differs from the cached currentHandUse, so
 * repeated triggers with no change leave the layout alone. A real change mirrors the alignments,
 * anchors, positions and pivots of each collected element, then raises changeUISideEvent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InterfaceMirroringController : MonoBehaviour, IInitializableUI
{
    public delegate void ChangeUISideHandler();
    public static event ChangeUISideHandler changeUISideEvent;

    public enum HandUse
    {
        LeftHand,
        RightHand
    }

    private List<MirroringUIObject> mirroringUIObjects = new List<MirroringUIObject>();

    /// <summary>
    /// The cache starts at RightHand, so the layout as built in the scene counts as the right-hand
    /// one; if the setting is already RightHand at start, the first pass changes nothing.
    /// </summary>
    private HandUse currentHandUse = HandUse.RightHand;

    public void OnInitializeUI()
    {
        // Passing true includes inactive children; elements added under this object later are not
        // in the list.
        mirroringUIObjects = new List<MirroringUIObject>(GetComponentsInChildren<MirroringUIObject>(true));
        ChangeUISide();
        SaveManager.LoadEndEvent += OnLoadEnd;
        MirroringUIPanel.mirroringUIEvent += OnMirroringUI;
    }

    private void OnDestroy()
    {
        SaveManager.LoadEndEvent -= OnLoadEnd;
        MirroringUIPanel.mirroringUIEvent -= OnMirroringUI;
    }
    
    private void OnLoadEnd()
    {
        ChangeUISide();
    }

    private void OnMirroringUI()
    {
        ChangeUISide();
    }

    private void ChangeUISide()
    {
        // Comparing against the cache matters because each pass swaps sides, so a second pass for
        // the same setting would undo the first.
        if (currentHandUse != ManagerBase<SettingsManager>.Instance.handUse)
        {
            currentHandUse = ManagerBase<SettingsManager>.Instance.handUse;
            foreach (var child in mirroringUIObjects)
            {
                if (child.layoutGroup != null)
                {
                    // Only the four upper and lower corner alignments swap; middle and centre
                    // alignments are left as they are.
                    if (child.layoutGroup.childAlignment == TextAnchor.UpperLeft)
                    {
                        child.layoutGroup.childAlignment = TextAnchor.UpperRight;
                    }
                    else if (child.layoutGroup.childAlignment == TextAnchor.UpperRight)
                    {
                        child.layoutGroup.childAlignment = TextAnchor.UpperLeft;
                    }
                    else if (child.layoutGroup.childAlignment == TextAnchor.LowerLeft)
                    {
                        child.layoutGroup.childAlignment = TextAnchor.LowerRight;
                    }
                    else if (child.layoutGroup.childAlignment == TextAnchor.LowerRight)
                    {
                        child.layoutGroup.childAlignment = TextAnchor.LowerLeft;
                    }
                }

                if (child.text != null)
                {
                    // Only MiddleLeft and MiddleRight are swapped; centred text stays centred.
                    if (child.text.alignment == TextAnchor.MiddleLeft)
                    {
                        child.text.alignment = TextAnchor.MiddleRight;
                    }
                    else if (child.text.alignment == TextAnchor.MiddleRight)
                    {
                        child.text.alignment = TextAnchor.MiddleLeft;
                    }
                }

                // Anchors pinned at x 0 move to 1, and any other pair, including stretched ones,
                // ends at 0. The x offset is then negated so the element keeps its distance from
                // the new edge: 40 from the left edge becomes -40 from the right.
                float xOffset = child.currentRectTransform.anchoredPosition.x;
                if (child.currentRectTransform.anchorMax.x == 0 && child.currentRectTransform.anchorMin.x == 0)
                {
                    child.currentRectTransform.anchorMax = new Vector2(1, child.currentRectTransform.anchorMax.y);
                    child.currentRectTransform.anchorMin = new Vector2(1, child.currentRectTransform.anchorMin.y);
                }
                else
                {
                    child.currentRectTransform.anchorMax = new Vector2(0, child.currentRectTransform.anchorMax.y);
                    child.currentRectTransform.anchorMin = new Vector2(0, child.currentRectTransform.anchorMin.y);
                }
                child.currentRectTransform.anchoredPosition = new Vector2(xOffset * -1, child.currentRectTransform.anchoredPosition.y);

                if (child.piviotChange != null)
                {
                    // A pivot x of 0 becomes 1, and any other value, including 0.5, becomes 0.
                    if (child.piviotChange.pivot.x == 0)
                    {
                        child.piviotChange.pivot = new Vector2(1, child.piviotChange.pivot.y);
                    }
                    else
                    {
                        child.piviotChange.pivot = new Vector2(0, child.piviotChange.pivot.y);
                    }
                }

                if (child.childRectTransform != null)
                {
                    // The inner rect moves across by twice its own width plus the outer rect's
                    // width. A 50-wide child in a 200-wide element moves 300 units: left for
                    // RightHand, right for LeftHand.
                    float childOffset = 2 * child.childRectTransform.rect.width + child.currentRectTransform.rect.width;

                    if (currentHandUse == HandUse.RightHand) {
                        child.childRectTransform.anchoredPosition = new Vector2(child.childRectTransform.anchoredPosition.x - childOffset, child.childRectTransform.anchoredPosition.y);
                    }
                    else {
                        child.childRectTransform.anchoredPosition = new Vector2(child.childRectTransform.anchoredPosition.x + childOffset, child.childRectTransform.anchoredPosition.y);
                    }
                }
            }

            // Raised only after every element has been flipped, and only when the setting really
            // changed.
            changeUISideEvent?.Invoke();
        }
    }
}
