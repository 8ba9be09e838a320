/*
 * Drives DirCamera to follow the ball from behind its aim angle, feeding it touch tilt and zoom
 * input. Each FixedUpdate blends the camera toward its target pose. While the ball aimer reports
 * movement and avoidObstacleEnabled is false, it also tests for scenery between ball and camera.
 * If it finds some, it searches the circle around the ball for a clear spot and re-aims the ball
 * so the camera lands there.
 */
using Telranex;
using UnityEngine;

public class DirCamController : CamControllerBase
{    
	private static DirCamController instance;

	public static DirCamController Instance
	{
		get
		{
			if(instance == null)
			{
				instance = FindObjectOfType<DirCamController>();
				instance.Init();
			}
			
			return instance;
		}
	}	
	
	private DirCamera dirCam
	{
		get
		{
			return DirCamera.Instance;
		}
	}

	private BallAimer ballAimer;	
	
	private GameObject ballGO;

	public float moveSpeed = 5f;
	public float vertRotSpeed = 5f;
	public float rotLerpSpeed = 5f;	
	public float zoomSpeed = 5f;

	[Header("Количество проверяемых точек")]
	public float newCamPointsCount = 6;

	public LayerMask obstacleMask;

	public bool isFreezed = false;
	public bool avoidObstacleEnabled = false;

	public float offset = 3;
	public bool useMostRemotePoint = true;
	public float minVectorLengthHit = 3;

	private void Init()
	{
		if(BallSpawner.Ball == null)
		{
			BallSpawner.SpawnBallEvent += OnSpawnBall;
		}
		else
		{
			OnSpawnBall(BallSpawner.Ball);
		}
		
		Telranex.Input.TouchRotateEvent += OnTouchRotate;
		Telranex.Input.SendZoomDeltaEvent += OnSendZoomDelta;
	}
	
	private void OnDestroy()
	{
		BallSpawner.SpawnBallEvent -= OnSpawnBall;
		Telranex.Input.TouchRotateEvent -= OnTouchRotate;
		Telranex.Input.SendZoomDeltaEvent -= OnSendZoomDelta;
	}
	
	private void OnSpawnBall(GameObject ballGO)
	{
		this.ballGO = BallSpawner.Ball;
		
		ballAimer = this.ballGO.GetComponent<BallAimer>();

		if(IsControllerEnabled)
		{
			InstantMoveCamPos();
		}
	}

	protected override void EnableCam()
	{
		isFreezed = false;
		
		dirCam.EnableCam();
		
		InstantMoveCamPos();
	}
	
	protected override void DisableCam()
	{
		dirCam.DisableCam();
	}
	
	public override void InstantMoveCamPos()
	{
		if(ballGO == null)
		{
			return;
		}
		
		isFreezed = false;
		
		// Lerp factors of 1 snap the camera straight to its target pose. FixedUpdate is then run
		// at once so the obstacle correction applies without waiting for the next physics step.
		dirCam.UpdateCamPos(1f, 1f, ballGO.transform.position, ballAimer.AimRotateAngle);

		FixedUpdate();
	}

	private void OnTouchRotate(Vector2 delta)
	{
		if(!IsControllerEnabled) 
			return;
		
		dirCam.AddVerticalRot(delta.y * vertRotSpeed);
	}

	private void OnSendZoomDelta(float delta)
	{
		if(!IsControllerEnabled)
			return;
		
		dirCam.AddCamZoom(delta * zoomSpeed);
	}

