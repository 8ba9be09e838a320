/*
 * Sets the layout group's child alignment from the hand-use setting, reapplying it on Start, on
 * initialization and on each UI side-change event until destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class AchievmentNotification : MonoBehaviour, IInitializableUI
{
	[SerializeField]
	private VerticalLayoutGroup layoutGroup;
	
	public void OnInitializeUI()
	{
		OnChangeUISide();
		InterfaceMirroringController.changeUISideEvent += OnChangeUISide;
	}

	private void Start()
	{
		OnChangeUISide();
	}

	private void OnDestroy()
	{
		InterfaceMirroringController.changeUISideEvent -= OnChangeUISide;
	}
	
	private void OnChangeUISide()
	{
		// Right-hand use anchors children upper-left; any other hand setting falls through to
		// upper-right.
		if (ManagerBase<SettingsManager>.Instance.handUse == InterfaceMirroringController.HandUse.RightHand)
		{
			layoutGroup.childAlignment = TextAnchor.UpperLeft;
			return;
		}
		layoutGroup.childAlignment = TextAnchor.UpperRight;
	}
}
