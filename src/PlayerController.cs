/*
 * Turns touches on the map into tile-by-tile player moves, camera drags and pinch zoom, and
 * animates them with tweens. LateInit must run once the World sizes are known; it sets the
 * walkable rectangle and the animation controller. Update reads a tapped point and keeps its
 * dominant axis. It then starts either a 0.3 s move ending in OnMoveFinished or, for a water tile,
 * a short bump forward and back. The drag, zoom and isMoving flags come from the press, drag and
 * click handlers and from the tweens, and any of them blocks new moves. OnMoveFinished commits the
 * position to World.curPos and runs the scene's follow-up checks.
 */
using UnityEngine;
using Holoville.HOTween;

public class PlayerController : MonoBehaviour {

	public WorldScene worldScene;
	public Transform Player;
	CharAnimationController m_animCtrl;
	public SmoothCamera2D smoothCamera2D;
	bool isMoving;
	private Rect movingRect;
	/// <summary>
	/// Target tile of the current or last move; it differs from World.curPos only until
	/// OnMoveFinished commits it.
	/// </summary>
	public IVector2 plyerPos = IVector2.zero;
	private bool zoom = false;
	/// <summary>
	/// Pinch zoom changes the map parent's scale by 0.006 per pixel of change in finger distance,
	/// clamped to the range 0.5 to 3.
	/// </summary>
	private float scale_factor = 0.006f;
	private float MAXSCALE = 3.0f;
	private float MIN_SCALE = 0.5f;
	private bool drag = false;
	private AudioClip[] terrainSnd = new AudioClip[3];
	
	private Tweener movetweener;

	void Start(){
		terrainSnd[0] = Resources.Load("Sounds/pc_walk1", typeof(AudioClip)) as AudioClip;
        terrainSnd[1] = Resources.Load("Sounds/pc_walk2", typeof(AudioClip)) as AudioClip;
        terrainSnd[2] = Resources.Load("Sounds/pc_walk3", typeof(AudioClip)) as AudioClip;
	}

	public void LateInit(){
		// Bounds in Player local space for tile centres; a move whose target centre falls outside
		// is dropped. For example, width 4 and tile size 10 give centres -15 to 15 and a rect x
		// span from -15 to 25. Column -1 (-25) fails, and column 4 (25) fails because the right
		// edge is open.
		movingRect = new Rect(-((World.MAP_WIDTH - 1) * World.TILE_SIZE)*0.5f,
	          -((World.MAP_HEIGHT - 1) * World.TILE_SIZE)*0.5f -World.TILE_SIZE*0.5f,
	          World.MAP_WIDTH * World.TILE_SIZE,
	          World.MAP_HEIGHT * World.TILE_SIZE);
		
		m_animCtrl = Player.GetComponent<CharAnimationController>();
		// The player starts at the camera's position.
		Player.position = smoothCamera2D.transform.position;
	}

