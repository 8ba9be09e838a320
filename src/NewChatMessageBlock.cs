/*
 * Holds UI references for one chat message block (text, sticker, localization and layout) plus a
 * visualize flag.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class NewChatMessageBlock : MonoBehaviour
{
	public Text message;
	public CanvasGroup canvasGroup;
	public Image sticker;
	public LayoutElement layoutElement;
	
	public bool needVisualize;
	
	public Localize chatMessageLocalize;
	public LocalizationParamsManager paramsManager;
	
	public RectTransform rectTransform;
}
