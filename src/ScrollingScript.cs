using UnityEngine;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// Endless background: tiles scroll down, and the one fully past the bottom moves above the last
/// one.
/// </summary>
public class ScrollingScript : MonoBehaviour {
    public SpaceScene spaceScene;
    public float speedY = 800;
    List<Transform> backgroundPart;
    public Sprite[] BG,BG_part;
    public UI2DSprite part;
    float sizeY = 1280;
    public bool stop = true;
    bool change = false;
    public int bgindex = 0;
    int numToChange = 0;
    void Start()
    {
        stop = true;
        // For infinite background purpose we need to get a list of all the active tiles in the scene
        backgroundPart = new List<Transform>();

        // Lets loop children and add valid tiles to the list, keep in mind that all tiles should 
        // have a layered sprite renderer sorting
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);

            // Do not add disabled tiles
            if (child.gameObject.activeInHierarchy)
            {
                // Add should be sorted based on y
                backgroundPart.Add(child);
            }
        }
    }

    void Update()
    {
        if (!stop)
        {
            // Moves the parent, not the tiles; tile positions are relative to it.
            transform.localPosition += Vector3.down * speedY * Time.deltaTime;
            Transform first = backgroundPart.FirstOrDefault();
            // The first tile is off screen once its top edge is below the bottom edge, -sizeY/2.
            if (transform.localPosition.y + first.localPosition.y + sizeY * 0.5f < -sizeY * 0.5f)
            {
                Transform last = backgroundPart.Last();
                if (change)
                {
                    spaceScene.setTitle();
                    change = false;
                    part.gameObject.SetActive(true);
                    // The transition piece uses the entry before the new background, wrapping to
                    // the last one when bgindex is 0.
                    int index = bgindex - 1;
                    if (index<0)
                    {
                        index = BG_part.Length - 1;
                    }
                    part.sprite2D = BG_part[index];
                    part.MakePixelPerfect();
                    // Puts the piece just above the last tile; the factor 100 turns sprite units
                    // into local units.
                    float toneeedY = last.localPosition.y + sizeY * 0.5f + part.sprite2D.bounds.size.y * 100 * 0.5f;
                    part.transform.localPosition = Vector3.up * toneeedY;
                    // The next two recycled tiles take the new background.
                    numToChange = 2;
                }
                if (numToChange > 0)
                {
                    numToChange--;
                    var sprite = first.GetComponent<UI2DSprite>();
                    sprite.sprite2D = BG[bgindex];
                }
                float newY = last.localPosition.y + sizeY;
                first.localPosition = Vector3.up * newY;
                // Moving the tile to the end keeps the list ordered bottom to top, which the check
                // above needs.
                backgroundPart.Remove(first);
                backgroundPart.Add(first);
            }
        }
    }
    public void changeBg(int index)
    {
        if (bgindex != index)
        {
            change = true;
            // The modulo keeps bgindex inside BG.
            bgindex = index % BG.Length;
        }
    }
}
