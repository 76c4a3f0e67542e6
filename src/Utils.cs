/*
 * Static helpers for sending a message to every object in the scene, finding a named descendant
 * and removing all children.
 */
using UnityEngine;

public static class Utils {

    public static void BroadcastAll(string fun, object msg)
    {
		
        // Only root objects are messaged, because BroadcastMessage already reaches each root's
        // descendants; objects without a receiver are skipped.
        GameObject[] gos = (GameObject[])GameObject.FindObjectsOfType(typeof(GameObject));
		
        foreach (GameObject go in gos)
        {
            if (go && go.transform.parent == null)
            {
                go.gameObject.BroadcastMessage(fun, msg, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
	
    public static void BroadcastAll(string fun)
    {
        GameObject[] gos = (GameObject[])GameObject.FindObjectsOfType(typeof(GameObject));
		
        foreach (GameObject go in gos)
        {
            if (go && go.transform.parent == null)
            {
                go.gameObject.BroadcastMessage(fun, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
    
    public static GameObject getChildGameObject(this Transform fromTransform, string withName, bool includeInactive = true)
    {
        Transform[] ts = fromTransform.GetComponentsInChildren<Transform>(includeInactive);
        // Searches this transform and all its descendants, including inactive ones by default, and
        // returns the first exact name match or null.
        foreach (Transform t in ts) if (t.gameObject.name == withName) return t.gameObject;
        return null;
    }
    public static void DestroyAllChild(Transform t){

		// Walks from the last child down, because DestroyImmediate removes each child at once and
		// would shift the indices of later children.
		for(int i=t.childCount-1; i>=0; i--){
			GameObject go = t.GetChild(i).gameObject;
			GameObject.DestroyImmediate(go);
		}
	}
}
