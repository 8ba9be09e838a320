/*
 * Replays a ghost of the ball's earlier run in the active scene from the file that
 * BallSessionRecorder writes. Start waits for BallSpawner to supply the ball, or uses one that
 * already exists, and then Init sizes the ghost child to the ball and loads the records. Each
 * FixedUpdate finds the two records around the elapsed time and places the ghost by linear
 * interpolation between them. When the records are missing or used up, the object deactivates
 * itself, which ends playback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.IO;
using System;
using static BallSessionRecorder;

public class BallSessionPlayer : MonoBehaviour
{
    private GameObject ballGO;
    private GameObject ghostBallGO;
    private List<Record> PrevSessionRecords;
    private float startTime;
    private float prevTime;
    private bool havePassedRecords;
    private bool isInited;
    /// <summary>
    /// Index of the record at or just before the current playback time; it only ever moves forward.
    /// </summary>
    private int prevRecordCurPosTimeIndex;
    private Vector3 lerpVector1, lerpVector2;
    void Start()
    {
        // The ball may spawn before or after this component starts, so both orders lead to
        // OnSpawnBall.
        if (BallSpawner.Ball == null)
        {
            BallSpawner.SpawnBallEvent += OnSpawnBall;
        }
        else OnSpawnBall(BallSpawner.Ball);

    }
    public void Init()
    {
        ghostBallGO = transform.GetChild(0).gameObject;
        ghostBallGO.SetActive(true);
        // Uniform scale equals the ball collider's diameter; a radius of 0.25 gives a scale of
        // 0.5.
        ghostBallGO.transform.localScale = Vector3.one * ballGO.GetComponent<SphereCollider>().radius * 2f ;
        startTime = Time.timeSinceLevelLoad;
        LoadSessionRecord();
        isInited = true;
    }

    /// <summary>
    /// BallSpawner.SpawnBallEvent is static, so the handler must be removed or it would outlive
    /// this object.
    /// </summary>
    private void OnDestroy()
    {
        BallSpawner.SpawnBallEvent -= OnSpawnBall;
    }

    private void OnSpawnBall(GameObject _ballGO)
    {
        ballGO = _ballGO;
        Init();
    }

    /// <summary>
    /// Reads a 4-byte count, then that many records of four 4-byte floats (time, x, y, z) in
    /// BitConverter's byte order, the same layout SaveSessionRecord writes. If the file is absent,
    /// PrevSessionRecords stays null and PlayRecord deactivates the ghost.
    /// </summary>
    private void LoadSessionRecord()
    {
        Scene curScene = SceneManager.GetActiveScene();
        var recordFileName = curScene.name + "SessionRecord";
        var pathToRecordFile = Path.Combine(Application.persistentDataPath, recordFileName);

        if (File.Exists(pathToRecordFile))
        {
            var fs = File.Open(pathToRecordFile, FileMode.Open);
            byte[] bytes = new byte[4];
            fs.Read(bytes, 0, 4);
            PrevSessionRecords = new List<Record>(BitConverter.ToInt32(bytes, 0));

            // Capacity was set from the stored count, so it serves as the number of records to
            // read.
            for (int i = 0; i < PrevSessionRecords.Capacity; ++i)
            {
                var curRecord = new Record();
                bytes = new byte[4];
                fs.Read(bytes, 0, 4);
                curRecord.time = BitConverter.ToSingle(bytes, 0);

                bytes = new byte[4];
                fs.Read(bytes, 0, 4);
                curRecord.positionX = BitConverter.ToSingle(bytes, 0);

                bytes = new byte[4];
                fs.Read(bytes, 0, 4);
                curRecord.positionY = BitConverter.ToSingle(bytes, 0);

                bytes = new byte[4];
                fs.Read(bytes, 0, 4);
                curRecord.positionZ = BitConverter.ToSingle(bytes, 0);

                PrevSessionRecords.Add(curRecord);
            }

            fs.Close();
        }
    }
    void FixedUpdate()
    {
        if (!isInited) return;
        PlayRecord();
    }

    void PlayRecord()
    {
        // At least two records from the current index onward are needed to interpolate.
        if (PrevSessionRecords == null || PrevSessionRecords.Count <= prevRecordCurPosTimeIndex + 1)
        {
            if (gameObject.activeSelf)
                gameObject.SetActive(false);
            return;
        }

        var curTime = Time.timeSinceLevelLoad - startTime;
        // Moves past every record whose time is already over; with times 0, 0.05 and 0.1 and
        // curTime 0.07, the index ends at 1.
        while (PrevSessionRecords.Count > prevRecordCurPosTimeIndex + 1 && PrevSessionRecords[prevRecordCurPosTimeIndex + 1].time < curTime)
        {
            ++prevRecordCurPosTimeIndex;
        }

        // Advancing can reach the last record, which leaves nothing to interpolate toward, so
        // playback ends here as well.
        if (PrevSessionRecords.Count <= prevRecordCurPosTimeIndex + 1)
        {
            gameObject.SetActive(false);
            return;
        }

        // Fraction of the way between the two records; (0.07 - 0.05) / (0.1 - 0.05) = 0.4. Clamp01
        // keeps it within 0 to 1.
        var lerpValue = Mathf.Clamp01((curTime - PrevSessionRecords[prevRecordCurPosTimeIndex].time) / 
             (PrevSessionRecords[prevRecordCurPosTimeIndex + 1].time - PrevSessionRecords[prevRecordCurPosTimeIndex].time));

        lerpVector1.Set(
                    PrevSessionRecords[prevRecordCurPosTimeIndex].positionX,
                    PrevSessionRecords[prevRecordCurPosTimeIndex].positionY,
                    PrevSessionRecords[prevRecordCurPosTimeIndex].positionZ
            );
        lerpVector2.Set(
                    PrevSessionRecords[prevRecordCurPosTimeIndex + 1].positionX,
                    PrevSessionRecords[prevRecordCurPosTimeIndex + 1].positionY,
                    PrevSessionRecords[prevRecordCurPosTimeIndex + 1].positionZ
            );

        ghostBallGO.transform.position = Vector3.Lerp(lerpVector1, lerpVector2, lerpValue);
    }
}
