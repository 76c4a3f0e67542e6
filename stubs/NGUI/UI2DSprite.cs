// Stand-in for NGUI's UI2DSprite: a widget showing a Sprite, with a fill amount.
using UnityEngine;

public class UI2DSprite : UIWidget
{
    public Sprite sprite2D;
    public float fillAmount = 1f;

    public void MakePixelPerfect()
    {
        if (sprite2D == null || sprite2D.rect.width <= 0) return;
        width = Mathf.RoundToInt(sprite2D.rect.width);
        height = Mathf.RoundToInt(sprite2D.rect.height);
    }
}
