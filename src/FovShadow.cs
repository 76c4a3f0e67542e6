/*
 * Builds a texture with one pixel per map tile, stretches it over the whole map, and darkens or
 * reveals single tiles in it. Init must run first: it sizes and offsets the quad, fills the
 * texture with opaque black and assigns it to the renderer. After that, DarkFov and LightFov
 * overwrite one pixel with the explored or lit colour.
 */
using UnityEngine;

public class FovShadow : MonoBehaviour {
	public Texture2D FoVmap;
	
	public Color exploredColor = new Color(0f, 0f, 0f, 0.3f);
	public Color lightColor = new Color(0f, 0f, 0f, 0.001f);
	public void Init(){
		transform.GetComponent<MeshRenderer>().sortingOrder = -1;
		
		Vector3 scale = Vector3.one;
		scale.x = World.MAP_WIDTH * World.TILE_SIZE;
		scale.y = World.MAP_HEIGHT * World.TILE_SIZE;
		transform.localScale = scale;	
        
        // An odd tile count shifts the centred quad half a tile, right for width and down for
        // height. For example, width 5 with tile size 10 moves it 5 units right.
        if (World.MAP_WIDTH % 2 == 1) {
        	Vector3 pos = transform.localPosition;
        	pos.x += World.TILE_SIZE*0.5f;
        	transform.localPosition = pos;
        }
        
        if (World.MAP_HEIGHT % 2 == 1) {
        	Vector3 pos = transform.localPosition;
        	pos.y -= World.TILE_SIZE*0.5f;
        	transform.localPosition = pos;
        }
		FoVmap = new Texture2D(World.MAP_WIDTH, World.MAP_HEIGHT, TextureFormat.RGBA32, false);
		renderer.material.mainTexture = FoVmap;
		renderer.material.mainTexture.filterMode = FilterMode.Point;
		Color[] colors = new Color[World.MAP_WIDTH * World.MAP_HEIGHT];
		for (int i = 0; i < colors.Length; i++) {
			colors[i] = Color.black;
		}
		FoVmap.SetPixels(colors);
	}

	public void DarkFov(int x, int y) {
		FoVmap.SetPixel(x, y, exploredColor);
	}

	public void LightFov(int x, int y){
		FoVmap.SetPixel(x, y, lightColor);
	}
}
