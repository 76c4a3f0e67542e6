/*
 * A falling meteor that plays a warning sound and then a fireball sound when enabled. It spawns
 * hit particles when player bullets strike it but is never destroyed by them, and it switches
 * itself off once it is below the screen.
 */
using UnityEngine;

public class Meteo : MonoBehaviour {
    public Transform effectLayer;
    public GameObject hitParitcle;
    AudioClip dragon_shoot, alert_ston, fireball;
    void Awake()
    {
        dragon_shoot = Resources.Load("Sounds/dragon_shoot", typeof(AudioClip)) as AudioClip;
        alert_ston = Resources.Load("Sounds/alert_ston", typeof(AudioClip)) as AudioClip;
        fireball = Resources.Load("Sounds/fireball", typeof(AudioClip)) as AudioClip;
    }
    void OnEnable()
    {
        GameManager.Instance.Effect_sound(alert_ston);
        // Invoke looks the method up by name, so renaming fireballSound silently stops the delayed
        // sound.
        Invoke("fireballSound", 0.6f);
    }
    void fireballSound()
    {
        GameManager.Instance.Effect_sound(fireball);
    }
    void OnDisable()
    {
        for (int i = effectLayer.childCount - 1; i >= 0; i--)
        {
            Destroy(effectLayer.GetChild(i).gameObject);
        }
    }
  
    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.name == "playerbullet")
        {
            other.gameObject.SetActive(false);
            GameObject paritcle = (GameObject)Instantiate(hitParitcle);
            paritcle.name = "hitParitcle";
            paritcle.transform.parent = effectLayer;
            paritcle.transform.localScale = Vector3.one;
            paritcle.transform.position = other.transform.position;
            GameManager.Instance.Effect_sound(dragon_shoot);
        }
    }
    void Update()
    {
        Vector3 pos = transform.localPosition;
        // Falls at a fixed 800 units per second. Past -940 local units it deactivates, which also
        // clears its particles.
        pos.y -= 800 * Time.deltaTime; transform.localPosition = pos;
        if (pos.y < -940)
        {
            gameObject.SetActive(false);
        }
    }
}
