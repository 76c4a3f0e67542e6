/*
 * Reports meteor hits, and enemy ship hits while the scene is not done, to the scene.
 */
using UnityEngine;

public class ShipController : MonoBehaviour {

    public SpaceScene spaceScene;
    void OnTriggerEnter2D(Collider2D coll)
    {
        if (coll.gameObject.name == "Meteo" || (coll.gameObject.name =="enemyship" && !spaceScene.done))
            spaceScene.collision();
    }
}
