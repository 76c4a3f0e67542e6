/*
 * Translates a label's text through the game's string table, adding pre before and tail after, and
 * retranslates on demand.
 */
using UnityEngine;

public class LocalText : MonoBehaviour {

	public UILabel label;
	public string english;
	public string pre;
	public string tail;
    public bool tanslateText=true;

	void Awake(){
		label =transform.GetComponent<UILabel>();
		// The label's authored text becomes the lookup key for every later translation.
		english = label.text;

        if (GameManager.Instance.Launguage == SystemLanguage.Korean.ToString() ||
            GameManager.Instance.Launguage == SystemLanguage.Japanese.ToString() ||
            GameManager.Instance.Launguage == SystemLanguage.Chinese.ToString()) {
            // For these languages the font is shrunk once per Awake by 10%, for example 30 becomes
            // 27.
            label.fontSize = (int)(label.fontSize * 0.9f);
        }
	}
	
	void OnEnable () {
		if(tanslateText){
			label.text = pre + GameManager.Instance.getString(english) + tail;
		}
	}
	
	public void changeText(string _text){
		this.english = _text;
		if(tanslateText){
			if(label==null){
				label = transform.GetComponent<UILabel>();
			}
			label.text = pre + GameManager.Instance.getString(english) + tail;
		}
	}
	
	/// <summary>
	/// Called by the langChange broadcast from Splash after a language is picked.
	/// </summary>
	public void langChange(){
		changeText(english);
	}
}
