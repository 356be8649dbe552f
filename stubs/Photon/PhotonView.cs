// Stand-in for Photon PUN classic's PhotonView, PunRPC, PhotonStream, PhotonMessageInfo and IPunObservable.
using System;
using System.Collections.Generic;
using UnityEngine;

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public interface IPunObservable
{
	void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}

public class PhotonView : Photon.MonoBehaviour
{
	public int ownerId;
	public int viewIdField;

	// Setting the id also sets the owner: ids are ownerActorId * 1000 + n (owner 0: a scene view).
	public int viewID
	{
		get { return viewIdField; }
		set
		{
			ownerId = value / PhotonNetwork.MAX_VIEW_IDS;
			viewIdField = value;
		}
	}

	public PhotonPlayer owner
	{
		get
		{
			Room room = PhotonNetwork.room;
			return room == null ? null : room.m_players.Find(p => p.ID == ownerId);
		}
	}

	public bool isOwnerActive { get { return ownerId != 0 && owner != null; } }

	public bool isMine
	{
		get { return ownerId == PhotonNetwork.player.ID || (!isOwnerActive && PhotonNetwork.isMasterClient); }
	}

	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		PhotonNetwork.RPC(this, methodName, target, parameters);
	}
}

// What OnPhotonSerializeView writes (isWriting) or reads (isReading): a queue of values.
public class PhotonStream
{
	readonly bool m_write;
	readonly Queue<object> m_data;

	public bool isWriting { get { return m_write; } }
	public bool isReading { get { return !m_write; } }

	public void SendNext(object obj)
	{
		if (!m_write)
		{
			Debug.LogError("SendNext: the stream is being read");
			return;
		}
		m_data.Enqueue(obj);
	}

	public object ReceiveNext()
	{
		if (m_write)
		{
			Debug.LogError("ReceiveNext: the stream is being written");
			return null;
		}
		return m_data.Dequeue();
	}
}

public struct PhotonMessageInfo
{
}
