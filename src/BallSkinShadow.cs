/*
 * Keeps a shadow renderer under the owner's ball skin. Each physics step it moves to the skin and
 * casts a ray straight down, up to maxShadowDist, against the mask. It sits on the hit point,
 * aligned to the surface normal, only when the hit collider's tag is listed. Nothing is wired up
 * in the Menu scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BallSkinShadow : SkinBase<BallSkinShadow>
{
	[SerializeField]
	private LayerMask shadowSurfaceMask;

	[SerializeField]
	private List<string> shadowSurfaceTags;

	[SerializeField]
	private float maxShadowDist = 3f;

	[SerializeField]
	private Renderer rend;

	private BallSkinTransform mySkinTransform;

	protected override void OnInit()
	{
		if (!(SceneManager.GetActiveScene().name == "Menu"))
		{
			BallSkinTransform.SpawnEvent += OnModelSpawn;
			OnModelSpawn();
			// A backup object starts hidden and is shown only while in backup state.
			if (base.IsBackupObj)
			{
				rend.enabled = false;
			}
		}
	}

	protected override void OnDestroyInherit()
	{
		BallSkinTransform.SpawnEvent -= OnModelSpawn;
	}

	protected override void OnSwitchBackupState()
	{
		if (base.IsBackupState)
		{
			mySkinTransform = SkinBase<BallSkinTransform>.BackupInstance;
			UpdateShadow();
			rend.enabled = true;
		}
		else
		{
			rend.enabled = false;
		}
	}

	protected override void OnRestoreFromBackup()
	{
	}

	private void OnModelSpawn()
	{
		mySkinTransform = SkinBase<BallSkinTransform>.instances.Find((BallSkinTransform x) => x.photonView.owner == photonView.owner);
	}

	private void FixedUpdate()
	{
		UpdateShadow();
	}

	private void UpdateShadow()
	{
		if (!(mySkinTransform != null))
		{
			return;
		}
		base.transform.position = mySkinTransform.transform.position;
		if (Physics.Raycast(base.transform.position, Vector3.down, out var hitInfo, maxShadowDist, shadowSurfaceMask.value))
		{
			// A hit on a masked layer with an unlisted tag still hides the shadow.
			if (shadowSurfaceTags.Find((string x) => x == hitInfo.collider.tag) != null)
			{
				base.transform.position = hitInfo.point;
				base.transform.up = hitInfo.normal;
				rend.enabled = true;
			}
			else
			{
				rend.enabled = false;
			}
		}
		else
		{
			rend.enabled = false;
		}
	}
}
