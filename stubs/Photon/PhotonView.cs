// Stand-in for PUN classic's PhotonView, [PunRPC], PhotonMessageInfo, PhotonStream, IPunObservable and PhotonTransformView: networked objects and their RPCs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

[AttributeUsage(AttributeTargets.Method)]
public sealed class PunRPC : Attribute
{
}

public struct PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    public readonly PhotonView photonView;
    readonly double time;

    public PhotonMessageInfo(PhotonPlayer player, double timestamp, PhotonView view)
    {
        sender = player;
        time = timestamp;
        photonView = view;
    }

    public double timestamp => time;
}

public class PhotonStream
{
    readonly Queue<object> data;

    public PhotonStream(bool write, object[] incomingData)
    {
        isWriting = write;
        data = new Queue<object>(incomingData ?? new object[0]);
    }

    public bool isWriting { get; }
    /// <summary>
    /// Nothing checks isWriting here; PUN logs an error and ignores SendNext on a stream that is
    /// reading.
    /// </summary>
    public void SendNext(object obj) => data.Enqueue(obj);
    /// <summary>
    /// Reading past the end gives null here and isWriting is not checked; PUN logs an error when
    /// reading a writing stream, and reading past its data throws.
    /// </summary>
    public object ReceiveNext() => data.Count > 0 ? data.Dequeue() : null;
    internal int Count => data.Count;
    internal object[] ToArray() => data.ToArray();
}

public interface IPunObservable
{
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}

public class PhotonView : MonoBehaviour
{
    const int MaxViewIds = 1000;

    [SerializeField] int viewIdField;

    public int ownerId;

    public int viewID
    {
        get => viewIdField;
        set
        {
            viewIdField = value;
            ownerId = value / MaxViewIds;
        }
    }

    public PhotonPlayer owner => PhotonPlayer.Find(ownerId);
    public bool isMine => ownerId == PhotonNetwork.player.ID || owner == null && PhotonNetwork.isMasterClient;

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (PhotonNetwork.room == null)
        {
            Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
            return;
        }
        if (viewID < 1)
        {
            Debug.LogError("Illegal view ID:" + viewID + " method: " + methodName + " GO:" + gameObject.name);
            return;
        }
        parameters ??= new object[0];
        var info = new PhotonMessageInfo(PhotonNetwork.player, PhotonNetwork.time, this);
        if (target != PhotonTargets.MasterClient || !PhotonNetwork.isMasterClient)
        {
            PhotonNetwork.ToOthers(target == PhotonTargets.MasterClient ? PhotonNetwork.masterClient?.ID : null, new PhotonCloud.Message("Rpc", viewID, methodName, parameters));
        }
        bool viaServer = target == PhotonTargets.AllViaServer || target == PhotonTargets.AllBufferedViaServer;
        if (target == PhotonTargets.Others || target == PhotonTargets.MasterClient && !PhotonNetwork.isMasterClient)
        {
            return;
        }
        if (viaServer && !PhotonNetwork.offlineMode)
        {
            Room room = PhotonNetwork.room;
            PhotonNetwork.Later(() =>
            {
                if (PhotonNetwork.room == room && this != null)
                {
                    ExecuteRpc(methodName, parameters, info);
                }
            });
        }
        else
        {
            ExecuteRpc(methodName, parameters, info);
        }
    }

    // Runs every [PunRPC] method of that name whose parameters fit, on every MonoBehaviour of this object (disabled ones too).
    internal void ExecuteRpc(string methodName, object[] parameters, PhotonMessageInfo info)
    {
        bool found = false;
        foreach (UnityEngine.MonoBehaviour behaviour in GetComponents<UnityEngine.MonoBehaviour>())
        {
            for (Type t = behaviour.GetType(); t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == methodName && m.IsDefined(typeof(PunRPC), true)))
                {
                    object[] args = FitArguments(method.GetParameters(), parameters, info);
                    if (args == null)
                    {
                        continue;
                    }
                    found = true;
                    try
                    {
                        method.Invoke(behaviour, args);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException ?? e);
                    }
                }
            }
        }
        if (!found)
        {
            Debug.LogError("PhotonView with ID " + viewID + " has no method \"" + methodName + "\" marked with the [PunRPC](C#) property! Args: " +
                string.Join(", ", parameters.Select(p => p?.GetType().Name ?? "null")));
        }
    }

    static object[] FitArguments(ParameterInfo[] wanted, object[] given, PhotonMessageInfo info)
    {
        bool withInfo = wanted.Length == given.Length + 1 && wanted[wanted.Length - 1].ParameterType == typeof(PhotonMessageInfo);
        if (wanted.Length != given.Length && !withInfo)
        {
            return null;
        }
        for (int i = 0; i < given.Length; i++)
        {
            Type type = wanted[i].ParameterType;
            // A null argument is refused here for a non-nullable value-type parameter, and an enum
            // parameter must get the enum itself. PUN's type check skips null arguments and also
            // accepts the enum's underlying type.
            if (given[i] == null ? type.IsValueType && Nullable.GetUnderlyingType(type) == null : !type.IsInstanceOfType(given[i]))
            {
                return null;
            }
        }
        return withInfo ? given.Append(info).ToArray() : given;
    }
}

// Streams the object's position and rotation; on another client's copy the received values are applied as they come
// (no interpolation, so there are no old positions to clear).
[RequireComponent(typeof(PhotonView))]
public class PhotonTransformView : MonoBehaviour, IPunObservable
{
    public void ClearOldPositions()
    {
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(transform.position);
            stream.SendNext(transform.rotation);
        }
        else
        {
            transform.position = (Vector3)stream.ReceiveNext();
            transform.rotation = (Quaternion)stream.ReceiveNext();
        }
    }
}
