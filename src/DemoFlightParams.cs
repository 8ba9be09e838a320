/*
 * Holds the inspector-tuned settings for the demo flight along the sibling BezierCurve. It also
 * converts travelled distance into a curve parameter for DemoFlightCamera.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BezierCurve))]
public class DemoFlightParams : MonoBehaviour
{
	[SerializeField]
	private AnimationCurve speedCurve;

	public AnimationCurve SpeedCurve
	{
		get
		{
			return speedCurve;
		}
	}
	
	[SerializeField]
	private float speed = 1.0f;
	
	public float Speed
	{
		get
		{
			return speed;
		}
	}
	
	[SerializeField]
	private float camRotLerp = 0.01f;
	
	public float CamRotLerp
	{
		get
		{
			return camRotLerp;
		}
	}
	
	[SerializeField]
	private float camMoveLerp = 0.5f;
	
	public float CamMoveLerp
	{
		get
		{
			return camMoveLerp;
		}
	}
	
	[System.Serializable]
	private class DistanceLerp
	{
		public float distance;
		public float lerp;
	}

	[SerializeField]
	private List<DistanceLerp> distanceLerps = new List<DistanceLerp>();
	
	private BezierCurve _path;
	
	public BezierCurve Path
	{
		get
		{
			if(_path == null)
			{
				_path = GetComponent<BezierCurve>();
			}
			
			return _path;
		}
	}
	
	public float GetLerpByDistance(float distance)
	{
		if(distance >= Path.length)
		{
			return 1f;
		}

		if(distance <= 0f)
		{
			return 0f;
		}
		
		// Assumes distanceLerps is sorted by ascending distance: the first entry beyond distance
		// is the upper bound, and a distance past every entry returns 1.
		var find = distanceLerps.Find(x => x.distance > distance);

		if(find == null)
		{
			return 1f;
		}

		var idx = distanceLerps.IndexOf(find);

		// Before the first entry the path's start, distance 0 at parameter 0, is the previous pair.
		var findPrev = idx > 0 ? distanceLerps[--idx] : new DistanceLerp();

		// Example: entries (10, 0.2) and (30, 0.7) with distance 20 give lerpPercent 0.5 and a
		// result of 0.45. Distance 5 uses the implicit (0, 0) and gives 0.1.
		var lerpPercent = (distance - findPrev.distance) / (find.distance - findPrev.distance);

		return Mathf.Lerp(findPrev.lerp, find.lerp, lerpPercent);
	}
}
