/*
 * Removes its game object the configured number of seconds after the component starts, using
 * Unity's local destroy.
 */
using System.Collections;
using UnityEngine;

public class DestroySelf : MonoBehaviour
{
	public float time;
	
	private void Start()
	{
		DestroyLocal();
	}

	public void DestroyLocal()
	{
		Destroy(gameObject, time);
	}

	private IEnumerator DestroyOnline()
	{
		yield return new WaitForSeconds(time);
		PhotonNetwork.Destroy(gameObject);
	}
}
