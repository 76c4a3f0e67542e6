/*
 * Changes this sprite's alpha in 0.05-second steps over roughly fadetime seconds.
 */
using UnityEngine;
using System.Collections;

public class FadeInOut : MonoBehaviour {
	public bool fadeout=true;
	public float fadetime=1;
	
	UI2DSprite fadeimage;
	void OnEnable(){
		fadeimage = GetComponent<UI2DSprite>();
		if(fadeout){
		// fadeout true raises alpha from 0 to 1; false runs FadeIn, which lowers it from 1 to 0
		// and then destroys the object.
		StartCoroutine("FadeOut");
		}else
		StartCoroutine("FadeIn");
	}
	
	IEnumerator FadeIn(){
		for(float f = 1f; f >= 0f-0.05f/fadetime; f -= 0.05f/fadetime) {
					fadeimage.alpha =f;
					yield return new WaitForSeconds(0.05f);
			}
		Destroy(gameObject);		
	}

	IEnumerator FadeOut(){
		for(float f = 0f; f <= 1f+0.05f/fadetime; f += 0.05f/fadetime) {
					fadeimage.alpha =f;
					yield return new WaitForSeconds(0.05f);
			}
	}
}
