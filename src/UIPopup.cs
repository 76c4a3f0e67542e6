using System;
using UnityEngine;

/// <summary>
/// On the popup's root. Its yes button (an NGUIBtn aimed here with message "OnYes") hands the
/// root to OnYesCallback; OnNo only closes. Closing destroys the popup when objectdestoy is set,
/// otherwise hides it for reuse.
/// </summary>
public class UIPopup : MonoBehaviour {
	public Action<GameObject> OnYesCallback;
	public bool objectdestoy = true;

	void OnYes(GameObject g){
		if(OnYesCallback != null){
			OnYesCallback(gameObject);
		}
		close();
	}

	void OnNo(GameObject g){
		close();
	}

	void close(){
		if(objectdestoy){
			Destroy(gameObject);
		}else{
			gameObject.SetActive(false);
		}
	}
}
