/*
 * Exposes the Photon connection state as four booleans, each comparing
 * PhotonNetwork.connectionState with one state, so at most one is true at once.
 */
using UnityEngine;

public class PhotonManager : Photon.PunBehaviour
{
	public bool IsConnecting
	{
		get
		{
			return PhotonNetwork.connectionState == ConnectionState.Connecting;
		}
	}

	public bool IsConnected
	{
		get
		{
			return PhotonNetwork.connectionState == ConnectionState.Connected;
		}
	}

	public bool IsDisconnecting
	{
		get
		{
			return PhotonNetwork.connectionState == ConnectionState.Disconnecting;
		}
	}

	public bool IsDisconnected
	{
		get
		{
			return PhotonNetwork.connectionState == ConnectionState.Disconnected;
		}
	}	
}
