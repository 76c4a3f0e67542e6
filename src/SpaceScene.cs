/*
 * Runs a timed vertical-scroller stage. Start fills pools of enemies, player bullets, meteors and
 * meteor warnings; then Update spawns enemy waves and slides the player toward touches, while
 * coroutines fire bullets and add score. A repeating one-second timer raises altitude, schedules
 * meteors, switches backgrounds at fixed fractions of playSecs and calls endGame once altitude
 * passes it. The shared done flag, set by crash or endGame, halts Update and keeps crash from
 * running twice.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

public class SpaceScene : MonoBehaviour
{
	public GameObject Pause;
	public BoxCollider pauseBtn;
	public Transform player;
	public Transform EnemyLayer;
	public Transform MeteoLayer;
	public Transform BulletLayer;
	public Transform battle;
	public ScrollingScript BgLayer;

	public UILabel scoreNum;
	public UILabel Score;
	public UILabel MoveMeter;
	public LocalText Title;

	/// <summary>
	/// Touch area in local units, set in Start to x from -335 to 335 and y from -640 with height
	/// 670*1230/670 = 1230.
	/// </summary>
	private Rect screenRect;
	/// <summary>
	/// While true, Update returns at once and OnApplicationPause leaves the pause menu closed.
	/// </summary>
	public bool done = false;

	//enemy
	private int moveSpeed = 500;//플레이어의 이동속도(SPEED)
	private List<GameObject> enemyList = new List<GameObject>();
	private List<GameObject> playerbulletList = new List<GameObject>();
	private List<GameObject> meteoList = new List<GameObject>();
	private List<GameObject> warningList = new List<GameObject>();
	/// <summary>
	/// Number of timer ticks before the stage ends; also the divisor for the background stage
	/// percentages.
	/// </summary>
	private int playSecs = 180;
	/// <summary>
	/// Raised by one per timer tick; also scales enemy fall speed in createAsteroid.
	/// </summary>
	private int altitude;
	private Timer _timer;

	/// <summary>
	/// Counts down each frame; enemySpawnInitialDelay holds the current interval, which shrinks
	/// after each wave.
	/// </summary>
	private float enemySpawnDelay;
	private float enemySpawnInitialDelay;
	private int spaceScore;

	void Awake()
	{
		AudioClip mscCliff = Resources.Load("Sounds/sky_bgm", typeof(AudioClip)) as AudioClip;
		GameManager.Instance.Bg_sound(mscCliff);

	}

	IEnumerator Start()
	{
		GameManager.Instance.ToMobileNative("flurry", "sky");

		if ( GameManager.Instance.debugMode )
		{
			GameManager.Instance.setGame("power", 1);
			GameManager.Instance.setGame("speed", 0);
		}

		enemySpawnDelay = enemySpawnInitialDelay = 2f;

		// Speed level scales exponentially: level 0 gives 1.2^1*300 = 360 units per second, level
		// 1 gives 1.2^2*300 = 432.
		moveSpeed = (int)(Mathf.Pow(1.2f , GameManager.Instance.getGame("speed") + 1) * 300); 
		screenRect = new Rect(-335, -640, 670, 670 * 1230 / 670);

		// The first pass takes the child already under the layer, and later passes clone the first
		// entry, giving 16 pooled enemies at the layer origin.
		for ( int i = 0; i < 16; ++i )
		{
			GameObject enenmy;
			if ( enemyList.Count == 0) enenmy = EnemyLayer.getChildGameObject("enemyship", true);
			else enenmy = (GameObject)Instantiate(enemyList[0]);
			enenmy.name = "enemyship";
			enenmy.transform.parent = EnemyLayer;
			enenmy.transform.localScale = Vector3.one;
			enenmy.transform.localPosition = Vector3.zero;

			enemyList.Add(enenmy);
		}

		// Each pool is built in its own frame.
		yield return null;

		for ( int i = 0; i < 16; ++i )
		{
			GameObject playerbullet;
			if ( playerbulletList.Count == 0) playerbullet = BulletLayer.getChildGameObject("playerbullet", true);
			else playerbullet = (GameObject)Instantiate(playerbulletList[0]);
			playerbullet.name = "playerbullet";
			playerbullet.transform.parent = BulletLayer;
			playerbullet.transform.localScale = Vector3.one;
			playerbullet.transform.localPosition = Vector3.zero;

			playerbulletList.Add(playerbullet);
		}

		yield return null;


		// Meteors and their warning markers are pooled in pairs, 10 of each, both under
		// MeteoLayer.
		for ( int i = 0; i < 10; ++i )
		{
			GameObject Meteo;
			if ( meteoList.Count == 0) Meteo = MeteoLayer.getChildGameObject("Meteo", true);
			else Meteo = (GameObject)Instantiate(meteoList[0]);
			Meteo.name = "Meteo";
			Meteo.transform.parent = MeteoLayer;
			Meteo.transform.localScale = Vector3.one;
			Meteo.transform.localPosition = Vector3.zero;
			
			meteoList.Add(Meteo);

			GameObject warning;
			if ( warningList.Count == 0) warning = MeteoLayer.getChildGameObject("warning", true);
			else warning = (GameObject)Instantiate(warningList[0]);
			warning.name = "warning";
			warning.transform.parent = MeteoLayer;
			warning.transform.localScale = Vector3.one;
			warning.transform.localPosition = Vector3.zero;
			
			warningList.Add(warning);


		}



		done = false;

		altitude = 0;
		MoveMeter.text = "0";
		setTitle();

		// Shoot and the timer draw on the pools, so they start only after the pools are filled;
		// Shoot and addMeterScore are started by name so crash can stop them by name.
		StartCoroutine( startAscent());
		StartCoroutine("Shoot");
		BgLayer.stop = false;
		StartCoroutine("addMeterScore");
	}

	void Update(){

		RaycastHit hit = new RaycastHit();
		// If any collider lies along Vector3.back from this object, or the stage has ended, the
		// frame does nothing: no meter, spawning or movement.
		if ( Physics.Raycast (transform.position, Vector3.back, out hit ) || done )
		{
			return;
		}


		// Shows the background's scroll distance, e.g. a localPosition.y of -12345 displays
		// "12,345".
		MoveMeter.text = (-BgLayer.transform.localPosition.y).ToString("#,##0");

		enemySpawnDelay -= Time.deltaTime;
		if ( enemySpawnDelay <= 0 )
		{
			// The interval goes 2, 1.98, 1.9602 and so on, reaching the 0.7 floor after about 105
			// waves; Random.Range with ints excludes its upper bound, so a wave has 1 to bgindex+1
			// enemies.
			enemySpawnDelay = enemySpawnInitialDelay = Mathf.Clamp( enemySpawnInitialDelay * 0.99f , 0.7f , 5.0f );
			for ( int j = 0; j < UnityEngine.Random.Range(1,BgLayer.bgindex + 2); ++j ) createAsteroid();
		}
	
		Vector3 touchPos = Vector3.zero;
		// Takes the first touch whose 2D ray hits this object's own collider, scaled down by the
		// camera scale into local units.
		for (int i = 0; i < Input.touchCount; ++i) {
			RaycastHit2D hitInfo = Physics2D.Raycast( Camera.main.ScreenToWorldPoint(Input.GetTouch(i).position) , Vector2.zero);
			if( hitInfo.collider != null && hitInfo.transform.gameObject == gameObject )
			{
				touchPos = Camera.main.ScreenToWorldPoint(Input.GetTouch(i).position) / Camera.main.transform.lossyScale.x;
				break;
			}
		}

		// A zero vector means no touch was found.
		if(touchPos != Vector3.zero && screenRect.Contains(touchPos))
		{
			Bounds clickBound = pauseBtn.bounds;
			// The pause button's bounds are in world space, so the touch is scaled back before the
			// test.
			if( !clickBound.Contains( touchPos * Camera.main.transform.lossyScale.x) ){
				// Moves toward the touch by at most moveSpeed*deltaTime, e.g. 360*(1/60) = 6 units
				// per frame; y is restored so the player only slides sideways.
				Vector3 pos = player.localPosition + Vector3.ClampMagnitude(touchPos - player.localPosition, moveSpeed * Time.deltaTime);
				pos.y = player.localPosition.y;
				player.localPosition = pos;
			}
		}
	}

		
	public void addScore(int score)
	{
		spaceScore += score;
		scoreNum.text = string.Format("{0:#,0}", spaceScore);

		// The "loadofsky" key in the game dictionary keeps the achievement from firing again.
		if ( spaceScore > 4000 && !GameManager.Instance.game.ContainsKey("loadofsky") ){
			GameManager.Instance.ToMobileNative("achieve", "10");
			GameManager.Instance.addGame("loadofsky", 1);
			GameManager.Instance.showAchievmentPopup("killed many enemies riding dragon.4000 score for sky dragon achieved.");

		}

	}


	IEnumerator startAscent()
	{
		yield return new WaitForSeconds(1.0f);

		_timer = new Timer(1.0f , true , () => {
			// Draws from -3 to bgindex+1; values of 0 or less spawn nothing, so in stage 0 only a
			// draw of 1 (one in five) schedules a meteor, with staggered delays per case.
			int count = UnityEngine.Random.Range(-3 , BgLayer.bgindex + 2);
			switch ( count )
			{
				case 1:
					Invoke("createMeteo" , UnityEngine.Random.Range(0f , 0.5f));
					break;
				case 2:
					Invoke("createMeteo" , UnityEngine.Random.Range(0f , 0.2f));
					Invoke("createMeteo" , UnityEngine.Random.Range(0.2f , 0.5f));
					break;
				case 3:
					Invoke("createMeteo" , UnityEngine.Random.Range(0f , 0.2f));
					Invoke("createMeteo" , UnityEngine.Random.Range(0.2f , 0.4f));
					Invoke("createMeteo" , UnityEngine.Random.Range(0.4f , 0.6f));
					break;
				case 4:
					Invoke("createMeteo" , UnityEngine.Random.Range(0f , 0.2f));
					Invoke("createMeteo" , UnityEngine.Random.Range(0.2f , 0.5f));
					Invoke("createMeteo" , UnityEngine.Random.Range(0.3f , 0.6f));
					Invoke("createMeteo" , UnityEngine.Random.Range(0.5f , 0.8f));
					break;
			}
			
			altitude++;
		
			// Integer percentage of playSecs: with 180, altitude 36 gives 20, 72 gives 40, 108
			// gives 60.
			switch(altitude * 100 / playSecs) {
				case 20 : 
					GameManager.Instance.ToMobileNative("flurry", "episode&2");
					BgLayer.changeBg(1);
					break;
				case 40:
					GameManager.Instance.ToMobileNative("flurry", "episode&3");
					BgLayer.changeBg(2);
					break;
				case 60:
					GameManager.Instance.ToMobileNative("flurry", "episode&4");
					BgLayer.changeBg(3);
					break;
			}
			
			// With playSecs 180 the stage ends on tick 181.
			if ( altitude > playSecs ) {endGame();return;}
		});


		StartCoroutine(_timer.Start());
	}
	
	
	/// <summary>
	/// Relaunches itself by name every 0.12 seconds, placing a pooled bullet 60 units above the
	/// player.
	/// </summary>
	IEnumerator Shoot()
	{
		yield return new WaitForSeconds(0.12f);
		GameObject bullet = getInAciveBullet();
		bullet.SetActive(true);
		Vector3 pos = player.localPosition;
		pos.y += 60;
		bullet.transform.localPosition = pos;
		StartCoroutine("Shoot");
	}

	/// <summary>
	/// Maps bgindex 0 to 3 to stage names; any other index shows an empty string.
	/// </summary>
	public void setTitle(){
		string str = string.Empty;
		switch (BgLayer.bgindex){
			case 0 : str = "Dragon Forest"; break;
			case 1 : str = "Goblin Island"; break;
			case 2 : str = "Ice Mountain"; break;
			case 3 : str = "Ice Volcano"; break;
		}
		Title.changeText(str);
	}


	/// <summary>
	/// Half the time an enemy aims within 20 units of the player, otherwise anywhere; x is clamped
	/// to ±310 and it starts at y 740.
	/// </summary>
	void createAsteroid()
	{
		GameObject enemy = getInAciveEnemy();
		// All 16 pooled enemies are in use.
		if ( enemy == null ) return;
		
		Enemy script = enemy.GetComponent< Enemy >();
		script.setEnemyType(UnityEngine.Random.Range(1,BgLayer.bgindex + 2));
		enemy.SetActive( true );
		
		
		// Fall speed is the background speed plus 100 plus altitude times a random 1 to 6, capped
		// at 700; altitude 50 with factor 3 adds 150.
		script.speed.y = BgLayer.speedY + 100.0f + Mathf.Clamp(altitude * UnityEngine.Random.Range(1.0f , 6.0f) , 0 , 700);
		Vector3 pos = enemy.transform.localPosition;
		
		if ( UnityEngine.Random.value < 0.5f )
			pos.x = player.localPosition.x + UnityEngine.Random.Range( -20 , 20 );
		else
			pos.x = UnityEngine.Random.Range( -310 , 310 );
		
		if ( pos.x < -310 ) pos.x = -310;
		if ( pos.x >  310 ) pos.x =  310;
		
		pos.y = 740;
		enemy.transform.localPosition = pos;
	}
	
	void createMeteo()
	{
		GameObject Meteo = getInAciveMeteo();
		if ( Meteo == null ) return;
		Meteo.SetActive( true );
		Vector3 pos = Meteo.transform.localPosition;
		
		// 30% of meteors aim within 40 units of the player; x is clamped to ±320 and the meteor
		// starts at y 1340.
		if ( UnityEngine.Random.value < 0.3f )
			pos.x = player.localPosition.x + UnityEngine.Random.Range( -40 , 40 );
		else
			pos.x = UnityEngine.Random.Range( -320 , 320f );
		
		if ( pos.x < -320 ) pos.x = -320;
		if ( pos.x >  320 ) pos.x =  320;
		
		pos.y = 1340f;
		Meteo.transform.localPosition = pos;



		GameObject warning = getInAciveWarning();
		if ( warning == null ) return;
		warning.SetActive( true );
		UI2DSprite sprite = warning.GetComponent<UI2DSprite>();
		sprite.alpha = 1;
		Vector3 warningpos = warning.transform.localPosition;
		warningpos.x = pos.x;
		// The warning reuses the meteor's position vector with y set to 550.
		pos.y = 550f;
		warning.transform.localPosition = pos;

		// Fades from alpha 1 to 0.2 over 2 seconds, then deactivates, which returns the warning to
		// its pool.
		HOTween.To( sprite , 2,new TweenParms().Prop("alpha",0.2f).Ease(EaseType.Linear).OnComplete(() => {
			warning.SetActive( false ); 
		}));

	}

	public void collision()
	{
		// In debug mode the player cannot be destroyed.
		if ( !GameManager.Instance.debugMode ) crash();
	}

	/// <summary>
	/// Reports the score, stops shooting and meter scoring, resets power and speed to 0, shows the
	/// explosion, hides the sprite after 0.2 seconds and loads the Game scene after 3 seconds.
	/// </summary>
	void crash()
	{
		if ( done ) return;
		GameManager.Instance.ToMobileNative("leader4" , spaceScore.ToString());

		StopCoroutine("Shoot");
		StopCoroutine("addMeterScore");

		GameManager.Instance.setGame("power", 0);
		GameManager.Instance.setGame("speed", 0);
		player.getChildGameObject("explosion",true).SetActive( true );

		AudioClip eff = Resources.Load("Sounds/sky_pc_death", typeof(AudioClip)) as AudioClip;
		GameManager.Instance.Effect_sound(eff);


		StartCoroutine(Timer.Start(0.2f,false,() => {player.Find("Sprite").gameObject.SetActive( false );}));
		done = BgLayer.stop = true;
		_timer.Stop();

		GameManager.Instance.activeModule = ActiveModule.Ship;
		GameManager.Instance.makeCooldown = true;
		

		StartCoroutine(Timer.Start(3f,false,() => {
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
		    Application.LoadLevel("Game");
		} ));
	}

	void endGame()
	{
		GameManager.Instance.ToMobileNative("flurry", "gameend");
		// StopAllCoroutines also ends running Timer coroutines, so the ending sequence is started
		// after it.
		StopAllCoroutines();
		done = BgLayer.stop = true;
		_timer.Stop();

		GameManager.Instance.ToMobileNative("leader4" , spaceScore.ToString());


		// After 1 second the player tweens to the centre and to 1.6 scale; 3 seconds later the
		// panels fade, the credits slide to y -600, battle rises 1800 units, then gotoTitle runs.
		StartCoroutine(Timer.Start(1f,false,() => {
			AudioClip ending = Resources.Load("Sounds/title_end_bgm", typeof(AudioClip)) as AudioClip;
			GameManager.Instance.Bg_sound(ending);

			Vector3 toCenter = player.transform.localPosition;
			toCenter.x = 0;
			toCenter.y = 0;
			
			Vector3 toEnlarge = Vector3.one;
			toEnlarge.x = toEnlarge.y = 1.6f;
			
			HOTween.To( player.transform , 2.5f , new TweenParms().Prop("localPosition",toCenter).Ease(EaseType.Linear));
			HOTween.To( player.transform , 2.5f , new TweenParms().Prop("localScale",toEnlarge).Ease(EaseType.Linear));
			
			
			Score.gameObject.SetActive(true);
			Score.text = string.Format(GameManager.Instance.getString("score for this game {0}"), spaceScore);
			StartCoroutine(Timer.Start(3f,false,() => {
				HOTween.To(pauseBtn.transform.parent.GetComponent<UIPanel>() , 1f , new TweenParms().Prop("alpha",0).Ease(EaseType.Linear));
				HOTween.To(BgLayer.GetComponent<UIPanel>() , 1f , new TweenParms().Prop("alpha",0).Ease(EaseType.Linear).OnComplete(() => {
					
					GameObject endingcredit = Score.transform.getChildGameObject("endingcredit",false);
					Vector3 toSlide = endingcredit.transform.localPosition;
					toSlide.y = -600;
					HOTween.To( endingcredit.transform , 8f , new TweenParms().Prop("localPosition",toSlide).Ease(EaseType.Linear).OnComplete(()=>{
						
						endingcredit.transform.Find("story").GetComponent<UITable>().Reposition();
						
						Vector3 toUp = battle.localPosition;
						toUp.y += 1800;
						HOTween.To( battle , 15f , new TweenParms().Prop("localPosition",toUp).Ease(EaseType.Linear).OnComplete(gotoTitle));
					}) );
					
					
				}));
				
			} ) );
		} ));
	}

	void gotoTitle()
	{
		// Tweening to the current position acts as a 5-second wait before stopping music and
		// loading Title.
		HOTween.To( transform , 5f , new TweenParms().Prop("localPosition", transform.localPosition).Ease(EaseType.Linear).OnComplete(()=>{
			GameManager.Instance.BgAudio.Stop();
			Application.LoadLevel("Title");
		}));
	}

	/// <summary>
	/// Adds one point every 0.1 seconds, about 10 points per second survived.
	/// </summary>
	IEnumerator addMeterScore()
	{
		yield return new WaitForSeconds(0.1f);
		addScore(1);
		StartCoroutine("addMeterScore");
	}
	


	/// <summary>
	/// Linear scan returning the first inactive pooled object, or null when every entry is active;
	/// the three methods below work the same way.
	/// </summary>
	GameObject getInAciveEnemy()
	{
		for ( int i = 0; i < enemyList.Count; ++i )
		{
			if ( !enemyList[i].activeInHierarchy ) return enemyList[i];
		}
		return null;
	}
	
	GameObject getInAciveMeteo()
	{
		for ( int i = 0; i < meteoList.Count; ++i )
		{
			if ( !meteoList[i].activeInHierarchy ) return meteoList[i];
		}
		return null;
	}

	GameObject getInAciveWarning()
	{
		for ( int i = 0; i < warningList.Count; ++i )
		{
			if ( !warningList[i].activeInHierarchy ) return warningList[i];
		}
		return null;
	}
	
	GameObject getInAciveBullet()
	{
		for ( int i = 0; i < playerbulletList.Count; ++i )
		{
			if ( !playerbulletList[i].activeInHierarchy ) return playerbulletList[i];
		}
		return null;
	}

	void OnApplicationPause(bool pause)
	{
		// Opens the pause menu when the app is sent to the background mid-stage, unless it is
		// already open or the stage has ended.
		if ( pause && !Pause.activeInHierarchy && !done )
		{
			pauseClick(null);
		}
	}
	
	
	void pauseClick(GameObject obj)
	{
		Pause.SetActive(true);
		// A time scale of 0 makes deltaTime zero, which freezes player movement, the spawn
		// countdown and WaitForSeconds coroutines.
		Time.timeScale = 0;
		GameManager.Instance.BgAudio.Pause();
	}
	
	
	void resumeClick(GameObject obj)
	{
		Pause.SetActive(false);
		Time.timeScale = 1;
		
		GameManager.Instance.BgAudio.Play();
	}
	
	void villageClick(GameObject obj)
	{
		// Time scale is reset before leaving, since it carries over into the next scene.
		Time.timeScale = 1;
		GameManager.Instance.BgAudio.Play();
		GameManager.Instance.activeModule = ActiveModule.Ship;
		GameManager.Instance.makeCooldown = true;
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		Application.LoadLevel("Game");
	}

}
