/*
 * Moves an enemy ship downward, damages it with player bullets scaled by the stored power level,
 * and explodes it for score when its health drops below zero or it touches the player. Ships are
 * deactivated rather than destroyed, so OnEnable restores health and OnDisable clears leftover hit
 * effects for the next use.
 */
using UnityEngine;

public class Enemy : MonoBehaviour {

    public SpaceScene spaceScene;
    public Vector3 speed = Vector3.zero;
    public Transform BulletLayer, effectLayer;
    public GameObject hitParitcle, explosion;
    public HealthBar healthBar;
    public int playerPower;
    public SpriteAni spriteAni;
    public Sprite[] enemySprite;
    public float MaxHealth = 5, curHealth = 5;
    public int score = 10;
    AudioClip audioClip, fire_explo;
    void Awake()
    {
        audioClip = Resources.Load("Sounds/dragon_shoot", typeof(AudioClip)) as AudioClip;
        fire_explo = Resources.Load("Sounds/dragon_shoot", typeof(AudioClip)) as AudioClip;
    }
    void OnEnable()
    { 
        playerPower = GameManager.Instance.getGame("power");
        healthBar.Init();
        curHealth = MaxHealth;
    }

    void OnDisable()
    {
        // Removes every hit particle that was parented here while the ship was active.
        for (int i = effectLayer.childCount - 1; i >= 0; i--)
        {
            Destroy(effectLayer.GetChild(i).gameObject);
        }
    }
    public void setEnemyType(int type)
    {
        // Each type owns nine consecutive animation frames, so type 1 uses sprites 0 to 8 and type
        // 2 uses 9 to 17. Types other than 1 to 4 keep the current health, score and bar position.
        for (int i = 0; i < 9; i++)
        {
            spriteAni.frames[i] = enemySprite[9 * (type-1) + i];
        }
        spriteAni.GetComponent<UI2DSprite>().sprite2D = spriteAni.frames[0];
        Vector3 loc = healthBar.transform.localPosition;
        switch (type)
        {
            case 1:
                loc.y = -48;
                curHealth = MaxHealth = 3;
                score = 30;
                break;
            case 2:
                loc.y = -48;
                curHealth = MaxHealth = 6;
                score = 50;
                break;
            case 3:
                loc.y = -56;
                curHealth = MaxHealth = 12;
                score = 80;
                break;
            case 4:
                loc.y = -60;
                curHealth = MaxHealth = 20;
                score = 150;
                break;
        }
        healthBar.transform.localPosition = loc;
    }
    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.name == "playerbullet")
        {
            other.gameObject.SetActive(false);
            // Damage grows as 1.2 to the power level. With power 1 and 3 health, hits leave 1.8,
            // then 0.6, then -0.6, so the third hit explodes the ship; health of exactly zero does
            // not.
            curHealth -= Mathf.Pow(1.2f, playerPower);
            if (curHealth >= 0)
            {
                GameObject paritcle = (GameObject)Instantiate(hitParitcle);
                paritcle.name = "hitParitcle";
                paritcle.transform.parent = effectLayer;
                paritcle.transform.localScale = Vector3.one;
                paritcle.transform.position = other.transform.position;
                healthBar.fillAmount = curHealth / MaxHealth;
                GameManager.Instance.Effect_sound(audioClip);

            }
            else
            {
                enemyExplosion();
            }
        }
        else if (other.gameObject.name == "Player")
        {
            enemyExplosion();
        }
    }

    void enemyExplosion()
    {
        GameManager.Instance.Effect_sound(fire_explo);
        spaceScene.addScore(score);
        GameObject explo = (GameObject)Instantiate(explosion);
        explo.transform.parent = BulletLayer;
        explo.transform.localScale = Vector3.one;
        explo.transform.position = transform.position;
        // Deactivation runs OnDisable and clears the hit particles, but the explosion is parented
        // to BulletLayer, so it survives that cleanup.
        gameObject.SetActive(false);

    }

    void Update()
    {
        Vector3 pos = transform.localPosition;
        pos -= speed * Time.deltaTime;
        transform.localPosition = pos;
        // Subtracting speed means a positive y moves the ship down. Below -740 local units it is
        // switched off without giving score.
        if (pos.y < -740)
        {
            gameObject.SetActive(false);
        }

    }
}
