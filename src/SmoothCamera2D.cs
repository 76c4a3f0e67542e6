/*
 * Each frame while follow is set and a target exists, moves the camera by the target's offset from
 * the viewport-centre world point. The target is centred at once, with no easing.
 */
using UnityEngine;

public class SmoothCamera2D : MonoBehaviour {
    public Transform target;
    public bool follow = false;
    
    void Update() {
    	
        if (target && follow) {
            Vector3 viewPos = camera.WorldToViewportPoint(target.position);
            Vector3 delta = target.position - camera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, viewPos.z));
            Vector3 destination = transform.position + delta;
			transform.position = destination;
        }
    }
}