	void OnPress(bool isPressed){
		if (isPressed) {
			// A press that starts within 10 scale-adjusted units of the player clears drag, so
			// taps can move the player again after OnClick or a long drag set it.
			if ( Vector2.Distance(smoothCamera2D.transform.position, Player.position) / smoothCamera2D.transform.lossyScale.x < 10) {
				drag = false;
			}
		} else {
			// Releasing ends pinch zoom, which lets Update accept moves again.
			zoom = false;
		}
	}
	void OnDrag(Vector2 delta){
		
		delta *= UIRoot.GetPixelSizeAdjustment (gameObject);
		// Two moving touches form a pinch: the change in finger distance since the last frame
		// scales the map parent. Changes of 1 pixel or less are ignored, and the pinch returns
		// before the drag code runs.
		if (Input.touchCount == 2) {
			if (Input.GetTouch (0).phase == TouchPhase.Moved) {
				if (Input.GetTouch (1).phase == TouchPhase.Moved) {
					float distance = Vector2.Distance (Input.GetTouch (0).position, Input.GetTouch (1).position);
					float lastdistance = Vector2.Distance (Input.GetTouch (0).position - Input.GetTouch (0).deltaPosition, Input.GetTouch (1).position - Input.GetTouch (1).deltaPosition);
					float _delta = distance - lastdistance;
					if (Mathf.Abs (_delta) > 1f) {
						zoom = true;
						smoothCamera2D.follow = false;
						Vector3 _scale = new Vector3 (Player.parent.localScale.x + _delta * scale_factor, Player.parent.localScale.y + _delta * scale_factor, 1);

						if (_delta > 0) {
							_scale.x = _scale.y = _scale.x > MAXSCALE ? MAXSCALE : _scale.x;
						} else if (_delta < 0) {
							_scale.x = _scale.y = _scale.x < MIN_SCALE ? MIN_SCALE : _scale.x;
						}
						Player.parent.localScale = _scale;
				
						// Re-centres the camera on the player after scaling and refreshes the
						// visible tiles.
						smoothCamera2D.transform.position = Player.position;
						worldScene.updateTile ();
					}
					return;
				}
			}
		}
		
		// Once a drag passes 10 units, it stays a drag until the next press near the player. The
		// camera moves by the negative of the finger delta.
		if (drag || delta.magnitude > 10) {
			drag = true;
			smoothCamera2D.follow = false;
			Vector3 pos = smoothCamera2D.transform.localPosition;
			pos.x -= delta.x;
			pos.y -= delta.y;
			smoothCamera2D.transform.localPosition = pos;
			worldScene.updateTile ();
			// Dragging during a move kills the tween and snaps the player back to the centre of
			// World.curPos, because the move was never committed.
			if (movetweener != null) {
				HOTween.Kill(movetweener);
				movetweener = null;
				isMoving = smoothCamera2D.follow = false;
				Player.localPosition = new Vector3(World.curPos.x*World.TILE_SIZE - 
				                  World.MAP_WIDTH/2*World.TILE_SIZE+World.TILE_SIZE*0.5f,
				                  World.curPos.y*-World.TILE_SIZE + 
				                  World.MAP_HEIGHT/2*World.TILE_SIZE-World.TILE_SIZE*0.5f,
				                  0);
				
			}
		}
	}

	void OnClick(){
		// Distance in unscaled units; the pan tween lasts 0.0001 s per unit (500 units gives 0.05
		// s) and calls updateTile at the end. Setting drag keeps Update from moving the player
		// until a press near the player clears it.
		float distance = Vector2.Distance(smoothCamera2D.transform.position, Player.position) / smoothCamera2D.transform.lossyScale.x;
		drag = true;
		TweenParms tp1 = new TweenParms()
			.Prop("position", Player.position)
				.Ease(EaseType.Linear)
				.OnComplete(worldScene.updateTile);
		
		HOTween.To(smoothCamera2D.transform, distance * 0.0001f, tp1);
	}

