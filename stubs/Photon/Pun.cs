// Stand-in for Photon PUN 2's scripting types (Photon.Pun): PhotonView, the MonoBehaviour bases,
// RPC and observation types, PhotonTransformView and PhotonRigidbodyView. Not Photon's code: only
// the members that the game, the example host and the other stand-ins call.
using System;
using System.Collections.Generic;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget { All, Others, MasterClient, AllBufferedViaServer, OthersBuffered }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public struct PhotonMessageInfo { }

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    /// <summary>Makes the networked objects that PhotonNetwork.Instantiate asks for, inactive.</summary>
    public interface IPunPrefabPool
    {
        GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);
    }

    public class ServerSettings
    {
        public AppSettings AppSettings;
    }

    /// <summary>The values one observed component writes, read back in the same order.</summary>
    public class PhotonStream
    {
        readonly Queue<object> values;
        public bool IsWriting { get; }

        internal PhotonStream(bool writing, object[] received = null)
        {
            IsWriting = writing;
            values = new Queue<object>(received ?? new object[0]);
        }

        internal object[] ToArray() => values.ToArray();
        public void SendNext(object obj) => values.Enqueue(obj);
        public object ReceiveNext() => values.Dequeue();
    }

    public class PhotonView : MonoBehaviour
    {
        /// <summary>Set in the scene for scene views; PhotonNetwork.Instantiate sets it for the others.</summary>
        public int ViewID;
        internal int OwnerActorNr;

        /// <summary>Scene views belong to the master client.</summary>
        public bool IsMine => OwnerActorNr == 0 ? PhotonNetwork.IsMasterClient : OwnerActorNr == PhotonNetwork.LocalPlayer.ActorNumber;

        public static PhotonView Find(int viewID) => PhotonNetwork.GetPhotonView(viewID);

        public void RPC(string methodName, RpcTarget target, params object[] parameters) =>
            PhotonNetwork.Rpc(this, methodName, target, parameters);

        void Awake() => PhotonNetwork.Views[ViewID] = this;

        void OnDestroy()
        {
            if (PhotonNetwork.Views.TryGetValue(ViewID, out var view) && ReferenceEquals(view, this)) PhotonNetwork.Views.Remove(ViewID);
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        PhotonView view;
        public PhotonView photonView => view ? view : (view = GetComponent<PhotonView>());
    }

    /// <summary>Every active, enabled one gets the callbacks.</summary>
    public class MonoBehaviourPunCallbacks : MonoBehaviourPun
    {
        public virtual void OnConnected() { }
        public virtual void OnRoomListUpdate(List<RoomInfo> roomList) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
    }

    public class PhotonTransformView : MonoBehaviour, IPunObservable
    {
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting)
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

    public class PhotonRigidbodyView : MonoBehaviour, IPunObservable
    {
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            var body = GetComponent<Rigidbody>();
            if (stream.IsWriting) stream.SendNext(body.velocity);
            else body.velocity = (Vector3)stream.ReceiveNext();
        }
    }
}
