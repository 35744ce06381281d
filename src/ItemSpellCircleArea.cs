/*
 * Draws a circle outline with a LineRenderer in local space. Awake sizes the line to segments + 1
 * points, and CreatePoints must be called afterwards to set their positions.
 */
using UnityEngine;

public class ItemSpellCircleArea : MonoBehaviour {

    public int segments;
    public float radius;
    
    private LineRenderer _line;
    
    private void Awake() {
        _line = GetComponent<LineRenderer>();
        
        _line.positionCount = segments + 1;
        _line.useWorldSpace = false;
    }

    private void OnDrawGizmosSelected() {
        
        Gizmos.DrawWireSphere(transform.position, radius);
        Gizmos.color = Color.magenta;
    }

    public void CreatePoints() {
        
        float angle = 20f;
        // Points start at 20° and step 360/segments degrees, so the extra last point lands on the
        // first and closes the loop. The radius is scaled by 0.7, so radius 2 draws at 1.4.
        for (int i = 0; i < (segments + 1); i++) {
            float x = Mathf.Sin(Mathf.Deg2Rad * angle) * radius * 0.7f;
            float y = Mathf.Cos(Mathf.Deg2Rad * angle) * radius * 0.7f;
            
            _line.SetPosition(i, new Vector3(x, y, 1f));

            angle += (360f / segments);
        }
    }
}