	void Update()
	{
		if (!worldScene.keyLock && !worldScene.dead) {
			float h = 0;
			float v = 0;

			RaycastHit hit = new RaycastHit ();
			// Input is ignored this frame if a ray cast backward along z from this object hits a
			// collider, or if a move, drag or zoom is active.
			if (Physics.Raycast (transform.position, Vector3.back, out hit) || isMoving || drag || zoom)
				return;

			Vector3 pos = Player.localPosition;
			plyerPos = World.curPos;
		
			Vector3 localPos = Vector3.zero;
		
			// The first touch whose ray hits this object's own collider supplies the world-space
			// target point.
			for (int i = 0; i < Input.touchCount; i++) {
				Ray ray = Camera.main.ScreenPointToRay (Input.GetTouch (i).position);
				RaycastHit _hit = new RaycastHit ();
				if (Physics.Raycast (ray, out _hit)) {
					if (_hit.collider != null) {
						if (_hit.transform.gameObject == gameObject) {
							localPos = Camera.main.ScreenToWorldPoint (Input.GetTouch (i).position);
							break;
						}						
					}
				}
			}
		
			// A zero vector means no touch hit this object. Only the larger axis of the offset is
			// kept, giving four-way steps, and ties go to vertical.
			if (localPos != Vector3.zero) {
				h = localPos.x - Player.position.x;
				v = localPos.y - Player.position.y;
				if (Mathf.Abs (h) > Mathf.Abs (v))
					v = 0;
				else
					h = 0;
			}
		
			// Rows grow downward while world y grows upward, so a tap above the player (v > 0)
			// decrements the row.
			if (h != 0 || v != 0) {
				if (h < 0) {
					m_animCtrl.CurrentDir = CharAnimationController.eDir.LEFT;//left
					plyerPos.x--;
				} else if (h > 0) {
					m_animCtrl.CurrentDir = CharAnimationController.eDir.RIGHT;//right
					plyerPos.x++;
				} else if (v < 0) {
					m_animCtrl.CurrentDir = CharAnimationController.eDir.DOWN;//down
					plyerPos.y++;
				} else if (v > 0) {
					m_animCtrl.CurrentDir = CharAnimationController.eDir.UP;//up
					plyerPos.y--;
				}
			
				// Tile centre in Player local space is x = col*T - (W/2)*T + T/2, using integer
				// W/2, and y is the mirrored form. For example, W=4 and T=10 put column 0 at -15.
				pos.x = plyerPos.x * World.TILE_SIZE - World.MAP_WIDTH / 2 * World.TILE_SIZE + World.TILE_SIZE * 0.5f;
				pos.y = plyerPos.y * -World.TILE_SIZE + World.MAP_HEIGHT / 2 * World.TILE_SIZE - World.TILE_SIZE * 0.5f;
				if (movingRect.Contains(pos)) {

					// For a water tile the player tweens half a tile toward it and then back.
					// plyerPos is reset to World.curPos so OnMoveFinished commits nothing, and the
					// water sound plays.
					if (((string)GameManager.Instance.map[plyerPos.x + plyerPos.y * World.MAP_WIDTH]).Contains("?")) {
						if (h < 0) {
							pos.x += World.TILE_SIZE * 0.5f;//left
						} else if (h > 0) {
							pos.x -= World.TILE_SIZE * 0.5f;//right
						} else if (v < 0) {
							pos.y += World.TILE_SIZE * 0.5f;//down
						} else if (v > 0) {
							pos.y -= World.TILE_SIZE * 0.5f;//up
						}


						plyerPos = World.curPos;

						Vector3 curPos = Player.localPosition;

						TweenParms tp = new TweenParms ().Prop ("localPosition", pos)
							.Ease(EaseType.Linear)
							.OnComplete (() => {

							TweenParms tp1 = new TweenParms ().Prop ("localPosition", curPos)
								.Ease (EaseType.Linear)
								.OnComplete (OnMoveFinished);
							movetweener = HOTween.To (Player, 0.15f, tp1);

							AudioClip sound = Resources.Load ("Sounds/water", typeof(AudioClip)) as AudioClip;
							GameManager.Instance.Effect_sound (sound);
							return;
						
						});

						movetweener = HOTween.To (Player, 0.15f, tp);
						isMoving = smoothCamera2D.follow = true;
					} else {
					
						// An ordinary move is a 0.3 s tween. The fog is lit and tiles refreshed
						// when the move starts, not on arrival, and the markers '.', ',' and ';'
						// each pick one footstep sound.
						TweenParms tp = new TweenParms().Prop("localPosition", pos)
								.Ease(EaseType.Linear)
								.OnComplete(OnMoveFinished);
					
						movetweener = HOTween.To(Player, 0.3f, tp);
					
						isMoving = smoothCamera2D.follow = true;

						worldScene.lightMap (plyerPos.x, plyerPos.y);
						worldScene.updateTile ();

						if (((string)GameManager.Instance.map[plyerPos.x + plyerPos.y * World.MAP_WIDTH]).Contains(".")) {
							GameManager.Instance.Effect_sound(terrainSnd[0]);
						} else if (((string)GameManager.Instance.map[plyerPos.x + plyerPos.y * World.MAP_WIDTH]).Contains(",")) {
							GameManager.Instance.Effect_sound(terrainSnd[1]);
						} else if (((string)GameManager.Instance.map[plyerPos.x + plyerPos.y * World.MAP_WIDTH]).Contains(";")) {
							GameManager.Instance.Effect_sound(terrainSnd[2]);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Runs at the end of every move tween, including the water bounce. If the target differs from
	/// World.curPos, it narrates the old and new tiles, commits the position and calls doSpace. It
	/// sends a notice only when checkDanger returns true.
	/// </summary>
	void OnMoveFinished(){
		movetweener = null;
		isMoving = smoothCamera2D.follow = false;
		if (!World.curPos.Equals(plyerPos)) {
			string curtile = (string)GameManager.Instance.map[World.curPos.x + World.curPos.y * World.MAP_WIDTH];
			worldScene.narrateMove(curtile, (string)GameManager.Instance.map[plyerPos.x + plyerPos.y * World.MAP_WIDTH]);
			World.curPos = plyerPos;
			worldScene.doSpace();

			if (worldScene.checkDanger()) {
				if (worldScene.danger) {
					worldScene.notify("dangerous to be this far from the village without proper protection");
				} else {
					worldScene.notify("safer here");
				}
			}
		}
	}
}