	void FixedUpdate()
	{
		if(ballGO == null || !IsControllerEnabled || isFreezed)
			return;

		// Example: moveSpeed 5 and fixedDeltaTime 0.02 give 0.1, so each step covers a tenth of
		// the remaining gap.
		dirCam.UpdateCamPos(moveSpeed * Time.fixedDeltaTime, 
		                    rotLerpSpeed * Time.fixedDeltaTime, 
		                    ballGO.transform.position, 
		                    ballAimer.AimRotateAngle);
		
		if(ballAimer.IsMovement() && !avoidObstacleEnabled)
		{
			if (CheckObstacle(transform.position, ballGO.transform.position))
			{
				Debug.DrawLine (ballGO.transform.position, transform.position, Color.cyan, 5f);

				Vector3 cameraPosition = GetCorrectCameraPosition(transform.position, 
			                                                  ballGO.transform.position, 
			                                                  newCamPointsCount);
				
				// Flattened direction from the chosen spot to the ball. Setting it as the aim puts
				// the camera behind the ball on that side, and the snapping call moves it there.
				Vector3 dir = Vector3.ProjectOnPlane(ballGO.transform.position - cameraPosition, 
				                                     Vector3.up);
				
				ballAimer.SetDir(dir);
				dirCam.UpdateCamPos(1f, 1f, ballGO.transform.position, ballAimer.AimRotateAngle);
				
				Debug.DrawLine(ballGO.transform.position, transform.position, Color.red, 5f);
			}
		}
	}

	private bool CheckObstacle(Vector3 cameraPosition, Vector3 ballPosition)
	{
		// The line of sight is measured from offset units above the ball.
		ballPosition = new Vector3 (ballPosition.x, ballPosition.y + offset, ballPosition.z);
		
		Vector3 toCameraDir = cameraPosition - ballPosition;
		
		RaycastHit hit;
	
		if (Physics.Raycast(new Ray(ballPosition, toCameraDir), out hit, toCameraDir.magnitude, obstacleMask))
        {
			// Once the ball-side ray is blocked, a ray from the camera side decides. A first hit
			// at least minVectorLengthHit from the camera, e.g. 5 against the default 3, is
			// ignored; a nearer hit, or no hit, which leaves hitDist at 0, counts as blocked.
			toCameraDir = ballPosition - cameraPosition;

			float hitDist = 0f;

			if(Physics.Raycast (cameraPosition, toCameraDir, out hit, toCameraDir.magnitude, obstacleMask)) {
				hitDist = (hit.point - cameraPosition).magnitude;
			}

			if(hitDist >= minVectorLengthHit) {
				return false;
			}

            return true;
        }
        
        return false;       
	}

	private Vector3 GetCorrectCameraPosition(Vector3 currentCameraPosition, Vector3 ballPosition, float pointsCount)
	{		
		if(useMostRemotePoint) {
			// Делаем проверку наиболее удаленной точки.
			float distrotation = (360.0f / pointsCount) * (pointsCount / 2.0f);
			
			Vector3 csBP = currentCameraPosition - ballPosition;
			
			Vector2 vCS = new Vector2(csBP.x, csBP.z);
			
			vCS = vCS.Rotate(distrotation);
			
			Vector3 newCameraPosition = new Vector3 (vCS.x, csBP.y, vCS.y) + ballPosition;
			
			if (!CheckObstacle(newCameraPosition, ballPosition)) {
				Debug.DrawLine(newCameraPosition, ballPosition, Color.black, 5f);
				
				return newCameraPosition;
			} else {
				currentCameraPosition = newCameraPosition;
			}
		}


		// With 6 points each step is 60 degrees, at the same height and radius, and six steps come
		// back to the start. If the opposite point was blocked, the steps start from it, and when
		// no spot is clear that starting point is returned.
		float rotationAngle = 360.0f / pointsCount;
		
		Vector3 camPosBp = currentCameraPosition - ballPosition;
		
		Vector2 v = new Vector2(camPosBp.x, camPosBp.z);
		
		for(int i = 0; i < pointsCount; i++)
		{
			v = v.Rotate(rotationAngle);
			
			Vector3 newCameraPosition = new Vector3 (v.x, camPosBp.y, v.y) + ballPosition;

			if (!CheckObstacle(newCameraPosition, ballPosition)) {
				Debug.DrawLine(newCameraPosition, ballPosition, Color.black, 5f);

				return newCameraPosition;
			}
		}
		
		return currentCameraPosition;
	}
}
