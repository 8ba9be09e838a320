/*
 * Holds references for a two-part notification: localized left text with parameters, plus right
 * text and panel.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class DoubleNotificationPanel : MonoBehaviour
{
	public Localize leftTextLoc;
	public LocalizationParamsManager leftTextParamsManager;
	
	public Text leftText;
	public Text rightText;
	
	public GameObject rightPanel;
}
