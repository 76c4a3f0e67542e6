/*
 * Settings buttons that toggle music and sound effects. Each setting is stored as a 0 or 1 game
 * value, the matching GameManager audio sources are muted or unmuted, and the button icon is
 * swapped to match.
 */
using UnityEngine;

public class SoundControl : MonoBehaviour
{

    public Sprite MusicOn,MusicOff,EffectOn,EffectOff;
    public GameObject music,effect;
    public UI2DSprite music2DSprite, effect2DSprite;
    
    void Start()
    {
        // Sprite fields left unassigned fall back to the UI2DSprite on the button objects.
        if (music2DSprite == null)
        {
            music2DSprite = music.GetComponent<UI2DSprite>();
        }
        if (effect2DSprite == null)
            effect2DSprite = effect.GetComponent<UI2DSprite>();
        // Any stored value above zero counts as on.
        if (GameManager.Instance.getGame("music") > 0)
            music2DSprite.sprite2D = MusicOn;
        else
            music2DSprite.sprite2D = MusicOff;
        if (GameManager.Instance.getGame("effect") > 0)
            effect2DSprite.sprite2D = EffectOn;
        else
            effect2DSprite.sprite2D = EffectOff;
    }
    /// <summary>
    /// Dispatches on the clicked object's name, so the buttons must be named Music, Effect or
    /// Close.
    /// </summary>
    void OnClick(GameObject g)
    {

        if (g.name == "Music")
        {
            // Music toggles the single background source, while effects below toggle every source
            // in EffectAudios so all of them stay in step with the stored flag.
            if (GameManager.Instance.getGame("music") > 0)
            {
                GameManager.Instance.setGame("music", 0);
                GameManager.Instance.BgAudio.mute = true;
                music2DSprite.sprite2D = MusicOff;
            }
            else
            {
                GameManager.Instance.setGame("music", 1);
                GameManager.Instance.BgAudio.mute = false;
                music2DSprite.sprite2D = MusicOn;
            }
        }
        else if (g.name == "Effect")
        {
            if (GameManager.Instance.getGame("effect") > 0)
            {
                GameManager.Instance.setGame("effect", 0);
                for (int i = 0; i < GameManager.Instance.EffectAudios.Length; i++)
                    GameManager.Instance.EffectAudios[i].mute = true;
                effect2DSprite.sprite2D = EffectOff;

            }
            else
            {
                GameManager.Instance.setGame("effect", 1);
                for (int i = 0; i < GameManager.Instance.EffectAudios.Length; i++)
                    GameManager.Instance.EffectAudios[i].mute = false;
                effect2DSprite.sprite2D = EffectOn;
            }
        }
        else if (g.name == "Close")
        {
            // Close hides the button's grandparent object rather than destroying it.
            g.transform.parent.parent.gameObject.SetActive(false);
        }
    }
}
