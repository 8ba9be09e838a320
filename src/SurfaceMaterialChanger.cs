/*
 * On each collision, swaps the first child MeshRenderer's shared material to collisionMaterial for
 * collisionShaderTimer seconds, then restores the material captured at Start.
 */
using UnityEngine;
using System.Collections;

public class SurfaceMaterialChanger : MonoBehaviour
{

	private MeshRenderer renderer;
	private Material mainMaterial;
	public Material collisionMaterial;
	public float collisionShaderTimer = 2.0f;

	// Use this for initialization
	void Start()
	{
		renderer = GetComponentInChildren<MeshRenderer>(true);
		if (renderer != null)
		{
			mainMaterial = renderer.sharedMaterial;
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		if (renderer != null)
		{
			StartCoroutine(ApplyCollisionMaterial());
		}
	}

	private IEnumerator ApplyCollisionMaterial()
	{
		// Each collision starts its own coroutine, and each one restores mainMaterial when its own
		// wait ends.
		renderer.sharedMaterial = collisionMaterial;
		yield return new WaitForSeconds(collisionShaderTimer);
		renderer.sharedMaterial = mainMaterial;
	}
}
