/*
 * Plain holder of Inspector-set references to two rects, a vertical layout group, a child rect and
 * a text.
 */
using UnityEngine;
using UnityEngine.UI;

public class MirroringUIObject : MonoBehaviour
{
    public RectTransform currentRectTransform;
    public RectTransform piviotChange;
    public VerticalLayoutGroup layoutGroup;
    public RectTransform childRectTransform;
    public Text text;
}
