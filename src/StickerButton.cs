/*
 * Sends its sprite through the chat found in the scene at Start, toggles the sticker panel, then
 * raises a static event for listeners.
 */
using System;
using UnityEngine;

public class StickerButton : MonoBehaviour
{
	public static event Action sendStickerEvent;

	[SerializeField]
	private int stickerSize = 36;
	
	private NewChat chat;
	public Sprite sticker;
	
	private void Start()
	{
		chat = FindObjectOfType<NewChat>();
	}
	
	public void SendSticker()
	{
		chat.SendSticker(sticker);
		chat.OpenOrCloseStickerPanel();
		sendStickerEvent?.Invoke();
	}
}
