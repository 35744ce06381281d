using UnityEngine;

public class ItemTransfer : MonoBehaviour {

	// Use this for initialization
	void Start () {
        Physics2D.IgnoreLayerCollision(9, 10, true);
	}
}
