/*
 * Keeps one saved ball pose that the ball can be sent back to: a trigger sphere sized like the
 * ball, plus a stored position, rotation and aim direction. The owner calls Initialize once after
 * creating a marker, EnablePos each time it saves a pose, and ApplyPos to copy that pose back onto
 * the ball and its aimer. DisablePos hides the marker, and an inactive marker counts as free for
 * reuse. Markers are grouped under one holder object named prevPosParentName. The holder is found
 * or created next to the ball, and a static cache of it is used when the ball sits at the scene
 * root.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class BallResetPosition : MonoBehaviour
{
    private const string prevPosParentName = "PrevPositions";
    /// <summary>
    /// Cached holder used only when the ball has no parent. It is set on the first lookup or
    /// creation in that case and reused afterwards, while a ball with a parent has its siblings
    /// searched on every call.
    /// </summary>
    private static Transform rootPrevPosParent;

    /// <summary>
    /// BallReseter treats a marker as free for reuse whenever its object is inactive.
    /// </summary>
    public bool IsEnabled => gameObject.activeSelf;
    private Vector3 aimDir;

    public void Initialize(string name)
    {
        this.name = name;

        var collider = gameObject.AddComponent<SphereCollider>();
        // The radius is copied from the ball at this moment, so Initialize must run after
        // BallSpawner.Ball exists.
        collider.radius = BallSpawner.Ball.GetComponent<SphereCollider>().radius;
        collider.gameObject.layer = LayerMask.NameToLayer("PrevPosition");
        collider.isTrigger = true;
    }

    void AutoSetParent()
    {
        bool isPosParentExist = false;
        if (BallSpawner.Ball.transform.parent != null)
        {
            for (int i = 0; i < BallSpawner.Ball.transform.parent.childCount; i++)
            {
                var current = BallSpawner.Ball.transform.parent.GetChild(i).gameObject;
                if (current.name == prevPosParentName)
                {
                    transform.SetParent(current.transform);
                    isPosParentExist = true;
                    break;
                }
            }
        }
        else
        {
            if (rootPrevPosParent == null)
            {
                var scene = SceneManager.GetActiveScene();
                var rootObjects = new List<GameObject>(scene.GetRootGameObjects());
                foreach (var rootObject in rootObjects)
                {
                    if (rootObject.name == prevPosParentName)
                    {
                        rootPrevPosParent = rootObject.transform;
                        transform.SetParent(rootPrevPosParent);
                        isPosParentExist = true;
                        break;
                    }
                }
            }
            else
            {
                transform.SetParent(rootPrevPosParent);
                isPosParentExist = true;
            }
        }

        // Reached when no holder was found. A new one is made as a sibling of the ball, or at
        // scene root when the ball has no parent, and it is cached only in the root case.
        if (!isPosParentExist)
        {
            var prevPosGO = new GameObject(prevPosParentName);
            prevPosGO.transform.SetParent(BallSpawner.Ball.transform.parent);
            transform.SetParent(prevPosGO.transform);
            if (BallSpawner.Ball.transform.parent == null)
            {
                rootPrevPosParent = prevPosGO.transform;
            }
        }
    }

    public void EnablePos(Vector3 pos, Quaternion rot, Vector3 aimDir)
    {
        transform.position = pos;
        transform.rotation = rot;
        this.aimDir = aimDir;

        // Parenting is redone on every enable, so the marker follows a change of the ball's parent
        // since the last save.
        AutoSetParent();

        gameObject.SetActive(true);
    }

    public void DisablePos()
    {
        gameObject.SetActive(false);
    }

    public void ApplyPos(GameObject ballGO, BallAimer ballAimer)
    {
        ballGO.transform.position = transform.position;
        ballGO.transform.rotation = transform.rotation;
        ballAimer.SetDir(aimDir);
    }
}
