/*
 * Plays the laser-blow effect on a networked ball skin and then undoes it. When the ball's laser
 * blow starts or ends, the sync controller sends Photon RPCs to all clients, and each client runs
 * or stops a coroutine on its own copy. The coroutine swaps the owner's skin renderers to a
 * dissolve material and hides the halos and the trail. It also starts scrolling textures and plays
 * a particle burst while the skin dissolves and shrinks over time. The stop path restores each
 * saved material, scale and component state, so the trigger and stop RPCs are meant to come in
 * pairs. Backup-state switches and restores send the trigger again while a blow is still running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Telranex;
using UnityEngine;

public class BallSkinEffects : SkinBase<BallSkinEffects>, IFreezableSkinPart
{
	/// <summary>
	/// Remembers a renderer and the shared material it had before the dissolve material replaced
	/// it, so RestoreSkinGraphics can put it back.
	/// </summary>
	private class RendererMaterial
	{
		public Renderer renderer;

		public Material material;

		public RendererMaterial(Renderer renderer)
		{
			this.renderer = renderer;
			this.material = renderer.sharedMaterial;
		}
	}

	/// <summary>
	/// Grandchild of this object that hosts the instantiated particle prefab; it is active only
	/// while the effect runs.
	/// </summary>
	private GameObject laserBlowGO;

	[SerializeField]
	private GameObject particleSystemPrefab;

	private ParticleSystem laserBlowParticleSystem;

	[SerializeField]
	private GameObject ballPrefab;

	private BallLaserBeh ballLaserBeh;

	private BallSkinTransform ballSkinTransform;

	[SerializeField]
	private float blowTime = 3f;

	[SerializeField]
	private float particlesTime = 1f;

	[SerializeField]
	private float dissolveAmountEnd = 1f;

	[SerializeField]
	private float dissolveTime = 1f;

	[SerializeField]
	private float trailRemoveTime = 1f;

	[SerializeField]
	[Range(0f, 1f)]
	private float startSpeedPart = 0.5f;

	[SerializeField]
	private float startYForce = 1f;

	[SerializeField]
	private float endBallScalePart = 0.2f;

	[SerializeField]
	private float scaleTime = 1f;

	[SerializeField]
	private float textureScrollXSpeed = 30f;

	[SerializeField]
	private float textureScrollYSpeed = 30f;

	[SerializeField]
	[Header("Reshot skin crown")]
	private bool disableCrown = true;

	/// <summary>
	/// Filled when the effect swaps materials and emptied by RestoreSkinGraphics after each entry
	/// is put back.
	/// </summary>
	private List<RendererMaterial> prevMaterials = new List<RendererMaterial>();

	/// <summary>
	/// Handle of the effect coroutine; it stays set after the coroutine finishes until
	/// StopLaserEffectRPC clears it, so further triggers are ignored until a stop arrives.
	/// </summary>
	private Coroutine laserCor;

	[SerializeField]
	private Material dissolveMat;

	[SerializeField]
	private float dissolveAmountStart;

	[SerializeField]
	private Vector3 gravity;

	[SerializeField]
	private bool rotateParticles;

	/// <summary>
	/// The particle system's local x scale at init, used as the full size it shrinks from and is
	/// reset to.
	/// </summary>
	private float startParticlesScale;

	/// <summary>
	/// Only a potential sync controller listens to laser blow events, because the handlers send
	/// RPCs only when IsSyncController holds; every instance tracks skin spawns.
	/// </summary>
	protected override void OnInit()
	{
		if (base.IsSyncController)
		{
			base.transform.position = BallSpawner.Ball.transform.position;
		}
		// Expects the first child of the first child to be the particle host; the prefab is
		// spawned under it, and the host is then hidden until an effect starts.
		laserBlowGO = base.transform.GetChild(0).GetChild(0).gameObject;
		UnityEngine.Object.Instantiate(particleSystemPrefab, laserBlowGO.transform.position, laserBlowGO.transform.rotation, laserBlowGO.transform);
		laserBlowGO.SetActive(value: false);
		// includeInactive is needed because the host was just deactivated.
		laserBlowParticleSystem = laserBlowGO.GetComponentInChildren<ParticleSystem>(includeInactive: true);
		startParticlesScale = laserBlowParticleSystem.transform.localScale.x;
		// Uses the spawned ball when it exists, otherwise reads the component from the prefab.
		ballLaserBeh = (BallSpawner.Ball != null ? BallSpawner.Ball : ballPrefab).GetComponent<BallLaserBeh>();
		if (base.IsPotentialSyncController)
		{
			BallLaserBeh.LaserBlowStartEvent += OnLaserBlowStart;
			BallLaserBeh.LaserBlowEndEvent += OnLaserBlowEnd;
		}
		BallSkinTransform.SpawnEvent += OnSkinSpawn;
		OnSkinSpawn();
	}

	/// <summary>
	/// Unsubscribes unconditionally; removing a handler that was never added does nothing for C#
	/// events.
	/// </summary>
	protected override void OnDestroyInherit()
	{
		BallLaserBeh.LaserBlowStartEvent -= OnLaserBlowStart;
		BallLaserBeh.LaserBlowEndEvent -= OnLaserBlowEnd;
		BallSkinTransform.SpawnEvent -= OnSkinSpawn;
	}

	/// <summary>
	/// Sends the laser component's processing time, which the receiving coroutine uses as its
	/// starting effect time.
	/// </summary>
	private void OnLaserBlowStart()
	{
		if (base.IsSyncController)
		{
			RPC("TriggerLaserEffectRPC", PhotonTargets.All, ballLaserBeh.LaserBlowProcessingTime);
		}
	}

	private void OnLaserBlowEnd()
	{
		if (base.IsSyncController)
		{
			RPC("StopLaserEffectRPC", PhotonTargets.All);
		}
	}

	/// <summary>
	/// Re-resolves the skin transform owned by the same Photon player whenever a skin spawns;
	/// FixedUpdate follows it.
	/// </summary>
	private void OnSkinSpawn()
	{
		ballSkinTransform = SkinBase<BallSkinTransform>.instances.Find((BallSkinTransform x) => x.photonView.owner == photonView.owner);
	}

	/// <summary>
	/// On entering backup state, re-triggers the effect for everyone if a blow is still in
	/// progress; on leaving it, stops the effect on all clients.
	/// </summary>
	protected override void OnSwitchBackupState()
	{
		if (base.IsBackupState)
		{
			if (ballLaserBeh.IsLaserBlowProcessing)
			{
				RPC("TriggerLaserEffectRPC", PhotonTargets.All, ballLaserBeh.LaserBlowProcessingTime);
			}
		}
		else
		{
			RPC("StopLaserEffectRPC", PhotonTargets.All);
		}
	}

	/// <summary>
	/// Defers the re-trigger until the required skin parts exist locally, since the effect looks up
	/// the transform, trail and crown.
	/// </summary>
	protected override void OnRestoreFromBackup()
	{
		StartCoroutine(WaitUntilFullSpawn(delegate
		{
			if (ballLaserBeh.IsLaserBlowProcessing)
			{
				RPC("TriggerLaserEffectRPC", PhotonTargets.All, ballLaserBeh.LaserBlowProcessingTime);
			}
		}));
	}

	/// <summary>
	/// Polls once per frame until the local effects, transform, shadow and trail instances exist,
	/// and also the crown for a skin whose GameObject name starts with SkinReshot; then invokes the
	/// callback if one was given.
	/// </summary>
	private IEnumerator WaitUntilFullSpawn(Action EndCallback)
	{
		while (SkinBase<BallSkinEffects>.LocalInstance == null || SkinBase<BallSkinTransform>.LocalInstance == null || SkinBase<BallSkinShadow>.LocalInstance == null || SkinBase<BallSkinTrail>.LocalInstance == null || (SkinBase<BallSkinTransform>.LocalInstance.gameObject.name.StartsWith("SkinReshot") && SkinBase<SkinReshotCrown>.LocalInstance == null))
		{
			yield return null;
		}
		if (EndCallback != null)
		{
			EndCallback();
		}
	}

	private void FixedUpdate()
	{
		if (ballSkinTransform != null)
		{
			base.transform.position = ballSkinTransform.transform.position;
		}
	}

	/// <summary>
	/// Runs on every client; repeated triggers while laserCor is set are ignored.
	/// </summary>
	[PunRPC]
	private void TriggerLaserEffectRPC(float startTime)
	{
		Initialize();
		if (laserCor == null)
		{
			laserCor = StartCoroutine(ProcessingLaserEffect(startTime));
		}
	}

	/// <summary>
	/// startSecond lets a late trigger begin part-way through: the particles are simulated ahead by
	/// that time, and the dissolve and scale curves start from it.
	/// </summary>
	private IEnumerator ProcessingLaserEffect(float startSecond = 0f)
	{
		laserBlowGO.SetActive(value: true);
		Initialize();
		// A backup object uses the backup instances; otherwise it finds the parts owned by the
		// same Photon player. The crown may be absent, so it is null-checked.
		BallSkinTransform ballSkinTransform = SkinBase<BallSkinTransform>.BackupInstance;
		if (!IsBackupObj)
		{
			ballSkinTransform = SkinBase<BallSkinTransform>.instances.Find((BallSkinTransform x) => x.photonView.owner == photonView.owner);
		}
		ballSkinTransform.Initialize();
		BallSkinTrail trail = SkinBase<BallSkinTrail>.BackupInstance;
		if (!IsBackupObj)
		{
			trail = SkinBase<BallSkinTrail>.instances.Find((BallSkinTrail x) => x.photonView.owner == photonView.owner);
		}
		trail.Initialize();
		SkinReshotCrown skinReshotCrown = SkinBase<SkinReshotCrown>.BackupInstance;
		if (!IsBackupObj)
		{
			skinReshotCrown = SkinBase<SkinReshotCrown>.instances.Find((SkinReshotCrown x) => x.photonView.owner == photonView.owner);
		}
		if (skinReshotCrown != null)
		{
			skinReshotCrown.Initialize();
		}
		// Saves each renderer's original material before changing it. Glow renderers whose names
		// contain SkinAqueductGlow or SkinScoutGlow are hidden instead of dissolved and are
		// re-enabled on restore.
		ballSkinTransform.meshRenderers.ForEach(delegate(Renderer x)
		{
			prevMaterials.Add(new RendererMaterial(x));
			if (x.name.Contains("SkinAqueductGlow") || x.name.Contains("SkinScoutGlow"))
			{
				x.enabled = false;
			}
			else
			{
				x.sharedMaterial = dissolveMat;
			}
		});
		if (skinReshotCrown != null)
		{
			skinReshotCrown.MeshRenderer.enabled = false;
		}
		SkinReshot skinReshot = ballSkinTransform.GetComponent<SkinReshot>();
		if (skinReshot != null)
		{
			skinReshot.SwitchTextureScrollState(enabled: false);
		}
		ballSkinTransform.textureScrolls.ForEach(delegate(TextureScroll x)
		{
			x.speedX = textureScrollXSpeed;
			x.speedY = textureScrollYSpeed;
			x.enabled = true;
		});
		ballSkinTransform.halos.ForEach(delegate(Behaviour x)
		{
			x.enabled = false;
		});
		base.transform.position = ballSkinTransform.transform.position;
		// Turns the trail off at once instead of letting it fade.
		trail.SwitchTrailState(this, isEnabled: false, disableInstant: true);
		float effectTime = startSecond;
		// Rotation is reset to identity, and it follows the ball afterwards only if
		// rotateParticles is set.
		laserBlowParticleSystem.transform.rotation = Quaternion.identity;
		if (effectTime > 0f)
		{
			laserBlowParticleSystem.Simulate(effectTime);
		}
		laserBlowParticleSystem.Play();
		// Runs until effectTime passes the longest of the blow duration and the dissolve,
		// trail-removal, scale and particle times. For example, with 3, 1, 1, 1 and 1 seconds the
		// loop lasts about 3 seconds, and dissolve and scale stay clamped at their end values for
		// the last 2.
		while (effectTime < ballLaserBeh.LaserBlowDuration || effectTime < dissolveTime || effectTime < trailRemoveTime || effectTime < scaleTime || effectTime < particlesTime)
		{
			// Decided from the time before this frame's step, so particles stop on the first frame
			// after effectTime has already exceeded particlesTime; isPlaying keeps Stop from being
			// called again.
			bool stopParticles = effectTime > particlesTime && laserBlowParticleSystem.isPlaying;
			effectTime += Time.deltaTime;
			// For example, dissolveTime 1, effectTime 0.5, start 0 and end 1 give a dissolve
			// amount of 0.5.
			float dissolveT = Mathf.Clamp(effectTime / dissolveTime, 0f, 1f);
			float dissolveAmount = Mathf.Lerp(dissolveAmountStart, dissolveAmountEnd, dissolveT);
			ballSkinTransform.meshRenderers.ForEach(delegate(Renderer x)
			{
				x.sharedMaterial.SetFloat("_DissolveAmount", dissolveAmount);
			});
			if (stopParticles)
			{
				laserBlowParticleSystem.Stop();
			}
			// For example, SkinScale 1, endBallScalePart 0.2 and scaleT 0.5 give a ball scale of
			// 0.6; the particles shrink by the same fraction.
			float scaleT = Mathf.Clamp(effectTime / scaleTime, 0f, 1f);
			ballSkinTransform.transform.localScale = Vector3.one * Mathf.Lerp(ballSkinTransform.SkinScale, ballSkinTransform.SkinScale * endBallScalePart, scaleT);
			laserBlowParticleSystem.transform.localScale = Vector3.one * Mathf.Lerp(startParticlesScale, startParticlesScale * endBallScalePart, scaleT);
			if (rotateParticles)
			{
				laserBlowParticleSystem.transform.rotation = ballSkinTransform.transform.rotation;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Stops the coroutine if one is held, then restores the skin whether or not an effect was
	/// started.
	/// </summary>
	[PunRPC]
	private void StopLaserEffectRPC()
	{
		Initialize();
		if (laserCor != null)
		{
			StopCoroutine(laserCor);
			laserCor = null;
		}
		RestoreSkinGraphics();
	}

	/// <summary>
	/// Uses the same lookups as ProcessingLaserEffect and reverses each change: scrolling off,
	/// halos and trail back on, original scale and materials back, crown shown and rescaled,
	/// particles reset and the host hidden.
	/// </summary>
	private void RestoreSkinGraphics()
	{
		Initialize();
		BallSkinTransform ballSkinTransform = SkinBase<BallSkinTransform>.BackupInstance;
		if (!IsBackupObj)
		{
			ballSkinTransform = SkinBase<BallSkinTransform>.instances.Find((BallSkinTransform x) => x.photonView.owner == photonView.owner);
		}
		ballSkinTransform.Initialize();
		BallSkinTrail ballSkinTrail = SkinBase<BallSkinTrail>.BackupInstance;
		if (!IsBackupObj)
		{
			ballSkinTrail = SkinBase<BallSkinTrail>.instances.Find((BallSkinTrail x) => x.photonView.owner == photonView.owner);
		}
		ballSkinTrail.Initialize();
		SkinReshotCrown skinReshotCrown = SkinBase<SkinReshotCrown>.BackupInstance;
		if (!IsBackupObj)
		{
			skinReshotCrown = SkinBase<SkinReshotCrown>.instances.Find((SkinReshotCrown x) => x.photonView.owner == photonView.owner);
		}
		if (skinReshotCrown != null)
		{
			skinReshotCrown.Initialize();
		}
		SkinReshot skinReshot = ballSkinTransform.GetComponent<SkinReshot>();
		if (skinReshot != null)
		{
			skinReshot.SwitchTextureScrollState(enabled: true);
		}
		ballSkinTransform.textureScrolls.ForEach(delegate(TextureScroll x)
		{
			x.enabled = false;
		});
		ballSkinTransform.halos.ForEach(delegate(Behaviour x)
		{
			x.enabled = true;
		});
		ballSkinTrail.SwitchTrailState(this, isEnabled: true, disableInstant: false);
		ballSkinTransform.transform.localScale = Vector3.one * ballSkinTransform.SkinScale;
		prevMaterials.ForEach(delegate(RendererMaterial x)
		{
			x.renderer.enabled = true;
			x.renderer.sharedMaterial = x.material;
		});
		// Clearing lets the next effect record fresh originals.
		prevMaterials.Clear();
		laserBlowParticleSystem.transform.localScale = Vector3.one * startParticlesScale;
		if (skinReshotCrown != null)
		{
			skinReshotCrown.transform.localScale = Vector3.one * ballSkinTransform.SkinScale;
			skinReshotCrown.MeshRenderer.enabled = true;
		}
		laserBlowParticleSystem.Stop();
		laserBlowGO.SetActive(value: false);
	}

	void IFreezableSkinPart.SwitchFreezeState(bool isFreezed)
	{
	}
}
