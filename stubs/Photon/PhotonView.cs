// Stand-in for PUN classic's PhotonView, Photon.MonoBehaviour, PhotonStream and PhotonMessageInfo:
// a view's ID names it on every client (setting viewID registers it once the view is in the scene,
// i.e. awake: a prefab's view is not registered; destroying it unregisters it), its owner is the
// actor viewID / 1000 (below 1000: a scene view, owned by the master client; 0: no ID yet, no
// owner), RPCs go to the [RPC] methods of its GameObject's scripts, and its observed components'
// OnPhotonSerializeView streams the owner's state to the others.
using System.Collections.Generic;
using UnityEngine;

public enum ViewSynchronization { Off, ReliableDeltaCompressed, Unreliable, UnreliableOnChange }

public class PhotonView : UnityEngine.MonoBehaviour
{
	[SerializeField] int viewIdField;
	bool awake;
	public ViewSynchronization synchronization;
	public List<Component> ObservedComponents = new List<Component>();
	public object[] lastOnSerializeDataSent;
	public object[] lastOnSerializeDataReceived;

	public int viewID
	{
		get { return viewIdField; }
		set
		{
			int old = viewIdField;
			viewIdField = value;
			if (awake) PhotonNetwork.RegisterView(this, old, value);
		}
	}

	public PhotonPlayer owner { get { return PhotonNetwork.ViewOwner(viewIdField); } }
	public bool isMine { get { return PhotonNetwork.IsViewMine(viewIdField); } }

	public void RPC(string methodName, PhotonTargets target, params object[] parameters) { PhotonNetwork.RPC(this, methodName, target, parameters); }
	public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters) { PhotonNetwork.RPC(this, methodName, targetPlayer, parameters); }

	/// <summary>The view of the component's GameObject (the newest one, while an old one waits for its destruction).</summary>
	public static PhotonView Get(Component component)
	{
		PhotonView[] all = component.GetComponents<PhotonView>();
		return all.Length == 0 ? null : all[all.Length - 1];
	}

	void Awake()
	{
		awake = true;
		if (viewIdField != 0) PhotonNetwork.RegisterView(this, 0, viewIdField);
	}

	void OnDestroy()
	{
		PhotonNetwork.RegisterView(this, viewIdField, 0);
	}
}

namespace Photon
{
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		public PhotonView photonView { get { return PhotonView.Get(this); } }
	}
}

public class PhotonStream
{
	readonly bool writing;
	readonly List<object> data;
	int next;

	internal PhotonStream(bool write, object[] incoming)
	{
		writing = write;
		data = incoming == null ? new List<object>() : new List<object>(incoming);
	}

	public bool isWriting { get { return writing; } }

	public void SendNext(object obj)
	{
		if (!writing) { Debug.LogError("SendNext() called on a reading PhotonStream"); return; }
		data.Add(obj);
	}

	public object ReceiveNext()
	{
		if (writing) { Debug.LogError("ReceiveNext() called on a writing PhotonStream"); return null; }
		return next < data.Count ? data[next++] : null;
	}

	internal object[] Data { get { return data.ToArray(); } }
}

public class PhotonMessageInfo
{
	public readonly PhotonPlayer sender;
	public readonly double timestamp;
	public readonly PhotonView photonView;

	internal PhotonMessageInfo(PhotonPlayer sender, double timestamp, PhotonView view)
	{
		this.sender = sender;
		this.timestamp = timestamp;
		photonView = view;
	}
}
