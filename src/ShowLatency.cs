/*
 * Refreshes the attached Text every frame with the Photon cloud region and ping, but only while
 * connected.
 */
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(Text))]
public class ShowLatency : MonoBehaviour
{
  private Text _text;


  public string Region
  {
    get { return PhotonNetwork.CloudRegion.ToString(); }
  }


  void Awake()
  {
    _text = GetComponent<Text>();
  }


  void Update ()
  {
    // Frames spent disconnected skip the write, so the label keeps its last shown values.
    if (PhotonNetwork.connectionState != ConnectionState.Connected) return;
    _text.text = "Region: " + Region +"\r\nPing: " + PhotonNetwork.GetPing() + " ms";  
  }
}
