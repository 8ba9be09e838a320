/*
 * Plays the ball's sound effects through the AudioSource on the main camera while following the
 * ball's position. Game events such as pushes, outs, arena losses and laser blows play random
 * clips from SoundManager lists, and collisions arrive through PlayCollisionSound. Collision
 * sounds are throttled per physic material by timers that Update counts down and removes, and
 * their volume scales with impact speed. The skin's sound pack and calibrator are read again
 * whenever a ball skin spawns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BallSkinSound : MonoBehaviour
{
	/// <summary>
	/// Cooldown entry: while it exists, further collisions with the same physic material are
	/// silent.
	/// </summary>
	private class DelayedMaterial
	{
		public PhysicMaterial physicMaterial;

		public float delayTimer;
	}

	private float delayCooldown;

	[SerializeField]
	private List<AudioClipVolume> collisionClips;

	private List<AudioClipVolume> pushClips;

	private List<AudioClipVolume> outClips;

	private List<AudioClipVolume> lastHitClips;

	private List<AudioClipVolume> looseArenaClips;

	[SerializeField]
	private float maxImpulse = 100f;

	[SerializeField]
	[Range(0f, 1f)]
	private float minVolume = 0.25f;

	[SerializeField]
	private float delayInterval = 0.1f;

	private List<DelayedMaterial> delayedMaterials = new List<DelayedMaterial>();

	private SoundPack soundPack;

	private AudioSource audioSource;

	private GameObject ballGO;

	private BallLaserBeh ballLaserBeh;

	private SkinCalibrator calibratorSkin;

	/// <summary>
	/// With no AudioSource on the main camera, the ball's sounds are skipped.
	/// </summary>
	private bool IsEnabled => audioSource != null;

	/// <summary>
	/// Shared clip lists are read once here; collision clips come from the skin's sound pack in
	/// OnModelSpawn.
	/// </summary>
	private void Start()
	{
		ballGO = BallSpawner.Ball;
		ballLaserBeh = ballGO.GetComponent<BallLaserBeh>();
		base.transform.position = ballGO.transform.position;
		audioSource = Camera.main.GetComponent<AudioSource>();
		if (BallSpawner.BallSkin != null)
		{
			base.transform.parent = BallSpawner.BallSkin.transform;
		}
		LevelRestarter.DecreaseHitsEvent += OnBallPush;
		BallReseter.outEvent += PlayOut;
		PlayerStatsManager.looseEvent += OnLoose;
		BallLaserBeh.LaserBlowStartEvent += PlayLaserBlow;
		BallSkinTransform.SpawnEvent += OnModelSpawn;
		pushClips = ManagerBase<SoundManager>.Instance.ballPushClips;
		outClips = ManagerBase<SoundManager>.Instance.ballOutClips;
		lastHitClips = ManagerBase<SoundManager>.Instance.ballLastHitClips;
		looseArenaClips = ManagerBase<SoundManager>.Instance.ballLooseArenaClips;
		OnModelSpawn();
	}

	private void OnDestroy()
	{
		LevelRestarter.DecreaseHitsEvent -= OnBallPush;
		BallReseter.outEvent -= PlayOut;
		PlayerStatsManager.looseEvent -= OnLoose;
		BallSkinTransform.SpawnEvent -= OnModelSpawn;
		BallLaserBeh.LaserBlowStartEvent -= PlayLaserBlow;
	}

	private void OnBallPush(bool isLastHit)
	{
		if (isLastHit)
		{
			if (lastHitClips != null)
			{
				PlayRandomClip(lastHitClips);
			}
		}
		else if (pushClips != null)
		{
			PlayRandomClip(pushClips);
		}
	}

	/// <summary>
	/// Prefers the local skin over the backup one. collisionClips is replaced with a copy of the
	/// pack's clips only when the pack has some; otherwise the previous list stays.
	/// </summary>
	private void OnModelSpawn()
	{
		if (SkinBase<BallSkinTransform>.LocalInstance != null)
		{
			soundPack = SkinBase<BallSkinTransform>.LocalInstance.SoundPack;
			calibratorSkin = SkinBase<BallSkinTransform>.LocalInstance.GetComponent<SkinCalibrator>();
		}
		else if (SkinBase<BallSkinTransform>.BackupInstance != null)
		{
			soundPack = SkinBase<BallSkinTransform>.BackupInstance.SoundPack;
			calibratorSkin = SkinBase<BallSkinTransform>.BackupInstance.GetComponent<SkinCalibrator>();
		}
		if (soundPack != null && soundPack.collisionClips.Count > 0)
		{
			collisionClips = new List<AudioClipVolume>(soundPack.collisionClips);
		}
	}

	/// <summary>
	/// Counts down each cooldown and drops expired ones; with delayInterval 0.1, a material that
	/// just sounded is muted for about 0.1 s.
	/// </summary>
	private void Update()
	{
		delayedMaterials.ForEach(delegate(DelayedMaterial delayedMaterial)
		{
			if (delayedMaterial.delayTimer > 0f)
			{
				delayedMaterial.delayTimer -= Time.deltaTime;
			}
		});
		delayedMaterials.RemoveAll((DelayedMaterial delayedMaterial) => delayedMaterial.delayTimer <= 0f);
	}

	private void FixedUpdate()
	{
		base.transform.position = ballGO.transform.position;
	}

	public void PlayCollisionSound(Collision collision)
	{
		PhysicMaterial collisionPhysMat = collision.collider.sharedMaterial;
		DelayedMaterial delayedMaterial = delayedMaterials.Find((DelayedMaterial x) => x.physicMaterial == collisionPhysMat);
		// Once past this check, a cooldown is recorded before the volume test, so even a collision
		// too soft to hear mutes that material for delayInterval.
		if (!IsEnabled || delayedMaterial != null || collisionClips == null)
		{
			return;
		}
		DelayedMaterial newDelayedMaterial = new DelayedMaterial
		{
			delayTimer = delayInterval,
			physicMaterial = collisionPhysMat
		};
		delayedMaterials.Add(newDelayedMaterial);
		if (ballLaserBeh.IsLaserBlowProcessing)
		{
			// While a laser blow runs, only burning-wall clips play. For example, relative speed
			// 50 with maxImpulse 100 gives volume 0.5, which beats minVolume 0.25, while speed 20
			// gives 0.2 and stays silent.
			float burningHitVolume = Mathf.Clamp(collision.relativeVelocity.magnitude / maxImpulse, 0f, 1f);
			if (burningHitVolume > minVolume)
			{
				PlayRandomClip(ManagerBase<SoundManager>.Instance.burningWallHitClips, burningHitVolume);
			}
			return;
		}
		float hitVolume = Mathf.Clamp(collision.relativeVelocity.magnitude / maxImpulse, 0f, 1f);
		if (!(hitVolume > minVolume))
		{
			return;
		}
		// Clips tied to the collider's physic material take priority over the skin's own collision
		// clips.
		SoundManager.PhysMatClips physMatClips = ManagerBase<SoundManager>.Instance.physMatClipsList.Find((SoundManager.PhysMatClips x) => x.physicMaterials.Contains(collision.collider.sharedMaterial));
		if (physMatClips != null)
		{
			PlayRandomClip(physMatClips.audioClips, hitVolume);
		}
		else if (collisionClips != null)
		{
			if (calibratorSkin != null)
			{
				// With a calibrator, the clip at its current material index plays at the clip's
				// own volume without impact scaling; the index must be within collisionClips.
				PlayClip(collisionClips[calibratorSkin.CurMatIndex]);
			}
			else
			{
				PlayRandomClip(collisionClips, hitVolume);
			}
		}
	}

	/// <summary>
	/// Does nothing for an empty list; the int overload of Random.Range excludes the upper bound,
	/// so every index it returns is valid.
	/// </summary>
	private void PlayRandomClip(List<AudioClipVolume> clips, float volumeMulty = 1f)
	{
		if (clips.Count > 0)
		{
			int index = UnityEngine.Random.Range(0, clips.Count);
			AudioClipVolume clip = clips[index];
			PlayClip(clip, volumeMulty);
		}
	}

	private void PlayClip(AudioClipVolume clip, float volumeMulty = 1f)
	{
		if (!IsEnabled)
		{
			return;
		}
		// Final volume is clip volume × multiplier × the sound setting, for example 0.8 × 0.5 × 1
		// = 0.4.
		audioSource.PlayOneShot(clip.clip, clip.volume * volumeMulty * ManagerBase<SettingsManager>.Instance.curSoundsVolume);
	}

	private void PlayOut()
	{
		PlayRandomClip(outClips);
	}

	private void OnLoose()
	{
		// Plays only when the current mode shares a bit with ArenaMask.
		if ((ManagerBase<MatchSetupManager>.Instance.Mode & MatchSetupManager.GameMode.ArenaMask) != 0)
		{
			PlayLooseArena();
		}
	}

	private void PlayLooseArena()
	{
		PlayRandomClip(looseArenaClips);
	}

	private void PlayLaserBlow()
	{
		PlayRandomClip(ManagerBase<SoundManager>.Instance.laserBlowClips);
	}
}
