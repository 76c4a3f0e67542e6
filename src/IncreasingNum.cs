/*
 * Animates a label's integer toward a target value, easing in LateUpdate and formatting with group
 * separators when comma is set.
 */
using UnityEngine;

public class IncreasingNum : MonoBehaviour {
	
	UILabel label;
	int ToNum;
	int DisplayNum;
	float CurrentNum;
	public bool comma=true;
	float rate = 0.01f;

	void Awake(){
		label = GetComponent<UILabel>();
	}
	
	void LateUpdate () {
		if(ToNum!=DisplayNum){
			// rate grows each frame, so the approach speeds up: from 0 toward 1000, frame one
			// moves to 11, frame two to about 22.9.
			rate+=0.001f;
			CurrentNum += (ToNum-CurrentNum)*rate;
			// Within one unit of the target the value snaps to it, which stops further updates.
			if(Mathf.Abs(ToNum-CurrentNum) < 1){
				CurrentNum = DisplayNum = ToNum;
			}
			DisplayNum = Mathf.RoundToInt(CurrentNum);
			if(comma){
				label.text = DisplayNum.ToString("#,##0");
			}else{
				label.text = DisplayNum.ToString();	
			}
		}
		
	}
	
	public void SetInitNum(int _num){
		label = GetComponent<UILabel>();
		if(comma){
			label.text= _num.ToString("#,##0");
		}else{
			label.text = _num.ToString();	
		}
		// Setting all three equal shows the number without animation.
		CurrentNum =DisplayNum = ToNum = _num;
	}
	
	public void SetNum(int _num){
		if(label==null){
			label = GetComponent<UILabel>();
		}		
		// Starts from the number shown; the label must hold an integer, optionally with commas or
		// the locale's group separators, or Parse throws.
		CurrentNum = DisplayNum = int.Parse(label.text.Replace(",",string.Empty), System.Globalization.NumberStyles.Integer | System.Globalization.NumberStyles.AllowThousands);
		ToNum = _num;
		// Resets the speed so every new target starts with a slow ease.
		rate = 0.01f;
	}
}
