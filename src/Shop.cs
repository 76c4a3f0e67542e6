/*
 * Shop screen with a gold tab for in-app purchases and a material tab where gold is spent on
 * stored items. Item rows change gold through GameManager and broadcast refresh messages.
 * Purchases go out to the native layer, or to a delayed fake reply in debug mode, with a 30 second
 * timeout that reports an error if no reply arrives. The Waiting overlay is shown on purchase and
 * hidden by updateGold.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Shop : MonoBehaviour {

    public bool MaterialFirst = true;
    public GameObject GoldTap, MaterialTap;
    public Sprite FocusTap, UnFocusTap;
    public NGUIBtn GoldBtn,MaterialBtn;
    public IncreasingNum GoldNum;
    static Dictionary<string, int> kc;
    void Start()
    {
        if (MaterialFirst) {
            GoldBtn.ui2DSprite.sprite2D = UnFocusTap;
            MaterialBtn.ui2DSprite.sprite2D = FocusTap;
            GoldTap.SetActive(false);
            MaterialTap.SetActive(true);
            setMaterial();
        }
        else
        {
            GoldBtn.ui2DSprite.sprite2D = FocusTap;
            MaterialBtn.ui2DSprite.sprite2D = UnFocusTap;
            MaterialTap.SetActive(false);
            GoldTap.SetActive(true);
        }
        GoldNum.SetInitNum(GameManager.Instance.getGame("goldnum"));
    }
    //transform self to gold, gameobject = row
    public void ItemClick(GameObject obj)
    {
        // Cost labels read like "x -50". Stripping "x " leaves a signed number that is added to
        // gold, so negative values spend it.
        string str = obj.GetComponentInChildren<UILabel>().text.Replace("x ", string.Empty);
        int num = int.Parse(str);
        //gold is enough, tranform
        if (GameManager.Instance.getGame("goldnum") + num >= 0)
        {
            // Reached only when gold stays non-negative after the change. With 40 gold and a cost
            // of -50 the sum is -10, so the popup opens instead.
            GameManager.Instance.addGame("goldnum", num);
            Utils.BroadcastAll("updateGold", "ok");
            
            //name: thumb name ,
            int addnum = int.Parse(obj.transform.parent.Find("getNum").GetComponent<UILabel>().text.Replace("(+", string.Empty).Replace(")", string.Empty));
            // The row's GameObject name serves as both the store key and the weapon lookup key.
            // getNum text such as "(+3)", parsed just before, gives the amount 3.
            string name = obj.transform.parent.gameObject.name;
            GameManager.Instance.addStore(name, addnum);
            obj.transform.parent.Find("curNum").GetComponent<IncreasingNum>().SetNum((int)GameManager.Instance.getStore(name));


            // Weapons and other stores are refreshed under different broadcast arguments.
            if (World.Weapons.ContainsKey(name))
            {
                Utils.BroadcastAll("updateStoresView", "weapons");
            }
            else
            {
                Utils.BroadcastAll("updateStoresView", "stores");
            }
            //page outfitting 
            if (GameManager.Instance.activeModule == ActiveModule.Path)
            {
                Utils.BroadcastAll("updateOutfittingforinapp");
            }
            else if (GameManager.Instance.activeModule == ActiveModule.Ship)
            {
                if (name == "dragon herb")
                {
                    Utils.BroadcastAll("updatedragonhub");
                }
                
                
            }
           
                
        }
        else //jump to gold
        {
            ShowNotEnoughGold();
        }
    }

    private void updateInAppGold(string result)
    {
        // Plays the purchase sound only while the gold tab is visible and the result is ok, then
        // leaves the refresh to updateGold.
        if (GoldTap.activeInHierarchy && result=="ok")
        {
            AudioClip ac = Resources.Load ("Sounds/zem", typeof(AudioClip)) as AudioClip;
            GameManager.Instance.Effect_sound(ac);
        }
        updateGold(result);
    }
    
    private void updateGold(string result)
    {
        // With the gold tab visible, gold refreshes only on ok, but the Waiting overlay is hidden
        // for any result, including the timeout error. Otherwise gold is refreshed
        // unconditionally.
        if (GoldTap.activeInHierarchy){
        if (result=="ok")
        {
          GoldNum.SetNum(GameManager.Instance.getGame("goldnum"));
        }
      
        GoldTap.transform.Find("Waiting").gameObject.SetActive(false);
        }
       else
        {
           GoldNum.SetNum(GameManager.Instance.getGame("goldnum"));
        }
    }

    public void setMaterial()
    {
        UITable table = MaterialTap.GetComponentInChildren<UITable>();
        foreach (Transform child in table.transform)
        {
            string name = child.gameObject.name;
            // Rows with no matching store entry are hidden, and Reposition then lays the table out
            // against the remaining rows.
            if (GameManager.Instance.stores.ContainsKey(name))
                child.Find("curNum").GetComponent<IncreasingNum>().SetInitNum((int)GameManager.Instance.getStore(name));
            else child.gameObject.SetActive(false);
        }
        table.Reposition();
    }

    public void selectBtnClick(GameObject obj)
    {
        switch(obj.name)
        {
            case "GoldBtn":
                GoldBtn.ui2DSprite.sprite2D = FocusTap;
                MaterialBtn.ui2DSprite.sprite2D = UnFocusTap;
                MaterialTap.SetActive(false);
                GoldTap.SetActive(true);
                break;
            case "MaterialBtn":
                GoldBtn.ui2DSprite.sprite2D = UnFocusTap;
                MaterialBtn.ui2DSprite.sprite2D = FocusTap;
                GoldTap.SetActive(false);
                MaterialTap.SetActive(true);
                break;
        }
    }
    // in app code -------------------------
    public void buyClick(GameObject obj)
    {
        // Parent names carry a number from the fifth character on, so "item3" gives 3 and product
        // id PID[2].
        int index = int.Parse(obj.transform.parent.gameObject.name.Substring(4));

        GoldTap.transform.Find("Waiting").gameObject.SetActive(true);
        // Started by name so that getfakeFromPhone can stop it with StopCoroutine using the same
        // string.
        StartCoroutine("InAppTimeout", 30.0f);
        if (GameManager.Instance.debugMode)
            StartCoroutine(getfakeFromPhone(2.0f, GameManager.Instance.PID[index-1]));
        else
            GameManager.Instance.ToMobileNative("BILLING", GameManager.Instance.PID[index-1]);
    }
    
    //this part is for test code.
    IEnumerator getfakeFromPhone(float delayTime,string value)
    {
        yield return new WaitForSeconds(delayTime);
        GameManager.Instance.FromNative("BILLING|"+value);
        // Stopping the timeout after the fake reply keeps the error result from following a
        // success.
        StopCoroutine("InAppTimeout");
    }
    IEnumerator InAppTimeout(float delayTime)
    {
        yield return new WaitForSeconds(delayTime);
        GameManager.Instance.FromNative ("BILLING|error");
    }

    // end in app code -------------------------
    public void ShowNotEnoughGold()
    {
        // The name lookup keeps a second popup from opening while one exists. Choosing yes
        // switches to the gold tab.
        if (GameObject.Find("YesNoPopUp") == null)
        {
            GameObject yesNoPopUp = Instantiate(Resources.Load("Prefabs/YesNoPopUp")) as GameObject;
            yesNoPopUp.name = "YesNoPopUp";
            yesNoPopUp.transform.parent = transform;
            yesNoPopUp.GetComponent<UIPanel>().depth = 20;
            yesNoPopUp.transform.localScale = Vector3.one;
            yesNoPopUp.transform.localPosition = Vector3.zero;

            UIPopup uiPopup = yesNoPopUp.GetComponent<UIPopup>();
            yesNoPopUp.transform.Find("Child/Label").GetComponent<UILabel>().text = GameManager.Instance.getString("not enough crystals. Do you want to buy crystals?");
            uiPopup.OnYesCallback = ShowInApp;
            uiPopup.objectdestoy = true;
        }
    }

    public void ShowInApp(GameObject g)
    {
        GoldBtn.ui2DSprite.sprite2D = FocusTap;
        MaterialBtn.ui2DSprite.sprite2D = UnFocusTap;
        MaterialTap.SetActive(false);
        GoldTap.SetActive(true);
    }
    public void close(GameObject g)
    {
        // Destroys the whole shop object, not just the tab.
        Destroy(gameObject);
    }
}
