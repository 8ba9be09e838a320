/*
 * Samples the spawned ball's world position every recordInterval seconds, and again at once when
 * it hits a border. Each sample is stored with its time since the ball appeared. When the ball
 * stands still, samples are skipped, and a closing sample is added when it moves again. On the
 * finish event or on quit, the list is written once to a per-scene file in persistentDataPath,
 * which BallSessionPlayer reads.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using UnityEngine.SceneManagement;

public class BallSessionRecorder : MonoBehaviour
{
	/// <summary>
	/// Position is kept as three separate floats so each can be written as 4 bytes; the Position
	/// property only sets them.
	/// </summary>
	[Serializable]
	public class Record
    {
		public float time;
		public float positionX;
		public float positionY;
		public float positionZ;
		public Vector3 Position { set { 
				positionX = value.x;
				positionY = value.y;
				positionZ = value.z;
			} }
    }
	/// <summary>
	/// Seconds between periodic samples.
	/// </summary>
	[SerializeField] private float recordInterval = 0.05f;
	private GameObject ballGO;
	BallMovement ballMovement;
	private float recordCooldown;
	private List<Record> curSessionRecords;
	private bool isInited;
	private float startTime;
	private float prevTime;
	/// <summary>
	/// Set when at least one sample was skipped because the ball had not moved since the last
	/// stored record.
	/// </summary>
	private bool havePassedRecords;
	private bool isCurSessionRecordSaved;
	private int colliderLayer;
	void Start()
	{
		// The layer index is looked up once and compared with collider layers on each contact.
		colliderLayer = LayerMask.NameToLayer("Collider");
		if (BallSpawner.Ball == null)
		{
			BallSpawner.SpawnBallEvent += OnSpawnBall;
		}
		else OnSpawnBall(BallSpawner.Ball);

	}

	private void Init()
	{
		ballMovement = ballGO.GetComponent<BallMovement>();
		ballMovement.BallColliderEnterEvent += OnBallColliderEnter;
		startTime = Time.timeSinceLevelLoad;
		curSessionRecords = new List<Record>();
		BallHoleBeh.FinishEvent += OnFinish;
		isInited = true;
	}

    private void OnDestroy()
    {
        BallSpawner.SpawnBallEvent -= OnSpawnBall;
        if (ballMovement != null)
        {
            ballMovement.BallColliderEnterEvent -= OnBallColliderEnter;
        }
        BallHoleBeh.FinishEvent -= OnFinish;
    }

    private void OnBallColliderEnter(Collision collision)
    {
        // Only contacts on the "Collider" layer with an object tagged "Border" force a sample;
        // resetting the cooldown makes the next periodic sample come a full interval later.
        if (collision.collider.gameObject.layer == colliderLayer && collision.gameObject.CompareTag("Border"))
        {
            recordCooldown = 0f;
            WriteRecord();
        }
    }

    private void OnFinish()
    {
        SaveSessionRecord();
    }

    private void OnSpawnBall(GameObject _ballGO)
    {
        ballGO = _ballGO;
        Init();
    }

    void OnApplicationQuit()
	{
		SaveSessionRecord();
	}

	/// <summary>
	/// The saved flag limits writing to once per component, so the finish event and quit do not
	/// both write. FileMode.Create replaces any earlier file for this scene.
	/// </summary>
	void SaveSessionRecord()
	{
		if (!isCurSessionRecordSaved && curSessionRecords != null)
		{
			Scene curScene = SceneManager.GetActiveScene();
			var recordFileName = curScene.name + "SessionRecord";
			var fs = File.Open(Path.Combine(Application.persistentDataPath, recordFileName), FileMode.Create);
			byte[] bytes = BitConverter.GetBytes(curSessionRecords.Count);

			fs.Write(bytes, 0, 4);
			var valueSize = 4;
			foreach (var record in curSessionRecords)
			{

				bytes = BitConverter.GetBytes(record.time);
				fs.Write(bytes, 0, valueSize);
				bytes = BitConverter.GetBytes(record.positionX);
				fs.Write(bytes, 0, valueSize);

				bytes = BitConverter.GetBytes(record.positionY);
				fs.Write(bytes, 0, valueSize);

				bytes = BitConverter.GetBytes(record.positionZ);
				fs.Write(bytes, 0, valueSize);
			}
			fs.Close();
			isCurSessionRecordSaved = true;
		}
	}

	void Update()
	{
		if (!isInited) return;
		// Subtracting the interval instead of zeroing keeps the leftover time; a cooldown of 0.07
		// with an interval of 0.05 leaves 0.02 toward the next sample.
		recordCooldown += Time.deltaTime;
		if (recordCooldown >= recordInterval)
		{
			recordCooldown -= recordInterval;
			WriteRecord();
		}
	}

	/// <summary>
	/// Stores a sample only when the position differs from the last record. After a still period,
	/// it first repeats the last position stamped with the time of the previous call, so a replay
	/// holds the ball still instead of sliding through the pause. Still from t = 1.0 with samples
	/// skipped until t = 2.0, then moved at 2.05, the result is (1.0, P), (2.0, P), (2.05, Q).
	/// </summary>
	void WriteRecord()
	{
		Record lastRecord = null;
		if (curSessionRecords.Count > 0)
		{
			lastRecord = curSessionRecords[curSessionRecords.Count - 1];
		}

		var curTime = Time.timeSinceLevelLoad - startTime;
		if (lastRecord == null || (lastRecord.positionX != ballGO.transform.position.x || 
			lastRecord.positionY != ballGO.transform.position.y || lastRecord.positionZ != ballGO.transform.position.z))
        {
			if (havePassedRecords)
			{
				var newRecord = new Record();
				newRecord.time = prevTime;
				newRecord.positionX = lastRecord.positionX;
				newRecord.positionY = lastRecord.positionY;
				newRecord.positionZ = lastRecord.positionZ;
				havePassedRecords = false;
				curSessionRecords.Add(newRecord);
			}
			var nextRecord = new Record();
            nextRecord.Position = ballGO.transform.position;
            nextRecord.time = curTime;
			curSessionRecords.Add(nextRecord);
		}
        else
        {
			havePassedRecords = true;
		}

		// Updated on every call, stored or skipped, so it always holds the time of the most recent
		// sample attempt.
		prevTime = curTime;
	}
}
