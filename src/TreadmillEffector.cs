/*
 * Pushes any collider with a PlayerMove along the belt while it stays in this trigger; the sign of
 * translateForce sets the direction, and ChangeDirection negates it.
 */
using UnityEngine;

public class TreadmillEffector : MonoBehaviour
{
    public float translateForce = 2;
    
    private void Start()
    {
        AudioManager.Instance.PlayEvent("Treadmill", gameObject);
    }

    public void ChangeDirection()
    {
        translateForce *= -1;
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        if (other.GetComponent<PlayerMove>())
        {
            var oTrans = other.GetComponent<Transform>();
            // Moves translateForce units per second, for example 2 per second to the right at the
            // default; negative values move left.
            oTrans.Translate(Vector3.right * Time.deltaTime * translateForce);
        }
    }
}
