/*
 * A player bullet whose sprite and collider size follow the power level and which flies upward
 * until it leaves the screen.
 */
using UnityEngine;

public class PlayerBullet : MonoBehaviour {
    private float speedY = 1400;
    public UI2DSprite Sprite;
    public CircleCollider2D circleCollider2D;
    public Sprite[] bullets;
    void Awake()
    {
        // Power is clamped to at least 1, so power 1 picks bullets[0].
        if (GameManager.Instance.getGame("power") <= 0)
            GameManager.Instance.setGame("power", 1);
        Sprite.sprite2D = bullets[GameManager.Instance.getGame("power")-1];
        Sprite.MakePixelPerfect();
        circleCollider2D.radius = Sprite.localSize.x * 0.4f;
    }
	// Update is called once per frame
	void Update () {

        transform.localPosition += Vector3.up * speedY * Time.deltaTime;
        if (transform.localPosition.y > 640)
        {
            gameObject.SetActive(false);
        }
	}
}
