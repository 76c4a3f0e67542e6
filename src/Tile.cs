/*
 * Chooses the sprite for one map cell from its map string; for roads it picks and rotates a piece
 * that joins neighbouring road cells. setImage strips '!' marks, splits the string on '_' and
 * switches on the first part. Water, forest and barrens use the 1-based number after '_' as an
 * index into their sprite arrays. Road cells read their neighbours from GameManager.Instance.map
 * through roadconnect. An animated road placement shows an aura and swaps in the sprite one second
 * later.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Tile : MonoBehaviour {
	public Sprite VILLAGE, IRON_MINE, COAL_MINE, SULPHUR_MINE, FIELD;
	public Sprite[] WATER;
	public Sprite[] BARRENS;
	public Sprite[] FOREST;
	public Sprite[] ROAD;
	public Sprite HOUSE, CAVE, TOWN, CITY, OUTPOST, DRAGON, BOREHOLE, BATTLEFIELD, SWAMP, CACHE, BOSS;
	public UI2DSprite tileImage;
	public UILabel bubble;
	static Dictionary<string, int> na;	
	public GameObject GroundAura;
	
	public void setImage(string c, int x, int y, bool animate = false, string oldtile="") {
		string[] split = c.Replace("!", string.Empty).Split('_');
		// Terrain and road cells sit at depth 0; every other kind draws above them at depth 1.
		if (World.isTerrain(c) || c == "#") {
			tileImage.depth = 0;
		} else {
			tileImage.depth = 1;
		}
		switch (split [0]) {
		case "A":
			tileImage.sprite2D = VILLAGE;
			break;
		case "I":
			tileImage.sprite2D = IRON_MINE;
			break;
		case "C":
			tileImage.sprite2D = COAL_MINE;
			break;
		case "S":
			tileImage.sprite2D = SULPHUR_MINE;
			break;
		case "?":
			// For example, '?_2' selects WATER[1]; the numeric suffix must be present and within
			// the array.
			tileImage.sprite2D = WATER [int.Parse(split [1]) - 1];
			break;
		case ";":
			tileImage.sprite2D = FOREST [int.Parse(split [1]) - 1];
			break;
		case ",":
			tileImage.sprite2D = FIELD;
			break;
		case ".":
			tileImage.sprite2D = BARRENS [int.Parse(split [1]) - 1];
			break;
		case "#":
			// Animated placement parents a GroundAura copy under this tile, keeping its local
			// position, and delays the road sprite with the one-second timer.
			if (animate) {
				GameObject go = (GameObject)Instantiate(GroundAura);
				Vector3 localPos = go.transform.localPosition;
				go.transform.parent = transform;
				go.transform.localScale = Vector3.one;
				go.transform.localPosition = localPos;
				StartCoroutine(Timer.Start(1, false, () =>{
					tileImage.sprite2D = getRoadImage(oldtile, x, y);
				}));
				AudioClip sound = Resources.Load("Sounds/road", typeof(AudioClip)) as AudioClip;
				GameManager.Instance.Effect_sound(sound);
			} else {
				tileImage.sprite2D = getRoadImage(oldtile, x, y);
			}
			break;				
		case "H":
			tileImage.sprite2D = HOUSE;
			break;
		case "V":
			tileImage.sprite2D = CAVE;
			break;
		case "O":
			tileImage.sprite2D = TOWN;
			break;
		case "Y":
			tileImage.sprite2D = CITY;
			break;
		case "P":
			tileImage.sprite2D = OUTPOST;
			break;
		case "W":
			tileImage.sprite2D = DRAGON;
			break;
		case "B":
			tileImage.sprite2D =BOREHOLE;
			break;
		case "F":
			tileImage.sprite2D =BATTLEFIELD;
			break;
		case "M":
			tileImage.sprite2D =SWAMP;
			break;
		case "U":
			tileImage.sprite2D =CACHE;
			break;
		case "E":
			tileImage.sprite2D =BOSS;
			break;
		}
		tileImage.MakePixelPerfect();
	}

	/// <summary>
	/// Builds a mask of road-connected neighbours: 2 right (x+1), 4 below (y+1), 8 left and 16
	/// above, skipping cells off the map. The neighbour count selects ROAD[0..4], and the mask
	/// selects how many clockwise quarter turns to apply. For example, left plus above gives 8|16 =
	/// 24 (0x18), a corner ROAD[2] turned -90 degrees.
	/// </summary>
	public Sprite getRoadImage(string oldtile, int x, int y){
		Sprite sprite = null;
		int neighbors = 0;
		uint negInfo = 0;
		int _x = x;
		int _y = y;
		
		_x = x + 1;
		if ((_x < World.MAP_WIDTH) && roadconnect(_x, y)) {
			neighbors++;
			negInfo |= 0x00000002;
		}
		_y = y + 1;
		if ((_y < World.MAP_HEIGHT) && roadconnect(x, _y)) {
			neighbors++;
			negInfo |= 0x00000004;
		}
		_x = x - 1;
		if ((_x >= 0) && roadconnect(_x, y)) {
			neighbors++;
			negInfo |= 0x00000008;
		}
		_y = y - 1;
		if ((_y >= 0) && roadconnect(x, _y)) {
			neighbors++;
			negInfo |= 0x00000010;
		}
		
		int rotateIndex = 0;
		// With no neighbours the mask is 0, so the end piece stays unrotated, just as with a
		// single right neighbour.
		switch (neighbors) {
			case 0:
			case 1:
				switch (negInfo) {
					case 4:
						rotateIndex = 1;
						break;
					case 8: 
						rotateIndex = 2;
						break;
					case 16: 
						rotateIndex = 3;
						break;
					default:
						break;
				}
				tileImage.transform.eulerAngles = new Vector3(0, 0, -90*rotateIndex);
				sprite = ROAD[0];
				break;
			case 2:
				// Mask 10 (right and left) or 20 (below and above) is a straight piece; any other
				// pair is a corner.
				if (negInfo == 0x0000000A || negInfo == 0x00000014) {
					sprite = ROAD[1];
					switch (negInfo) {
					case 0x0000000A:
						rotateIndex = 0;
						break;
					case 0x00000014: 
						rotateIndex = 1;
						break;
					default:
						break;
					}
					tileImage.transform.eulerAngles = new Vector3(0, 0, -90*rotateIndex);
				}
				else {
					sprite = ROAD[2];
					switch (negInfo) {
					case 0x0000000C:
						rotateIndex = 0;
						break;
					case 0x00000018: 
						rotateIndex = 1;
						break;
					case 0x00000012: 
						rotateIndex = 2;
						break;
					case 0x00000006: 
						rotateIndex = 3;
						break;
					default:
						break;
					}
					tileImage.transform.eulerAngles = new Vector3(0, 0, -90*rotateIndex);
				}
				break;				
			// With three neighbours, the missing side sets the rotation; for example, 0x16 has
			// right, below and above but no left.
			case 3:
				sprite = ROAD[3];
				switch (negInfo) {
				case 0x00000016:
					rotateIndex = 0;
					break;
				case 0x0000000E: 
					rotateIndex = 1;
					break;
				case 0x0000001C: 
					rotateIndex = 2;
					break;
				case 0x0000001A: 
					rotateIndex = 3;
					break;
				default:
					break;
				}
				tileImage.transform.eulerAngles = new Vector3(0, 0, -90*rotateIndex);
				break;
			// The four-way cross gets no rotation assignment, so the tile keeps whatever angle it
			// already had.
			case 4:
				sprite = ROAD[4];
				break;
			default:
				break;
		}		
		return sprite;
	}

	/// <summary>
	/// Road '#', outpost 'P' and village 'A' count as connections. The comparison uses the whole
	/// string, whereas setImage strips '!' first.
	/// </summary>
	private bool roadconnect(int x, int y){
		if (((string)GameManager.Instance.map[x + y * World.MAP_WIDTH]) == "#" || ((string)GameManager.Instance.map[x + y * World.MAP_WIDTH]) == "P" || ((string)GameManager.Instance.map[x + y * World.MAP_WIDTH]) == "A") {
			return true;
		}
		return false;
	}
}
