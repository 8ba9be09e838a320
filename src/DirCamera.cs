/*
 * Computes the follow camera's pose around a target point and blends the transform toward it.
 * UpdateCamPos saves the current pose and builds the target pose directly on the transform. It
 * uses the zoomed local offset, the yaw angle, and a pitch from the zoom scale plus the player's
 * tilt. It can then pull the camera in front of tagged obstacles before lerping from the saved
 * pose. The zoom scale is read and written through CameraSettingsHelper rather than stored here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DirCamera : MonoBehaviour
{
	private static DirCamera instance;
	
	public static DirCamera Instance
	{
		get
		{
			if(instance == null)
			{
				// Init assigns instance; a second call finds it set and returns.
				FindObjectOfType<DirCamera>().Init();
			}
			
			return instance;
		}
	}
	
	[Header("Мин. масштаб")]
	[SerializeField] 
	private float minZoom = 0.2f;
	
	[Header("Макс. масштаб")]
	[SerializeField] 
	private float maxZoom = 3.0f;

	private Camera myCam;

	private AudioListener audioListener;
	
	[Serializable]
	public class CamScale
	{
		public float scale;
		public float xAngle;
	}
	
	[SerializeField] 
	private CamScale minAngleScale;
	
	[SerializeField] 
	private CamScale maxAngleScale;
	
	[SerializeField] 
	private LayerMask cutoffMask;
	
	[SerializeField] 
	private List<string> curoffTags;
	
	public event Action UpdateZoomEvent; 

    private Vector3 curTargetPos;
	private Quaternion localRot;
	private Vector3 tempCurPos;
	private Quaternion tempCurRot;
	private float verticalRot;
	
	private Vector3 CurLocalPos
	{
		get
		{
			return CameraSettingsHelper.Instance.CamLocalPos;
		}
	}	
	
	public float CurZoom
	{
		get
		{
			return Mathf.Lerp(minZoom, maxZoom, CurScale);
		}
	}
	
	public float CurScale
	{
		get
		{
			return CameraSettingsHelper.Instance.scale;
		}
		
		set
		{
			CameraSettingsHelper.Instance.scale = value;
		}
	}
	
	void Start()
	{
		Init();
	}
	
	private void Init()
	{
		if(instance != null)
		{
			return;
		}
		
		instance = this;
		
		UpdateXRot();
		
		myCam = GetComponentInChildren<Camera>(true);
		audioListener = GetComponentInChildren<AudioListener>(true);
		
		// Requires a start hole to exist; the camera starts at its ball position and yaw.
		var ballPosGO = GolfHole.Instances.Find(x => x.IsStartHole).BallPosGO;
		
		UpdateCamPos(1f, 1f, ballPosGO.transform.position, ballPosGO.transform.eulerAngles.y);
		
		EnableCam();
	}
	
	public void DisableCam()
	{
		myCam.enabled = false;
		audioListener.enabled = false;
	}
	
	public void EnableCam()
	{
		myCam.enabled = true;
		audioListener.enabled = true;
	}
	
	public void UpdateCamPos(float lerpPos, float lerpRot, Vector3 targetPos, float targetRotAngle)
	{
		// A zero target is taken as no target and leaves the camera as it is.
		if(targetPos == Vector3.zero)
			return;
		
		curTargetPos = targetPos;
		
		// Must precede CalcNextPos, which overwrites the transform with the target pose that
		// LerpToNextPos blends toward.
		SavePrevPos();
		
		CalcNextPos(targetRotAngle);

		if(cutoffMask.value != 0 && curoffTags.Count != 0)
		{
			CutoffObstacle();
		}
		
		LerpToNextPos(lerpPos, lerpRot);
	}

	private void SavePrevPos()
	{
		tempCurPos = transform.position;
		tempCurRot = transform.rotation;
	}
	
	private void CalcNextPos(float targetRotAngle)
	{
		// CurZoom maps scale 0..1 to minZoom..maxZoom; with the defaults, scale 0.5 gives 1.6
		// times the local offset.
		transform.position = curTargetPos + CurLocalPos * CurZoom;
		// Resetting rotation makes the yaw absolute rather than adding to the previous frame's
		// rotation.
		transform.rotation = Quaternion.identity;
		
		transform.RotateAround(curTargetPos, Vector3.up, targetRotAngle);
		
		UpdateXRot();
	}
	
	private void UpdateXRot()
	{
		float addXRot = 0f;

		if(CurScale <= minAngleScale.scale)
		{
			addXRot = minAngleScale.xAngle;
		}
		else if(CurScale >= maxAngleScale.scale)
		{
			addXRot = maxAngleScale.xAngle;
		}
		else
		{
			// 0[min] - 1[max]
			var scalePercent = (CurScale - minAngleScale.scale) / 
				(maxAngleScale.scale - minAngleScale.scale);
			
			// Example: min (0.2, 20°) and max (0.8, 50°) at scale 0.5 give 0.5 and 35°, before the
			// player's verticalRot is added.
			addXRot = Mathf.Lerp(minAngleScale.xAngle, maxAngleScale.xAngle, scalePercent);
		}
		
		transform.RotateAround(curTargetPos, transform.right, addXRot + verticalRot);
	}
	
	private void CutoffObstacle()
	{        
		var toCameraDir = transform.position - curTargetPos;
		
		// A 0.12-radius sphere cast from the target toward the camera. The first hit tagged with
		// any listed tag pulls the camera in to that hit's distance, and untagged hits are passed
		// over.
		RaycastHit[] hits = 
            Physics.SphereCastAll(curTargetPos, 0.12f, toCameraDir, toCameraDir.magnitude, cutoffMask);
        
        if(hits != null)
        {
            // The hits come in no order; nearest first, so the camera stops at the first obstacle.
            Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

            RaycastHit hit;

            for (int i = 0; i < hits.Length; i++)
            {
                bool isObstacle = false;
                
                foreach (var curoffTag in curoffTags)
                {
                    if(hits[i].collider.gameObject.CompareTag(curoffTag))
                    {
                        isObstacle = true;
                        hit = hits[i];
                        
                        transform.position = curTargetPos + 
                            toCameraDir.normalized * hit.distance;
                        
                        break;
                    }
                }
                
                if(isObstacle)
                    break;
            }
        }
	}
	
	private void LerpToNextPos(float lerpPos, float lerpRot)
	{
		// Example: lerpPos 0.1 moves a tenth of the way from the saved pose to the new one.
		transform.position = Vector3.Lerp(tempCurPos, transform.position, lerpPos);
		transform.rotation = Quaternion.Lerp(tempCurRot, transform.rotation, lerpRot);
	}
	
	/// <summary>
	/// The player's vertical drag tilts the camera around the target on top of the zoom's angle,
	/// at most straight above or below it.
	/// </summary>
	public void AddVerticalRot(float angle)
	{
		verticalRot = Mathf.Clamp(verticalRot + angle, -90f, 90f);
	}

	public void AddCamZoom(float delta)
	{
		// Scale stays in 0..1. Listeners of UpdateZoomEvent are told after every call, even when
		// the clamp leaves the scale unchanged.
		CurScale = Mathf.Clamp(CurScale + delta, 0f, 1f);

		if(UpdateZoomEvent != null)
		{
			UpdateZoomEvent();
		}
	}
}
