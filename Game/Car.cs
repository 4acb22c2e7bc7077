/*
 * Runs one vehicle, which may be a car, tank, jet or boat, either player-driven or steered along a
 * path by the AI, on Unity Rigidbody and WheelCollider physics. Awake caches the Game, the camera,
 * child visuals and the skidmark prefab. Start then builds the wheels for the vehicle type, along
 * with the gears, centre of mass and a copy of the spawn pose; it writes into the wheels array,
 * which only Main sizes. Update turns keys or path points into throttle, steer and turbo state,
 * while FixedUpdate turns that state into forces and rotation. Damage flows through addHealth into
 * explode, which starts a frame countdown that Update ends with revive and gotoCheckpoint. Race
 * progress is kept as indexes into Game.paths.points, which updatePathPos and getPathNum advance
 * and which the AI, the resets and the lap triggers read.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class Car : MonoBehaviour
{
    public static class CarType
    {
        /// <summary>
        /// -1 sits below every carTypeNum that Awake and FixedUpdate treat as a physical vehicle
        /// (greater than zero).
        /// </summary>
        public const int SPEC = -1;//spectator: no car
    }
    /// <summary>
    /// Used as a float loop index in UpdateWheelGraphics: it starts at -1 and goes up by one per
    /// wheel, then is cast to int to index skidmarkTime.
    /// </summary>
    public float wheelCount = 0;
    private bool upgradesAssigned = false;
    private Game g = null;
    [HideInInspector]
    public bool isAdmin = false;
    public bool isPlayer = false;
    public bool isEnemy = false;
    public bool isPickUp = false;
    public string type = "car";//tank, jet, car, boat
    /// <summary>
    /// Values above zero get a Rigidbody and full vehicle physics. Zero skips physics in
    /// FixedUpdate and sends death and revival out through SendMessage.
    /// </summary>
    public int carTypeNum = 1;  //0=player,1=classic,2=roadster,3=pickuptruck,4=buggy,5=quad,6=hatchback ENEMIES!
    public int xpEarnedForDeath = 50;
    public bool jumpEnabled = true;
    public bool turboEnabled = true;
    public float topSpeed = 120;
    public float throttleCoef = 2.0f;
    public float turboJuiceBurnRate = 30;
    public float turboJuiceRechargeRate = 5;
    public float turboThrottleCoef = 1.5f;
    public float armorCoef = 1.0f;
    public int healthRegenRate = 5;
    public float waterDmg = 30;
    public float pJumpForce = 30;
    public float gun_rocket_firePower = 200;
    public int gun_rocket_fireRate = 32;
    public float gun_cannon_firePower = 250;
    public float gun_cannon_fireRate = 70;
    public WheelCollider wheelCollider = null;
    public float handlingCoef = 1;
    public MeshRenderer[] colorRenderers;
    [HideInInspector]
    public bool dataSaved = false;
    private bool dbMode = false;
    /// <summary>
    /// Base AI throttle factor. setID raises it by enemy id and unlock level and caps it at 2.
    /// </summary>
    private float enemySpeedCoef = 0.35f;
    /// <summary>
    /// Multiplies the normalised bearing to the goal point into steer, so a point 45 degrees to the
    /// right (0.25) gives steer 1.
    /// </summary>
    private float enemySteerCoef = 4;
    /// <summary>
    /// Slows the AI in proportion to how sharply it has to turn.
    /// </summary>
    private float enemySlowTurnsCoef = 1.2f;
    [HideInInspector]
    public bool enemyIsFinished = false;
    private float pUprightSpringCoef = 8;
    public int surfaceIndex = 0;//0=snow,1=ground,2=tarmac,3=?
    /// <summary>
    /// Current lap, starting at 1. newLap raises it, and a value above g.totalLaps finishes the
    /// race.
    /// </summary>
    public int pCurLap = 1;
    /// <summary>
    /// Index into Game.paths.points of the path point nearest this car. getPathNum moves it by at
    /// most one per call.
    /// </summary>
    public int pCurPathNum = 0;
    /// <summary>
    /// Counts forward index steps this lap. A lap only counts at the FinishBox when this exceeds
    /// half the path points.
    /// </summary>
    public int pcPathsMetCurLap = 0;
    [HideInInspector]
    public int pGoalPathNum = 5;
    private bool pFinished = false;
    public float topMph = 0;
    //dashboard
    public GameObject turboMeter = null;
    [HideInInspector]
    public int turboMeterZ = 7;
    /// <summary>
    /// Turbo fuel on a 0-100 scale. Turbo burns it only while active and refills it only while
    /// inactive.
    /// </summary>
    private float turboJuice = 100;
    public bool muTurboActive = false;
    private GameObject healthBar = null;
    private Transform healthBarGreenTF = null;
    public float health = 100;
    /// <summary>
    /// Frames left to show the health bar. addHealth sets it and LateUpdate counts it down, hiding
    /// the bar at zero.
    /// </summary>
    private int cShowHealth = 0;
    /// <summary>
    /// Frames until respawn. explode sets it, and Update drops it by one per frame because (int)
    /// truncates count minus deltaTime.
    /// </summary>
    private int cGotoCheckpoint = 0;
    [HideInInspector]
    public int cHideMe = 0;
    [HideInInspector]
    public  bool isActive = true;
    /// <summary>
    /// Counts consecutive frames spent deep underwater. The value 1 marks the first frame, which
    /// plays the splash.
    /// </summary>
    private int isUnderWater = 0;
    /// <summary>
    /// Counts consecutive physics ticks below waterY, and is zero when the car is above the water.
    /// Boat spray and boat turbo read it.
    /// </summary>
    private int isOnWater = 0;
    private int cResetToTrackLock = 0;
    private int maxDistToTrack = Game.maxDistToTrack;
    public AudioClip snd_Splash = null;
    public AudioClip snd_Explode = null;
    public AudioClip snd_Jump = null;
    public AudioClip snd_Boost = null;
    public AudioClip snd_ThrustPowerdown = null;
    private AudioSource snd = null;
    private AudioSource sndBoost = null;
    public Rigidbody BlastTire;
    public GameObject[] blastObjs;
    /// <summary>
    /// Empty until Start fills it with the four wheel models, which explode copies as flying tires.
    /// </summary>
    private GameObject[] wheelObjs = new GameObject[] { };
    public GameObject fx_splash;
    public GameObject fx_explode;
    public GameObject fx_spark;
    public GameObject WheelFL;
    public GameObject WheelFR;
    public GameObject WheelBL;
    public GameObject WheelBR;
    public Light TailLightL;
    public Light TailLightR;
    public Light[] TurboDustLights;
    /// <summary>
    /// Physics ticks left before another jump is allowed. jump sets it to 50 and FixedUpdate counts
    /// it down.
    /// </summary>
    private int cJumpLock = 0;
    [HideInInspector]
    public Rigidbody rb = null;
    [HideInInspector]
    public Vector3 relativeVelocity = Vector3.zero;
    [HideInInspector]
    public Transform tf = null;
    [HideInInspector]
    public Gun gun = null;
    [HideInInspector]
    public Gun[] guns;
    public GameObject TurboDust;
    public float wheelRadius = 0.4f;
    public float suspensionRange = 0.1f;
    public float suspensionDamper = 50f;
    public float suspensionSpringFront = 18500f;
    public float suspensionSpringRear = 9000f;
    [HideInInspector]
    public float wheelGraphicPosLerpCoef = 1;
    /// <summary>
    /// These five values are copied into wfc by SetupWheelFrictionCurve. Only wheels built without
    /// a template wheelCollider get that curve.
    /// </summary>
    public int extremumSlip = 1;
    //ugly hacking at the moment, buggy feature
    public int extremumValue = 50;
    public int asymptoteSlip = 2;
    public int asymptoteValue = 25;
    public float stiffness = 0.5f;
    /// <summary>
    /// FixedUpdate halves the angular velocity whenever its magnitude goes above this, and Start
    /// also sets a Rigidbody cap of four times this value for cars.
    /// </summary>
    private float maxAngVel = 2;
    public int maxAng = 45;
    // **** Handling **********************
    private float handBrakeAngSlipCoef = 1.3f;
    public float handBrakeForwardThrottleCoef = 0.6f;
    /// <summary>
    /// Only x is changed here: the handbrake cuts it, and StopHandbraking ramps it back to
    /// initialDragMultiplierX.
    /// </summary>
    public Vector3 dragMultiplier = new Vector3(2,5,1);
    // ********************
    public float throttle = 0.0f;
    /// <summary>
    /// Player steer is -1, 0 or 1. AI steer is the bearing times enemySteerCoef and can go past 1.
    /// </summary>
    public float steer = 0.0f;
    public bool handbrake = false;
    public bool pressingTurbo = false;
    public bool turboActive = false;
    public Transform centerOfMass = null;
    public Transform[] frontWheels;
    public Transform[] rearWheels;
    /// <summary>
    /// Sized by Main and filled by SetupWheelColliders or the tank branch of Start. A boat gets an
    /// empty array, so the wheel loops do nothing for it.
    /// </summary>
    private Wheel[] wheels = null;
    [HideInInspector]
    public int wheelsOnGround = 0;
    /// <summary>
    /// One shared sideways friction curve. CheckHandbrake changes its stiffness and writes it back
    /// to every wheel collider.
    /// </summary>
    private WheelFrictionCurve wfc;
    public int numberOfGears = 5;
    public int maximumTurn = 15;
    public int minimumTurn = 10;
    public float resetTime = 5;
    private float resetTimer = 0.0f;
    /// <summary>
    /// Force per gear, from SetupGears. It rises with the square of each gear's top speed.
    /// </summary>
    private float[] engineForceValues;
    private float[] gearSpeeds;
    /// <summary>
    /// Picks which band of engineForceValues clamps currentEnginePower.
    /// </summary>
    private int currentGear = 0;
    /// <summary>
    /// Engine force per unit mass. It builds and decays over time in CalculateEnginePower and is
    /// used as thrust in ApplyThrottle.
    /// </summary>
    private float currentEnginePower = 0.0f;
    public float handbrakeXDragFactor = 0.5f;
    public float initialDragMultiplierX = 10.0f;
    /// <summary>
    /// Time.time when the handbrake went on. The release ramp lasts for the time it was held,
    /// capped at 5 seconds.
    /// </summary>
    private float handbrakeTime = 0.0f;
    private float handbrakeTimer = 1.0f;
    public Skidmarks skidmarks_Snow;
    public Skidmarks skidmarks_Dirt;
    public Skidmarks skidmarks_Street;
    /// <summary>
    /// Per-car instance chosen by ground type in Awake and copied in SetUpSkidmarks. When null,
    /// UpdateWheelGraphics does no skid smoke or marks.
    /// </summary>
    private Skidmarks skidmarks;
    private ParticleEmitter skidSmoke;
    /// <summary>
    /// Seconds gathered per wheel since the last skid sample, one entry per wheel index.
    /// </summary>
    public float[] skidmarkTime;
    /// <summary>
    /// Sideways wheel speed that counts as slip. Above it smoke is emitted, and slip above
    /// skidmarksThresh also lays marks.
    /// </summary>
    public int skidThresh = 20;
    public int skidmarksThresh = 15;
    [HideInInspector]
    public SoundController sound;
    [HideInInspector]
    public bool canSteer = false;
    private bool canDrive = false;
    [HideInInspector]
    public int cFreezeMode = 0;
    private float wallFrictCoef = 0.98f;
    /// <summary>
    /// Counts consecutive frames the car has been pushing throttle at under 3 units/s. Past 30 it
    /// is reset to the track.
    /// </summary>
    private int cStuckframes = 0;
    [HideInInspector]
    public Transform startTrans = null;
    //WAKE SPRAY & SEG
    public WakeSeg wakeSeg;
    private GameObject wakeSprayL = null;
    private GameObject wakeSprayR = null;
    /// <summary>
    /// Water surface height from g.water, raised 0.4 for boats. It stays 0 when there is no water.
    /// </summary>
    private float waterY;
    /// <summary>
    /// Where the last wake segment was dropped, so the next one is spaced by distance travelled.
    /// </summary>
    private Vector3 prevWakeSegPos = Vector3.zero;
    //teams
    public int rocketDmg = 0;
    [HideInInspector]
    public string teamName = string.Empty;
    [HideInInspector]
    public string enemyTeamName = string.Empty;
    [HideInInspector]
    public Flag flagAttached = null;
    [HideInInspector]
    public bool killedHoldingFlag = false;
    public string nameID = "Guest";
    public string nickname = "Unnamed";
    public bool isNetEnemy = false;
    public int enemyID = 0;
    public int curXPLevel = 0;
    [HideInInspector]
    public bool isInFront = false;
    [HideInInspector]
    public float distToCam = 0;
    [HideInInspector]
    public bool optimized = false;
    [HideInInspector]
    public Vector2 screenPos;
    private Transform proxyVis = null;
    private Transform carVis = null;
    [HideInInspector]
    public CarCam carCam = null;
    /// <summary>
    /// The last respawn point used, skipped next time so the car does not respawn at the same point
    /// twice in a row.
    /// </summary>
    private GameObject prevRespawnObj = null;
    /// <summary>
    /// Time of the last accepted multiplayer reset, used for the 10-second cooldown.
    /// </summary>
    private float prevSuicideTime = 0;
    /// <summary>
    /// Seconds left in a multiplayer self-reset. FixedUpdate drains 1 health per tick until it runs
    /// out, then self-destructs.
    /// </summary>
    private float cCommitingSuicide = 0;
    [HideInInspector]
    public float timeOfLastActivity;
    ///////////////HONOR/////////////
    [HideInInspector]
    public  int xpEarned = 0;
    [HideInInspector]
    public  int flagsWon = 0;
    [HideInInspector]
    public  int killsWon = 0;
    [HideInInspector]
    public  bool addedMyHonorPoints = false;
    [HideInInspector]
    public int curXP = 0;
    [HideInInspector]
    public int curLevel = 0;
    [HideInInspector]
    public bool isInCar = false;
    ///////////////DEATH TRACKING///////////////
    [HideInInspector]
    public float secsSinceKilled = 100;
    [HideInInspector]
    public int rankWon = 0;
    [HideInInspector]
    public double rankWonElapsedTime = 0;
	[HideInInspector]
	public bool countdownFreeroamActive = false;
	[HideInInspector]
	public Vector3 raceStartPos = new Vector3(0,0,0);
    [HideInInspector]
    public Nametag nametag = null;
	/// <summary>
	/// Caches the Game, camera, nametag, gun, visual roots and health bar, and tags the object by
	/// role. Start relies on tf, g and the children found here.
	/// </summary>
	public virtual void Awake (  ) 
	{
		g = (Game)FindObjectOfType(typeof(Game));
		tf = transform;
		carCam = (CarCam)FindObjectOfType(typeof(CarCam));
		// Nametag is optional here, but assignTeam and addHealth use it without checking.
		if (tf.Find("Nametag")) nametag = (Nametag)tf.Find("Nametag").GetComponent(typeof(Nametag));
		// Only vehicles with carTypeNum above zero get rb, and only those that are not pickups
		// count as in-car.
		if (carTypeNum > 0) 
		{
			rb = (Rigidbody)this.GetComponent(typeof(Rigidbody));
			if (!isPickUp) isInCar = true;
		}
		else if(isPlayer)
		{
			Screen.lockCursor = true;
		}
		sound = (SoundController)transform.GetComponent(typeof(SoundController));
		if (!sound) 
		{
			MonoBehaviour.print("Car WARNING: No SoundController attached!");
		}
		
		// The engine sound is started only for a vehicle that is in the car.
		if (sound&&isInCar) { sound.init(); MonoBehaviour.print("Sound inited!"); }
		else MonoBehaviour.print("Sound ignored!");
		MonoBehaviour.print("-------------------------------");
		if (tf.FindChild("gun")) gun = (Gun)tf.FindChild("gun").GetComponent(typeof(Gun));
		proxyVis = tf.FindChild("proxyVis");
		// The proxy starts hidden and the full body visible. FixedUpdate swaps them for distant AI
		// cars.
		showChildren(proxyVis, false);
		carVis = tf.FindChild("Body");
		showChildren(carVis, true);
		if(!carVis) MonoBehaviour.print("WARNING:  Car lacks a 'Body' - (no LOD swapping)");
		// Skidmark prefab chosen for the player only. An unknown ground type leaves it null, which
		// turns skid effects off.
		if (isPlayer&&g) 
		{
			string groundType = g.groundType;
			switch (groundType)
			{
				default: break;
				case "street":
					skidmarks = skidmarks_Street;
					break;
				case "dirt":
					skidmarks = skidmarks_Dirt;
					break;
				case "snow":
					skidmarks = skidmarks_Snow;
					break;
			}
		}
		// The tag records the role as PickUpCar, Player or enemy.
		if (isPickUp) this.gameObject.tag = "PickUpCar";
		else if (isPlayer) this.gameObject.tag = "Player";
		else this.gameObject.tag = "enemy";
		// TURBO METER
		if(isPlayer||isPickUp)
		{
			// Only the speedometer child is checked; the Turbometer and TurbometerBubbles children
			// under it are expected to exist.
			if (!turboMeter&&carCam!=null&&carCam.transform.FindChild("speedometer"))
				turboMeter = carCam.transform.FindChild("speedometer").FindChild("Turbometer").FindChild("TurbometerBubbles").gameObject;
			// Physics.gravity is global, so a player or pickup boat sets -45 on y for every
			// Rigidbody in the scene.
			if (type=="boat")
			{
				Vector3 gravity = Physics.gravity;
				gravity.y = -45;
				Physics.gravity=gravity;
			}
		}
		// wakeSprayR is looked up only when wakeSprayL exists, and UpdateBoatGraphics uses both
		// without checks.
		if (tf.FindChild("wakeSprayL")) 
		{
			wakeSprayL =tf.FindChild("wakeSprayL").gameObject;
			wakeSprayR = tf.FindChild("wakeSprayR").gameObject;
		}
		if (this.tf.FindChild("HealthBar")!=null) 
		{
			healthBar = this.tf.FindChild("HealthBar").gameObject;
			healthBarGreenTF = healthBar.transform.FindChild("HealthGreen");
		}
	}
	/// <summary>
	/// Finishes setup by vehicle type. The order matters: wheels before skidmarks, gears from
	/// assignTopSpeed, and initialDragMultiplierX captured before any handbrake.
	/// </summary>
	public virtual void Start (  ) 
	{
		// Continuous collision keeps a fast player car from tunnelling through thin geometry.
		if ((isPlayer)&&(rb!=null)) rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
		// snd plays one-shot effects. sndBoost is a second source, so stopping the boost sound
		// does not cut a splash or explosion.
		snd = ((AudioSource)this.gameObject.AddComponent(typeof(AudioSource)));
		sndBoost = ((AudioSource)this.gameObject.AddComponent(typeof(AudioSource)));
		if (g&&g.water)
		{
			waterY=g.water.transform.position.y;
			if(type=="boat") waterY+=0.4f;
		}
		wheelObjs = new GameObject[] { WheelFL, WheelFR, WheelBL, WheelBR };
		if (TurboDust!=null) showChildren(TurboDust, false);
		// The right headlight is looked up without a check once the left one exists. AI cars keep
		// one centred headlight at x = 0.
		if (this.tf.FindChild("HeadlightL"))
		{
			this.tf.FindChild("HeadlightL").light.enabled = true;
			this.tf.FindChild("HeadlightR").light.enabled = true;
			//if enemy, turn off 1 head light
			if(!isPlayer)
			{
				this.tf.FindChild("HeadlightR").light.enabled = false;
				Vector3 headlightPos=tf.FindChild("HeadlightL").light.transform.localPosition;
				headlightPos.x = 0;
				tf.FindChild("HeadlightL").light.transform.localPosition=headlightPos;
			}
		}
		switch (type)
		{
			case "car":
			{
				if (carTypeNum == 4)//buggy
				{
					maxAngVel=1.6f;
				}
				healthRegenRate = 5;
				SetupWheelColliders();
				SetUpSkidmarks();
				break;
			}
			// Tank wheels come from fixed child names into slots 0-3, so Main must have sized
			// wheels to at least four. Wheel and tire graphics are the same transform.
			case "tank":
			{
				maxAngVel=1.2f; 
				healthRegenRate = 1; 
				
				wheels[0] = new Wheel();
				wheels[0].collider = (WheelCollider)tf.FindChild("Collider_rolwheel_left_01").GetComponent(typeof(WheelCollider));
				wheels[0].wheelGraphic = tf.FindChild("rolwheel_left_01");
				wheels[0].tireGraphic = wheels[0].wheelGraphic;
				
				wheels[1] = new Wheel();
				wheels[1].collider = (WheelCollider)tf.FindChild("Collider_rolwheel_right_01").GetComponent(typeof(WheelCollider));
				wheels[1].wheelGraphic = tf.FindChild("rolwheel_right_01");
				wheels[1].tireGraphic = wheels[1].wheelGraphic;
				
				wheels[2] = new Wheel();
				wheels[2].collider = (WheelCollider)tf.FindChild("Collider_rolwheel_left_07").GetComponent(typeof(WheelCollider));
				wheels[2].wheelGraphic = tf.FindChild("rolwheel_left_07");
				wheels[2].tireGraphic = wheels[2].wheelGraphic;
				
				wheels[3] = new Wheel();
				wheels[3].collider = (WheelCollider)tf.FindChild("Collider_rolwheel_right_07").GetComponent(typeof(WheelCollider));
				wheels[3].wheelGraphic = tf.FindChild("rolwheel_right_07");
				wheels[3].tireGraphic = wheels[3].wheelGraphic;
				SetUpSkidmarks();
				break;
			}
			case "jet":
			{
				SetupWheelColliders();
				SetUpSkidmarks();
				break;
			}
			case "boat":
			{
				// An empty wheels array makes every wheel loop a no-op for boats.
				wheels = new Wheel[0];
				skidmarks = null;
				// Scaled by 0.9 + 0.05 × unlockLevel. For example, throttleCoef 2 at unlock level
				// 0 becomes 1.8, and at level 4 becomes 2.2.
				throttleCoef*=0.9f+g.unlockLevel*0.05f;
				// The boat's proxy collider ignores water trigger colliders.
				GameObject[] waterTriggers=GameObject.FindGameObjectsWithTag("water");
				foreach(GameObject obj in waterTriggers)
					Physics.IgnoreCollision(this.transform.FindChild("proxy").collider,obj.collider);
				break;
			}
			default:
				skidmarks = null;
				break;
		}
		// Needs rb, so it only works for vehicles that got a Rigidbody in Awake.
		SetupCenterOfMass();
		// Also builds the gear tables, which CalculateEnginePower indexes.
		assignTopSpeed(topSpeed);
		initialDragMultiplierX = dragMultiplier.x;
		startTrans = dupTrans(tf);
		// With the default maxAngVel of 2 the engine cap is 8 rad/s. FixedUpdate's own halving
		// above 2 acts first.
		if (type == "car") rb.SetMaxAngularVelocity(maxAngVel*4);
		if(healthBar!=null) showChildren(healthBar,false);
		if (TailLightL!=null)
		{
			TailLightL.enabled = false;
			TailLightR.enabled = false;
		}
		
		//if of main level - not one of dropped parts in garage
		if(isPlayer &&g.isPlayLevel) moveCamToCar();
	}
	/// <summary>
	/// Sets top speed and rebuilds the gear tables, so speed upgrades change engine force. For jets
	/// throttleCoef follows as 0.5 + topSpeed/200, so 120 gives 1.1.
	/// </summary>
	public virtual void assignTopSpeed ( float newTopSpeed ) 
	{
		topSpeed = newTopSpeed;
		if (type == "jet") throttleCoef = 0.5f+topSpeed/200;
		SetupGears();
	}
	/// <summary>
	/// Each call adds to the existing coefficient. Enemy id 2 at unlock level 3 gives 0.35 + 0.3 +
	/// 0.3 = 0.95, capped at 2.
	/// </summary>
	public virtual void setID ( int num ) 
	{
		enemyID = num;
		enemySpeedCoef += enemyID*0.15f;
		enemySpeedCoef += g.unlockLevel*0.1f;
		if(enemySpeedCoef>2) enemySpeedCoef=2;
	}
	/// <summary>
	/// Creates a new scene GameObject on every call and returns its transform holding only the
	/// world position and rotation.
	/// </summary>
	public virtual Transform dupTrans ( Transform origTF ) 
	{
		Transform dupTF=new GameObject().transform;
		dupTF.position=origTF.position;
		dupTF.rotation=origTF.rotation;
		return dupTF;
	}
	/// <summary>
	/// Hands control to the player, starts the engine sound and releases freeze mode.
	/// </summary>
	public virtual void insertPlayer (  ) 
	{
		isPlayer = true;
		optimized = false;
		sound.init();
		MonoBehaviour.print("TODO: play ignition sound!");
		stopFreezeMode();
	}
	/// <summary>
	/// Releases player control and freezes the vehicle.
	/// </summary>
	public virtual void ejectPlayer (  ) 
	{
		isPlayer = false;
		MonoBehaviour.print("ejectPlayer:  TODO: play engine power-down sound!");
		startFreezeMode();
	}
	/// <summary>
	/// Toggles renderers of obj's children and grandchildren only. obj's own renderer and deeper
	/// levels are not touched. A null obj does nothing.
	/// </summary>
	public virtual void showChildren ( GameObject obj,bool  @bool ) 
	{
		if (obj == null)
		{
			return;
		}
		for (int index = 0; index < obj.transform.GetChildCount(); index++)
		{
			Transform childTF = obj.transform.GetChild(index);
			if (childTF.renderer)
			{
				childTF.renderer.enabled = @bool;
			}
			for (int subIndex = 0; subIndex < childTF.GetChildCount(); subIndex++)
			{
				Transform grandChildTF = childTF.GetChild(subIndex);
				if (grandChildTF.renderer)
				{
					grandChildTF.renderer.enabled = @bool;
				}
			}
		}
	}
	/// <summary>
	/// Same two-level toggle as the GameObject overload, but this one also sets the root's own
	/// renderer.
	/// </summary>
	public virtual void showChildren ( Transform obj,bool  @bool ) 
	{
		if (obj == null)
		{
			return;
		}
		if (obj.renderer)
		{
			obj.renderer.enabled = @bool;
		}
		for (int index = 0; index < obj.GetChildCount(); index++)
		{
			Transform child = obj.GetChild(index);
			if (child.renderer)
			{
				child.renderer.enabled = @bool;
			}
			for (int subIndex = 0; subIndex < child.GetChildCount(); subIndex++)
			{
				Transform grandChild = child.GetChild(subIndex);
				if (grandChild.renderer)
				{
					grandChild.renderer.enabled = @bool;
				}
			}
		}
	}
	/// <summary>
	/// Builds the friction curve first, because SetupWheel copies wfc into each collider. Front
	/// wheels fill the low indexes and rear wheels follow, so wheels needs at least front + rear
	/// slots.
	/// </summary>
	public virtual void SetupWheelColliders (  ) 
	{
		SetupWheelFrictionCurve();
		int wheelIndex = 0;
		foreach (Transform wheelTransform in frontWheels)
		{
			wheels[wheelIndex] = SetupWheel(wheelTransform, true);
			wheelIndex++;
		}
		foreach (Transform wheelTransform in rearWheels)
		{
			wheels[wheelIndex] = SetupWheel(wheelTransform, false);
			wheelIndex++;
		}
	}
	/// <summary>
	/// Any team other than "blue" gets "blue" as its enemy. The paint material loads by name, so
	/// carTypeNum 3 on team red loads "car3red". The spawn pose is then re-applied.
	/// </summary>
	public virtual void assignTeam ( string newTeamName ) 
	{
		MonoBehaviour.print("assignTeam:" + newTeamName);
		teamName = newTeamName;
		if (teamName == "blue") enemyTeamName = "red"; else enemyTeamName = "blue";
		foreach (MeshRenderer renderer in colorRenderers)
		{
			renderer.material = ((Material)Resources.Load("car" + carTypeNum + newTeamName));
		}
		nametag.assignTeam(teamName);
		// AI cars compare against the player's team, so this needs g.player to have its team
		// already.
		if(!isPlayer)isEnemy=teamName!=g.player.teamName;
		initPos();
	}
	/// <summary>
	/// Spawn source in priority order: a "dbcarpos" object (debug mode), the team's arena spawn,
	/// then the race start or the first path point.
	/// </summary>
	public virtual void initPos (  ) 
	{
		MonoBehaviour.print("initPos");
		Transform spawnTF = new GameObject().transform;
		if (GameObject.Find("dbcarpos"))
		{
			dbMode = true;
			spawnTF.position = GameObject.Find("dbcarpos").transform.position;
			spawnTF.rotation = GameObject.Find("dbcarpos").transform.rotation;
		}
		else if (Game.multiplayerMode == "arena")
		{
			if (!GameObject.Find("spawnPos_" + teamName))
			{
				MonoBehaviour.print("initPos:WARNING:  no spawnPos_" + teamName + " found!  (ABORT)");
				return;
			}
			spawnTF = GameObject.Find("spawnPos_" + teamName).transform;
		}
		else
		{
			Point point = (Point)Game.paths.points[0];
			// A zero raceStartPos means none was given. Rotation comes from the first path point
			// in either case.
			if(raceStartPos!=new Vector3(0,0,0))
			{
				spawnTF.position=raceStartPos;
				MonoBehaviour.print("initPos: raceStartPos=" +raceStartPos);
			}
			else{spawnTF.position=point.position;MonoBehaviour.print("USING POINT position");}
			spawnTF.rotation=point.rotation;
			MonoBehaviour.print("spawnPos="+spawnTF.position);
		}
		if (spawnTF)
		{
			tf.position = spawnTF.position;
			tf.rotation = spawnTF.rotation;
			startTrans=dupTrans(tf);
			// AI cars are lifted 999 units above their spawn.
			if (!isPlayer)
			{
				Vector3 position = tf.position;
				position.y = tf.position.y + 999f;
				tf.position = position;
			}
			else
			{
				MonoBehaviour.print("initPos: RESET TO TRACK");
				// In race mode with path points, resetToTrack moves the player to a path point
				// rather than to this spawn. With pCurPathNum 0, a car ends at point 1, lifted 2
				// units.
				resetToTrack();
			}
		}
	}
    /// <summary>
    /// The int fields become float curve values.
    /// </summary>
    public virtual void SetupWheelFrictionCurve (  ) 
	{
        wfc = new WheelFrictionCurve();
        wfc.extremumSlip = extremumSlip;
        wfc.extremumValue = extremumValue;
        wfc.asymptoteSlip = asymptoteSlip;
        wfc.asymptoteValue = asymptoteValue;
        wfc.stiffness = stiffness;
    }
	/// <summary>
	/// Builds one wheel: a collider GameObject under the Rigidbody, copied from the template
	/// wheelCollider if one is set, otherwise built from the suspension fields with overrides for
	/// some carTypeNum values.
	/// </summary>
	public virtual Wheel SetupWheel ( Transform wheelTransform,bool  isFrontWheel ) 
	{
		Wheel wheel = new Wheel();
		GameObject go = null;
		WheelCollider collider = null;
		if (wheelCollider)
		{
			go = new UnityEngine.GameObject(wheelTransform.name + " Collider");
			go.transform.parent = rb.transform;
			go.transform.position = wheelTransform.position;
			go.transform.rotation = wheelTransform.rotation;
			collider = (WheelCollider)go.AddComponent(typeof(WheelCollider));
			collider.suspensionSpring = wheelCollider.suspensionSpring;
			collider.mass = wheelCollider.mass;
			collider.radius = wheelCollider.radius;
			collider.center = wheelCollider.center;
			collider.suspensionDistance = wheelCollider.suspensionDistance;
			collider.sidewaysFriction = wheelCollider.sidewaysFriction;
			collider.forwardFriction = wheelCollider.forwardFriction;
			wheel.collider = collider;
		}
		else
		{
			go = new UnityEngine.GameObject(wheelTransform.name + " Collider");
			go.transform.position = wheelTransform.position;
			go.transform.parent = rb.transform;
			go.transform.rotation = wheelTransform.rotation;
			collider = (WheelCollider)go.AddComponent(typeof(WheelCollider));
			collider.suspensionDistance = suspensionRange;
			// JointSpring is a struct, so it is edited as a copy and assigned back.
			JointSpring jointSpring = collider.suspensionSpring;
			if (isFrontWheel) jointSpring.spring = suspensionSpringFront; 
			else jointSpring.spring = suspensionSpringRear;
			jointSpring.damper = suspensionDamper;
			collider.suspensionSpring = jointSpring;
			collider.sidewaysFriction = wfc;
			wheel.collider = collider;
			// Type 1 gets a small, long-travel wheel. Types 2 and 5 get a tiny heavy wheel with a
			// raised centre, and type 2 has 1.5 travel instead of 2.
			if(carTypeNum==1)
			{
				wheel.collider.radius=0.2f;
				wheel.collider.suspensionDistance=0.8f;
				Vector3 center = wheel.collider.center;
				center.y = 0.2F;
				wheel.collider.center=center;
			}
			if (carTypeNum == 2 || carTypeNum == 5)
			{
				wheel.collider.radius=0.1f;
				wheel.collider.mass=100;
				Vector3 center = wheel.collider.center;
				center.y = 0.7F;
				wheel.collider.center=center;
				wheel.collider.suspensionDistance=2;
				if(carTypeNum==2)wheel.collider.suspensionDistance=1.5f;
			}
		}
		wheel.wheelGraphic = wheelTransform;
		// GetComponentsInChildren includes the wheel transform itself at index 0, so index 1 is
		// its first descendant, which is used as the spinning tire.
		if (wheelTransform.GetComponentsInChildren(typeof(Transform)).Length>1)
		{
			wheel.tireGraphic=(Transform)wheelTransform.GetComponentsInChildren(typeof(Transform))[1];
		}
		if(type!="car" && wheel.tireGraphic!=null) wheel.tireGraphic.renderer.enabled=false;
		// Front wheels get a new "Steer Column" parent. UpdateWheelGraphics turns that parent for
		// steering while the tire spins inside it. Rear wheels are marked as drive wheels instead.
		if (isFrontWheel)
		{
			wheel.steerWheel=true;
			go=new GameObject(wheelTransform.name + " Steer Column");
			go.transform.position=wheelTransform.position;
			go.transform.rotation=wheelTransform.rotation;
			go.transform.parent=this.transform;
			wheelTransform.parent=go.transform;
		}
		else wheel.driveWheel=true;
		return wheel;
	}
	public virtual void SetupCenterOfMass (  )
	{
		if ((centerOfMass!=null))
		{
			rb.centerOfMass = centerOfMass.localPosition;
		}
	}
	/// <summary>
	/// Each gear covers a quarter of the speed still left. For topSpeed 120 and 5 gears the limits
	/// are 30, 52.5, 69.4, 82.0 and 91.5. forceCoef 120/91.5 ≈ 1.31 then scales the squared limits,
	/// giving gear forces of about 1180 up to 10980. numberOfGears must be at least 1, because the
	/// last entry is read.
	/// </summary>
	public virtual void SetupGears (  ) 
	{
		engineForceValues = new float[numberOfGears];
		gearSpeeds = new float[numberOfGears];
		float speedLeft = topSpeed;
		for (int i = 0; i < numberOfGears; i++)
		{
			if (i > 0) gearSpeeds[i] = speedLeft / 4 + gearSpeeds[i - 1]; else gearSpeeds[i] = speedLeft / 4;
			speedLeft -= speedLeft / 4;
		}
		float forceCoef = topSpeed / gearSpeeds[gearSpeeds.Length - 1];
		for (int i = 0; i < numberOfGears; i++)
		{
			float gearSpeedSquared = gearSpeeds[i] * gearSpeeds[i];
			engineForceValues[i] = gearSpeedSquared * forceCoef;
		}
	}
	/// <summary>
	/// Only the player keeps skidmarks, as its own copy of the prefab. skidSmoke is the first
	/// ParticleEmitter under that copy.
	/// </summary>
	public virtual void SetUpSkidmarks (  ) 
	{
		if(!isPlayer)skidmarks=null;
		else if (skidmarks)
		{
			skidmarks = (Skidmarks)Instantiate(skidmarks, new Vector3(0, 0, 0), Quaternion.identity);
			skidSmoke = (ParticleEmitter)skidmarks.GetComponentInChildren(typeof(ParticleEmitter));
			skidmarkTime = new float[4];
			for (int i = 0; i < skidmarkTime.Length; i++)
			{
				skidmarkTime[i] = 0f;
			}
		}
	}
	/// <summary>
	/// Ignored while inactive, dead, finished or frozen. Health is capped at 100. Only damage shows
	/// the bar, for 100 frames on AI cars and 40 on the player. A result of 0 or below hides the
	/// bar and explodes the car.
	/// </summary>
	public virtual void addHealth ( float amount ) 
	{
		if(!isActive||health<=0||enemyIsFinished||cFreezeMode!=0) return;
		if(isEnemy&&amount<0) nametag.showEnemyTag();
		health+=amount;
		if(health>100)health=100;
		else if(health!=100)
		{
			//TURN ON VISUAL HEALTH BAR!
			if(healthBar!=null&&amount<0)
			{
				// The green bar's height is health / 100, so 35 health gives 0.35.
				if(!isPlayer)cShowHealth=100;
				else cShowHealth=40;
				showChildren(healthBar,true);
				//update green bar scale
				Vector3 localScale = healthBarGreenTF.localScale;
				localScale.y = health*0.01f;
				healthBarGreenTF.localScale=localScale;
			}
		}
		if(health<=0)
		{
			cShowHealth=0;
			showChildren(healthBar,false);
			explode();
		}
	}
	/// <summary>
	/// Turns an absolute health value into a delta so every guard in addHealth applies. For
	/// example, 80 becoming 50 calls addHealth(-30).
	/// </summary>
	public virtual void updateHealth ( float newHealth ) 
	{
		if(newHealth!=health)addHealth(newHealth-health);
	}
	/// <summary>
	/// Does nothing if already inactive. Otherwise it stops the car, plays the blast and sets the
	/// respawn countdown. It also throws debris and, above water, the four tires, then hides the
	/// car and drops any carried flag.
	/// </summary>
	public virtual void explode (  ) 
	{
		if(!isActive) return;
		if(carTypeNum==0) SendMessage("totalDamage",100);
		if(isPlayer&&gun!=null) gun.reset();
		if (type == "car")
		{
			rb.velocity = Vector3.zero;
			rb.angularVelocity = Vector3.zero;
		}
		if(snd!=null)snd.PlayOneShot(snd_Explode, 1f); else MonoBehaviour.print("WARNING: no snd!");
		isActive=false;
		// Counts frames: a respawnDelay of 2.5 gives 150, which Update drops by one per frame.
		cGotoCheckpoint=(int)(60*g.respawnDelay);
		if(!string.IsNullOrEmpty(Game.multiplayerMode)&&!isPlayer)
		{
			// In multiplayer, AI and remote cars respawn on the next frame but stay parked out of
			// sight for 120 frames.
			cGotoCheckpoint=1;
			cHideMe=120;
			MonoBehaviour.print("HIDE enemy Car");
		}
		UnityEngine.Object.Instantiate(fx_explode, tf.position,Quaternion.identity);
		//ignore this for Garage mode
		if (blastObjs!=null&&blastObjs.Length!=0&&(carTypeNum>0))
		{
			foreach (GameObject original in blastObjs)
			{
				// Debris appears about 2 units around a point 1 unit above the car. It is pushed
				// outward at 900 per unit of offset plus a random 1000, and keeps the car's
				// velocity.
				GameObject blastObj = (GameObject)Instantiate(original, tf.position + new Vector3(0, 1, 0) + UnityEngine.Random.onUnitSphere * 2, Quaternion.identity);
				blastObj.rigidbody.AddForce((blastObj.transform.position - this.transform.position) * 900);
				blastObj.rigidbody.AddForce(UnityEngine.Random.onUnitSphere * 1000);
				blastObj.rigidbody.velocity=blastObj.rigidbody.velocity+rb.velocity;
			}
		}
		if (wheelObjs!=null&&wheelObjs.Length!=0&&(carTypeNum>0)&&isUnderWater==0)
		{
			foreach (GameObject wheelObj in wheelObjs)
			{
				Rigidbody rigidbody = ((Rigidbody)Instantiate(BlastTire, wheelObj.transform.position + new Vector3(0, 1, 0), Quaternion.identity));
				rigidbody.AddForce((rigidbody.transform.position - this.transform.position) * 900);
				rigidbody.AddForce(UnityEngine.Random.onUnitSphere * 1000);
				rigidbody.velocity=rigidbody.velocity+rb.velocity;
			}
		}
		setVisible(false);
		if (Game.multiplayerMode == "arena" && flagAttached!=null)
		{
			flagAttached.drop();
			flagAttached = null;
			killedHoldingFlag = true;
		}
	}
	/// <summary>
	/// Shows or hides the health bar, gun and tire models. Turbo dust is only ever hidden here;
	/// Update turns it back on.
	/// </summary>
	public virtual void setVisible ( bool @bool ) 
	{
		if(healthBar != null)showChildren(healthBar,@bool);
		if ( carTypeNum > 0 ) 
		{
			if(gun!=null)gun.gameObject.active=@bool;
			if(TurboDust!=null&&!@bool)showChildren(TurboDust, false);
			//no wheels for enemy pickup
			if (wheels!=null&&wheels.Length!=0)
			{
				foreach (Wheel wheel in wheels)
				{
					wheel.tireGraphic.gameObject.active = @bool;
				}
			}
		}
	}
	/// <summary>
	/// Restores health and turbo to full and makes the car visible and active again. It does not
	/// move the car; gotoCheckpoint does that.
	/// </summary>
	public virtual void revive (  ) 
	{
		setVisible(true);
		isActive=true;
		killedHoldingFlag=false;
		health=100;
		turboJuice=100;
		if(healthBar!=null)showChildren(healthBar,false);
		if(carTypeNum==0)SendMessage("revivePlayer");
	}
	/// <summary>
	/// Tries respawn1, respawn2 and onward until a name is missing or 999 is reached. It takes the
	/// first point other than the previous one that lies between 100 and 3000 units away, and falls
	/// back to resetToTrack when none fits.
	/// </summary>
	public virtual void gotoCheckpoint (  ) 
	{
		MonoBehaviour.print("gotoCheckpoint");
		cGotoCheckpoint=0;
		if(carTypeNum==0)return;
		rb.velocity = Vector3.zero;
		rb.angularVelocity = Vector3.zero;
		if (GameObject.Find("respawn1"))
		{
			int index = 1;
			while (true)
			{
				if (index >= 999)
				{
					break;
				}
				GameObject respawnObj = GameObject.Find("respawn" + index);
				if (respawnObj)
				{
					if (respawnObj != prevRespawnObj)
					{
						float dist = Vector3.Distance(tf.position, respawnObj.transform.position);
						// For example, respawn1 at 50 units is too close and skipped, and respawn2
						// at 400 is taken.
						if (dist > 100 && dist < 3000)
						{
							cStuckframes = 0;
							tf.position = respawnObj.transform.position;
							prevRespawnObj = respawnObj;
							if(isPlayer)moveCamToCar();
							return;
						}
					}
					index++;
				}
				else
				{
					break;
				}
			}
		}
		MonoBehaviour.print("gotoCheckpoint: RESET TO TRACK");
		resetToTrack();
	}
	/// <summary>
	/// Places the main camera 10 units behind and 5 above the car, looking at a point 2 above it.
	/// </summary>
	public virtual void moveCamToCar (  ) 
	{
		Camera.main.transform.position = this.tf.position - this.tf.forward * 10 + new Vector3(0, 5, 0);
		Camera.main.transform.LookAt(this.tf.position + Vector3.up * 2);
	}
	/// <summary>
	/// Stops the car and puts it back on the track. In a race it goes to a dry path point behind
	/// its position; otherwise it goes to startTrans. Jets are placed 60 units higher.
	/// </summary>
	public virtual void resetToTrack (  ) 
	{
		if (rb)
		{
			rb.velocity = Vector3.zero;
			rb.angularVelocity = Vector3.zero;
		}
		cStuckframes = 0;
		if (Game.multiplayerMode != "arena" && !dbMode && Game.paths != null && Game.paths.points.length != 0) 
		{
			// Every type steps back five path points, clamped at 0. Only cars then search further
			// back for dry ground.
			pCurPathNum -= 5;
			if (pCurPathNum < 0) pCurPathNum = 0;
			
			if(type=="car")
			{
				MonoBehaviour.print("resetToTrack():Car");
				int dryPointCount = 0;
				int tries = 1;
				// Walks back one point at a time, casting down from 10 above each. It stops after
				// 11 dry hits in a row (ground more than 1 above the water) or at index 1. From 35
				// with all points dry, it stops at 24. This needs g.water.
				while (tries < 1000)
				{
					pCurPathNum--;
					if (pCurPathNum < 1)
					{
						pCurPathNum = 1;
						break;
					}
					RaycastHit hitInfo = default(RaycastHit);
					if (Physics.Raycast(((Point)Game.paths.points[pCurPathNum]).position + new Vector3(0, 10, 0), -Vector3.up, out hitInfo))
					{
						if (hitInfo.point.y > g.water.transform.position.y + 1)
						{
							dryPointCount++;
							if (dryPointCount > 10)
							{
								break;
							}
						}
						else
						{
							dryPointCount = 0;
						}
					}
					tries++;
				}
			}
			
			tf.position = ((Point)Game.paths.points[pCurPathNum]).position+new Vector3(0,2,0);
			tf.rotation = ((Point)Game.paths.points[pCurPathNum]).rotation;
			MonoBehaviour.print("pCurPathNum:"+pCurPathNum);
		}
		else 
		{
			tf.position = startTrans.position;
			tf.rotation = startTrans.rotation;
			MonoBehaviour.print("resetToTrack() to START TRANS:"+tf.position);
		}
		if (isPlayer) Camera.main.transform.position = this.tf.position - this.tf.forward * 10 + new Vector3(0, 5, 0);
		if (this.type == "jet")
		{
			Vector3 position = tf.position;
			position.y = tf.position.y + 60f;
			tf.position = position;
		}
	}
	//****************************************************************************************************
	//************UPDATE: GET INPUT +++++++++++++
	//***************************************************
	public virtual void Update (  ) 
	{
		// Stays 0 for the player. The AI turbo check reads the bearing the AI computes later in
		// this frame.
		float goalAngle = 0;
		float turboMeterZV2 = 5f;
		// Every physical vehicle copies the player's in-car state each frame.
		if (carTypeNum>0&&g!=null) isInCar=g.player.isInCar;
		if (Application.loadedLevelName == "Garage")UpdateWheelGraphics(Vector3.zero);
		else
		{
			if (g == null)
			{
				return;
			}
			if (!(g.mode=="pan"||g.mode=="init"||g.paused||!isInCar))
			{
				// The countdown pins the car in place unless free roam is on.
				if (g.mode == "countdown"&&!countdownFreeroamActive)
				{
					if (type == "car")
					{
						rb.velocity = Vector3.zero;
						rb.angularVelocity = Vector3.zero;
					}
					return;
				}
                if (cHideMe != 0)
                {
                    // With deltaTime under 1, (int)(120 - 0.016) is 119, so this counts frames.
                    this.cHideMe = (int)(cHideMe - Time.deltaTime);
                    if(cHideMe<=0)cHideMe=0;
					else
					{
						Vector3 hiddenPos = tf.position;
						hiddenPos.y = 999999;
						tf.position = hiddenPos;
						return;
					}
                }
				//***************************************************
				//++++++++ IF OBJ IS INACTIVE - WAIT FOR RESPAWN +++++++
				//***************************************************
				if (!isActive)
				{
					if (cGotoCheckpoint != 0)
					{
						cGotoCheckpoint = (int)(cGotoCheckpoint - Time.deltaTime);
						if (cGotoCheckpoint <= 0)
						{
							cGotoCheckpoint = 0;
							// revive runs first so the car is active and visible before
							// gotoCheckpoint moves it.
							revive();
							gotoCheckpoint();
						}
					}
				}
				else
				{
					//auto-heal
					addHealth(healthRegenRate * Time.deltaTime);
					if(Game.multiplayerMode!="arena"&&!dbMode&&g.mode=="race")
					{
						updatePathPos();
					}
					if(isPlayer)
					{
						if(Input.anyKey)timeOfLastActivity=Time.time;
						// Frozen vehicles and carTypeNum 0 take no driving input.
						if(cFreezeMode!=0||carTypeNum==0)
						{
							pressingTurbo=false;
							turboActive=false;
							throttle = 0;
							steer = 0;
						}
						else
						{
							throttle = 0;
							if(Input.GetKey("w") || Input.GetKey(KeyCode.UpArrow) )
							{
								throttle = 1;
							}
							else if(Input.GetKey("s") || Input.GetKey(KeyCode.DownArrow) )
							{
								throttle = -1;
							}
							// "s" both reverses throttle here and engages the handbrake in
							// CheckHandbrake.
							CheckHandbrake();
							if (Input.GetKeyDown("r"))
							{
								if(!string.IsNullOrEmpty(Game.multiplayerMode))
								{
									// Multiplayer resets have a 10-second cooldown. After 4.3
									// seconds the message shows CeilToInt(5.7) = 6 seconds left.
									float secsSinceSuicide=Time.time-prevSuicideTime;
									if(secsSinceSuicide>10)
									{
										// Starts a 3-second countdown that FixedUpdate turns into
										// self-destruction.
										cCommitingSuicide=3;
										g.inform("..RESETING..");
										prevSuicideTime=Time.time;
									}
									else
									{
										g.inform("[You cannot Reset for "+Mathf.CeilToInt(10-secsSinceSuicide)+" seconds]");
									}
								}
								else resetToTrack();
							}
							if(type=="car"||type=="boat")
							{
								// A jump needs the lock to have run out and at least two wheels
								// grounded.
								if(cJumpLock==0 && wheelsOnGround >= 2 && Input.GetKey(KeyCode.Space) && jumpEnabled)
								{
									jump();
								}
							}
							else if(type=="jet")
							{
								if(Input.GetKey(KeyCode.Space) && jumpEnabled)
								{
									// Jets climb with Space and sink with "c" at 25 units/s².
									rb.velocity+=(tf.up* 25 * Time.deltaTime);
								}
								if(Input.GetKey("c"))
								{
									rb.velocity-=(tf.up* 25 * Time.deltaTime);
								}
							}
						}
					}
					else if(string.IsNullOrEmpty(Game.multiplayerMode) && Game.paths.points.length!=0)
					{
						// AI driving: steer toward the goal point, with throttle set by turn
						// sharpness, by the path gap to the player, and by unlock level.
						Point pCurPoint = Game.paths.points[pGoalPathNum] as Point;
						Vector3 relativePoint = tf.InverseTransformPoint(pCurPoint.position);
						
						// Bearing to the goal divided by π, so -1 to 1. A point 45 degrees to the
						// right gives 0.25.
						goalAngle = Mathf.Atan2(relativePoint.x, relativePoint.z) / Mathf.PI;
						
						steer = goalAngle * enemySteerCoef;
						throttleCoef = enemySpeedCoef - Mathf.Abs(goalAngle * enemySlowTurnsCoef);
						int pathDist=0;
						if(pCurLap==g.player.pCurLap)
						{
							// Positive when this car is ahead of the player on the same lap, for
							// example 10 gives a throttle factor of 0.9, and -10 gives 1.1.
							pathDist=pCurPathNum+1-g.player.pCurPathNum;
							if(g.player.cFreezeMode==0)
							{
								throttleCoef*=(1-pathDist*0.01f);
								//enemy far behind the player catches up
								if(pathDist<-(10-g.unlockLevel) && pCurPathNum+1<pGoalPathNum)
								{
									pCurPathNum++;
									tf.position = ((Point)Game.paths.points[pGoalPathNum]).position;
									MonoBehaviour.print("UPDATE enemy path!");
									updatePathPos();
								}
							}
						}
						
						//raises difficulty
						float difficulty=g.unlockLevel*0.05f;
						if(difficulty>0.25f)difficulty=0.25f;
						throttleCoef*=1+difficulty;
						
						// The clamp comes after every factor, so the final range is 0.8-1.2. Boats
						// then get a further 2 + 0.04 × unlockLevel.
						if(throttleCoef<0.8f)throttleCoef=0.8f;
						else if(throttleCoef>1.2f)throttleCoef=1.2f;
						if(type=="boat") throttleCoef*=2+g.unlockLevel*0.04f;
						throttle = 1f;
					}
					if(enemyIsFinished)
					{
						throttle=0;
						steer=0;
						// A finished AI car holds its handbrake, since CheckHandbrake runs only
						// for the player.
						handbrake=true;
						turboActive=false;
					}
					else
					{
						// The turbo request comes from shift for the player (or "w" for jets,
						// which ignores turboEnabled). The AI asks only when at least 2 wheels are
						// grounded and the bearing is under 0.02 (about 3.6 degrees). Multiplayer
						// remote cars use muTurboActive.
						bool activateTurbo = false;
						if(isPlayer==true)
						{
							if(type=="jet")
							{
								if(Input.GetKey("w"))activateTurbo = true;
							}
							else if(Input.GetKey("left shift")||Input.GetKey("right shift"))
							{
								if(turboEnabled)
									activateTurbo = true;
							}
						}
						else if(string.IsNullOrEmpty(Game.multiplayerMode))
						{
							if(wheelsOnGround>=2&&!(Mathf.Abs(goalAngle)>=0.02f)) activateTurbo=true;
						}
						else activateTurbo=muTurboActive;
						if(cFreezeMode!=0) activateTurbo=false;
						if (activateTurbo) 
						{
							if (turboJuice > 0)
							{
								//decrease turbo juice
								if(turboActive)
								{
									turboJuice-=Time.deltaTime*turboJuiceBurnRate;
								}
								if(turboJuice<0)
								{
									turboJuice=0;
									if(turboActive)
									{
										sndBoost.Stop();
										sndBoost.PlayOneShot(snd_ThrustPowerdown);
									}
								}
							}
							// Starting needs more than 20 juice, while running turbo can drain to
							// 0. With a burn rate of 30 a full tank lasts about 3.3 s. At a
							// recharge rate of 5 it takes 4 s to get back from 0 to 20.
							if(!turboActive && turboJuice>20)
							{
								sndBoost.Stop();
								sndBoost.PlayOneShot(snd_Boost);
								pressingTurbo=true;
								turboActive=true;
							}
							pressingTurbo=true;
						}
						else 
						{
							if(pressingTurbo && turboActive)
							{
								turboActive = false;
								sndBoost.Stop();
								sndBoost.PlayOneShot(snd_ThrustPowerdown);
							}
							turboActive = false;
						}
						//increase turbo juice
						if(!turboActive && turboJuice<100)
						{
							turboJuice+=Time.deltaTime*turboJuiceRechargeRate;
						}
						if(turboJuice<=0)turboActive=false;
						if (isPlayer&&turboMeter != null)
						{
							//update turbo meter
							if(Game.speedometerVers==2)
							{
								turboMeterZ=(int)turboMeterZV2;
								Vector3 localPosition = this.turboMeter.transform.localPosition;
								localPosition.z = turboMeterZ - turboJuice / 100 * turboMeterZ;
								turboMeter.transform.localPosition=localPosition;
								localPosition = turboMeter.transform.localPosition;
								localPosition.z = turboMeter.transform.localPosition.z - 2.25f;
								turboMeter.transform.localPosition=localPosition;
							}
							else
							{
								Vector3 localPosition = this.turboMeter.transform.localPosition;
								localPosition.z = turboMeterZ - turboJuice / 100 * turboMeterZ;
								turboMeter.transform.localPosition=localPosition;
							}
						}
						// Turbo forces full forward throttle.
						if(turboActive==true)throttle=1;
						if(TurboDust!=null)
						{
							if(turboActive)showChildren(TurboDust,true);
							else showChildren(TurboDust,false);
						}
						//CHECK CAR STUCK
						if(string.IsNullOrEmpty(Game.multiplayerMode) && pcPathsMetCurLap>3)
						{
							if(throttle!=0 && rb.velocity.magnitude<3)
							{
								cStuckframes++;
								if(cStuckframes>30)
								{
									MonoBehaviour.print("STUCK");
									cStuckframes=0;
									resetToTrack();
								}
							}
							else cStuckframes=0;
						}
						
						//flip check
						if(tf.localEulerAngles.z > 80 && tf.localEulerAngles.z < 280)
						{
							resetTimer+=Time.deltaTime;
						}
						else
						{
							resetTimer = 0;
						}
						if(resetTimer > resetTime)
						{
							FlipCar();
						}
						
						// Optimised, distant cars skip wheel and wake graphics.
						if(!optimized)
						{
							if(type != "boat")
							{
								if(carTypeNum>0)
									UpdateWheelGraphics(relativeVelocity);
							}
							else
							{
								UpdateBoatGraphics(relativeVelocity);
							}
						}
						// Drowning needs the camera to be underwater and the car more than 5 below
						// waterY. Cars and jets that are not network cars lose waterDmg per
						// second, so the default 30 drowns a full car in about 3.3 s.
						if(g.cam!=null && g.cam.isUnderwater && tf.position.y<waterY-5)
						{
							isUnderWater++;
							if(isUnderWater==1)
							{
								//play sound splash
								snd.PlayOneShot(snd_Splash);
								if(fx_splash!=null){UnityEngine.Object.Instantiate(fx_splash, tf.position,Quaternion.identity);}
							}
							if(type=="car"||type=="jet")
							{
								if(!isNetEnemy)
								{
									addHealth(-waterDmg*Time.deltaTime);
									if(health<=0) selfDestruct("Drowned!");
								}
							}
							// Returning early skips the reset below, so the counter keeps rising
							// while submerged and the splash plays only once.
							return;
						}
						isUnderWater=0;
					}
				}
			}
		}
	}
	/// <summary>
	/// While the bar is shown, keeps its green height in step with health and its length at
	/// 1/armorCoef (armorCoef 0.65 gives 1.54). It hides the bar when the countdown reaches zero.
	/// </summary>
	public virtual void LateUpdate (  ) 
	{
		if(cShowHealth!=0)
		{
			//update green bar scale
			Vector3 localScale = healthBarGreenTF.localScale;
			localScale.y = health*0.01f;
			healthBarGreenTF.localScale=localScale;
			//update bar length
			{
				Vector3 barScale = healthBar.transform.localScale;
				barScale.z = 1/armorCoef;
				healthBar.transform.localScale=barScale;
			}
			if(--cShowHealth==0 && healthBar!=null) showChildren(healthBar,false);
		}
	}
	/// <summary>
	/// Deals 100 damage through addHealth, so frozen, inactive or finished cars are not affected. A
	/// multiplayer player car with a NetCar component also passes the message on.
	/// </summary>
	public virtual void selfDestruct ( object msg ) 
	{
		addHealth(-100);
		if(isPlayer&&!string.IsNullOrEmpty(Game.multiplayerMode)&&carTypeNum>0 && (this.GetComponent("NetCar")))
			gameObject.SendMessage("netSelfDestruct",msg);
	}
	//*************************************
	//++++++ PHYSICS TICK +++++++
	//********************************************************
	public virtual void FixedUpdate (  ) 
	{
		if(g==null || !Camera.main ||g.paused) return;
		if(Camera.main.transform.InverseTransformPoint(tf.position).z>0)isInFront=true;
		else isInFront=false;
		distToCam=Vector3.Distance(tf.position,Camera.main.transform.position);
		if (carTypeNum<1) return;
		//optimize back/side cars
		if(!isPlayer)
		{
			// An AI car behind the camera or farther than Game.playerOptimizeDist shows its proxy
			// and stops colliding and falling until it is back in view.
			if(!isInFront || distToCam > Game.playerOptimizeDist )
			{
				if(!optimized)
				{
					optimized=true;
					showChildren(proxyVis,true);
					showChildren(carVis,false);
					rb.detectCollisions=false;
					rb.useGravity=false;
				}
			}
			else if(optimized)
			{
				showChildren(proxyVis,false);
				showChildren(carVis,true);
				optimized=false;
				rb.detectCollisions=true;
				rb.useGravity=true;
			}
		}
		secsSinceKilled+=Time.deltaTime;
		relativeVelocity = tf.InverseTransformDirection(rb.velocity);
		if (isUnderWater!=0)
		{
			if (type == "car")
			{
				// Water damping per tick: cars keep 93% of their motion and tanks 98%.
				rb.velocity = rb.velocity * 0.93f;
				rb.angularVelocity = rb.angularVelocity * 0.93f;
			}
			else if (type == "tank")
			{
				rb.velocity = rb.velocity * 0.98f;
				rb.angularVelocity = rb.angularVelocity * 0.98f;
			}
		}
		if (!(tf.position.y < waterY))isOnWater = 0; else isOnWater++;
		if (!isActive)
		{
			rb.velocity = rb.velocity * 0.97f;
			Vector3 velocity = rb.velocity;
			velocity.y = rb.velocity.y * 0.96f;
			rb.velocity = velocity;
		}
		else if (g.mode == "countdown" && !g.player.countdownFreeroamActive || g.mode == "pan")
		{
			Vector3 velocity = rb.velocity;
			velocity.x = 0;
			velocity.z = 0;
			rb.velocity = velocity;
		}
		else
		{
			if (cResetToTrackLock != 0)
			{
				cResetToTrackLock--;
				MonoBehaviour.print("cResetToTrackLock=" + cResetToTrackLock);
			}
			switch (type)
			{
				case "car":
				{
					// Idle braking with more than 2 wheels grounded and under 10 units/s: speed is
					// scaled by 0.8 + 0.02 × speed, so 5 becomes 4.5. Below 2 the car stops and
					// its spin halves.
					if(throttle==0 && steer==0)
					{
						if(wheelsOnGround>2)
						if(rb.velocity.magnitude<10)
						{
							float slowdown = 0.8f + rb.velocity.magnitude*0.02f;
							rb.velocity=rb.velocity*slowdown;
							if(rb.velocity.magnitude<2)
							{
								rb.velocity=rb.velocity*0;
								rb.angularVelocity=rb.angularVelocity*0.5f;
							}
						}
					}
					// Drive is possible when any wheel is grounded, and steering is left on even
					// when airborne.
					canDrive = false;
					canSteer = true;
					wheelsOnGround=0;
					foreach (Wheel wheel in wheels)
					{
						if (wheel.collider.isGrounded)
						{
							canDrive = true;
							wheelsOnGround++;
						}
					}
					break;
				}
				case "jet":
				{
					canDrive = true;
					canSteer = true;
					// Jets lose 70% of their spin each tick and get an extra downward push of 3 ×
					// mass.
					rb.angularVelocity = rb.angularVelocity * 0.3f;
					rb.AddForce(Vector3.down * rb.mass * 3);
					if(isPlayer)
					{
						Vector3 mousePos=Input.mousePosition;
						mousePos.x=Mathf.Clamp(mousePos.x, 0f, Screen.width);
						mousePos.y=Mathf.Clamp(mousePos.y, 0f, Screen.height);
						float turnSpeed=2f;
						// The player jet turns toward a point 1000 units along the mouse ray and
						// 80 higher. The bank is 0.2 degrees per pixel from screen centre, clamped
						// to ±75, so 200 px right gives -40.
						Vector3 lookToPos=Camera.main.ScreenPointToRay(mousePos).GetPoint(1000)+new Vector3(0,80,0);
						Quaternion dir=Quaternion.LookRotation(lookToPos-tf.position);
						//bank the jet towards the mouse
						float bankAngle=-(mousePos.x-(Screen.width/2))*0.2f;
						bankAngle=Mathf.Clamp(bankAngle,-75f,75f);
						Vector3 dirEuler=dir.eulerAngles;
						dirEuler.z=bankAngle;
						dir.eulerAngles=dirEuler;
						tf.rotation=Quaternion.Slerp(tf.rotation, dir, turnSpeed* Time.deltaTime);
						if(gun.isPanning) 
						{
							// This clamps the raw quaternion x component, not an angle, to [-0.3,
							// 0.2].
							float pitch=Mathf.Clamp(tf.rotation.x,-0.3f,0.2f);
							Quaternion refRot=tf.rotation;
							refRot.x=pitch;
							tf.rotation=refRot;
						}
					}
					break;
				}
			}
			// Runs for every vehicle type before throttle, so the thrust uses this tick's power.
			CalculateEnginePower(relativeVelocity);
			//if obj is not in player mode
			if (!isInCar)
			{
				canDrive = false;
				canSteer = false;
				throttle = 0;
				steer = 0;
				rb.velocity = rb.velocity * 0.98f;
			}
			else
			{
				// Boats get throttle but no steering call here.
				ApplyThrottle(canDrive, relativeVelocity);
				if (type == "car" || type == "tank" || type == "jet")
				{
					ApplySteering(canSteer, relativeVelocity);
					// Drag applies only with more than one wheel grounded, and the handbrake keeps
					// slightly more speed (0.985) than free rolling (0.98).
					if(wheelsOnGround>1)
					if(handbrake==false)
					{
						rb.velocity = rb.velocity * 0.98f;
					}
					else
					{
						rb.velocity = rb.velocity * 0.985f;
					}
				}
			}
			if(isPlayer)
			{
				if(cCommitingSuicide>0)
				{
					cCommitingSuicide-=Time.deltaTime;
					// The self-reset drains 1 health per tick while above 2, and selfDestruct ends
					// it when the 3 seconds run out.
					if(health>2)addHealth(-1);
					if(cCommitingSuicide<0)
					{
						selfDestruct("Commited Suicide!");
						cCommitingSuicide=0;
					}
				}
			}
			if(cJumpLock!=0)cJumpLock--;
			if (rb.angularVelocity.magnitude > maxAngVel) rb.angularVelocity = rb.angularVelocity * 0.5f;
		}
	}
	/// <summary>
	/// Adds pJumpForce to vertical speed and locks jumping for 50 ticks. Cars lose 80% of their
	/// spin, and boats cap upward speed at pJumpForce.
	/// </summary>
	public virtual void jump (  ) 
	{
		cJumpLock=50;
		snd.PlayOneShot(snd_Jump, 0.4f);
		Vector3 velocity=rb.velocity;
		velocity.y = rb.velocity.y + pJumpForce;
		rb.velocity=velocity;
		if(type=="car")rb.angularVelocity=rb.angularVelocity*0.2f;
		if(type=="boat")
		{
			if(rb.velocity.y>pJumpForce)
			{
				velocity = rb.velocity;
				velocity.y = pJumpForce;
				rb.velocity=velocity;
			}
		}
	}
	/// <summary>
	/// "x", "s" or freeze mode holds the handbrake. Going on halves lateral drag, lights the tail
	/// lights and softens sideways grip to 0.5. Going off restores grip and starts a drag ramp as
	/// long as the hold, capped at 5 s.
	/// </summary>
	public virtual void CheckHandbrake (  ) 
	{
		if (Input.GetKey("x") || Input.GetKey("s")||(cFreezeMode!=0))
		{
			if (handbrake == false)
			{
				handbrake = true;
				//FORWARD SKIDDING
				handbrakeTime = Time.time;
				dragMultiplier.x = initialDragMultiplierX * handbrakeXDragFactor;
				if (TailLightL != null)
				{
					TailLightL.enabled = true;
					TailLightR.enabled = true;
				}
				wfc.stiffness = 0.5f;
				// Braking with "s" alone also trims 2% of speed once.
				if ((!Input.GetKey("x"))&&rb)
					rb.velocity = rb.velocity * 0.98f;
				foreach (Wheel wheel in wheels)
				{
					wheel.collider.sidewaysFriction = wfc;
				}
			} 
		}
		else if (handbrake)
		{
			handbrake = false;
			if (TailLightL != null)
			{
				TailLightL.enabled = false;
				TailLightR.enabled = false;
			}
			StartCoroutine(StopHandbraking(Mathf.Min(5, Time.time - handbrakeTime)));
			wfc.stiffness = stiffness;
			foreach (Wheel wheel in wheels)
			{
				wheel.collider.sidewaysFriction = wfc;
			}
		}
	}
	/// <summary>
	/// Raises dragMultiplier.x back to its initial value linearly over the given seconds. A gap of
	/// 5 over 2 s rises 2.5 per second. Whichever condition ends the loop, the value is then set
	/// exactly.
	/// </summary>
	public virtual IEnumerator StopHandbraking ( float  seconds ) 
	{
		float diff = initialDragMultiplierX - dragMultiplier.x;
		handbrakeTimer = 1f;
		while (dragMultiplier.x<initialDragMultiplierX&&!handbrake)
		{
			dragMultiplier.x += diff * (Time.deltaTime / seconds);
			handbrakeTimer -= Time.deltaTime / seconds;
			yield return null;
		}
		dragMultiplier.x = initialDragMultiplierX;
		handbrakeTimer = 0;
	}
	public virtual void FlipCar (  )
	{
		// LookRotation with the default world up keeps the heading and drops the roll. Tanks are
		// lifted 2.5 units in total, other vehicles 0.5.
		tf.rotation = Quaternion.LookRotation(tf.forward);
		tf.position+=Vector3.up * 0.5f;
		if(type=="tank")tf.position+=Vector3.up * 2;
		rb.angularVelocity=rb.angularVelocity*0.8f;
		resetTimer=0;
		currentEnginePower=0;
	}
	//
	// Update the wheel graphics according to the physically interacting collider
	//
	public virtual void UpdateWheelGraphics ( Vector3 relativeVelocity )
	{
		wheelCount=-1;
		foreach (Wheel wheel in wheels)
		{
			wheelCount+=1;
			if(type=="tank"&&wheelCount>1) return;
			WheelCollider collider = wheel.collider;
			WheelHit hit = default(WheelHit);
			if (collider.GetGroundHit(out hit))
			{
				if(type!="tank")
				{
					// Puts the model one wheelRadius above the contact point along the collider's
					// up axis.
					wheel.wheelGraphic.localPosition = collider.transform.up * (wheelRadius + collider.transform.InverseTransformPoint(hit.point).y);
				}
				wheel.wheelVelo = rb.GetPointVelocity(hit.point);
				wheel.groundSpeed = wheel.wheelGraphic.InverseTransformDirection(wheel.wheelVelo);
				// Skid effects run only when skidmarks is set and the camera is within 300.
				if (skidmarks && distToCam<300)
				{
					// Samples once 0.02 s has built up for this wheel, or at once when no mark
					// trail is running.
					if (!(skidmarkTime[(int)wheelCount] < 0.02f) || wheel.lastSkidmark == -1)
					{
						///////////////////////
						/////////GRAPHICS SKID MARKS////////
						/////////////////////////
						float skidTime = ((skidmarkTime[(int)wheelCount] != 0) ? skidmarkTime[(int)wheelCount] : Time.deltaTime);
						skidmarkTime[(int)wheelCount] = 0;
						// Only the drive wheels skid under the handbrake, at 0.3 × their speed.
						float handbrakeSkid = ((!handbrake || !wheel.driveWheel) ? 0 : (wheel.wheelVelo.magnitude * 0.3f));
						// Lateral wheel speed beyond skidThresh. With the default 20, a lateral
						// speed of 26 gives 6.
						float sideSlip = Mathf.Abs(wheel.groundSpeed.x) - skidThresh;
						Vector3 velocity = tf.TransformDirection(skidSmoke.localVelocity) + skidSmoke.worldVelocity;
						// Throttle smoke fires on frames divisible by 1 + floor(speed / 10), so a
						// wheel at 25 emits every third frame.
						if (throttle != 0 && g.cframe % (1 + Mathf.FloorToInt(wheel.wheelVelo.magnitude * 0.1f)) == 0)
						{
							skidSmoke.Emit(hit.point + new Vector3(UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f)), velocity + wheel.wheelVelo * 0.05f, UnityEngine.Random.Range(skidSmoke.minSize, skidSmoke.maxSize) * Mathf.Clamp(sideSlip * 0.1f, 0.5f, 1f), UnityEngine.Random.Range(skidSmoke.minEnergy, skidSmoke.maxEnergy), Color.white);
						}
						
						// skidThresh / 3 is integer division, so 20 gives 6. With no slip and a
						// weak handbrake skid, the mark trail breaks.
						if (sideSlip <= 0 && handbrakeSkid <= skidThresh / 3)
						{
							wheel.lastSkidmark = -1;
						}
						else
						{
							if (wheel.lastSkidmark != -1)
							{
								float emission = UnityEngine.Random.Range(skidSmoke.minEmission, skidSmoke.maxEmission);
								// Fills the gap since the last emit with evenly placed puffs. The
								// count is the difference of the rounded-up emission totals at the
								// two times.
								float lastParticleCount = wheel.lastEmitTime * emission;
								float currentParticleCount = Time.time * emission;
								int noOfParticles = Mathf.CeilToInt(currentParticleCount) - Mathf.CeilToInt(lastParticleCount);
								int lastParticle = Mathf.CeilToInt(lastParticleCount);
								for (int j = 0; j <= noOfParticles; j++)
								{
									float value = Mathf.InverseLerp(lastParticleCount, currentParticleCount, lastParticle + j);
									skidSmoke.Emit(Vector3.Lerp(wheel.lastEmitPosition, hit.point, value) + new Vector3(UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f)), velocity + wheel.wheelVelo * 0.05f, UnityEngine.Random.Range(skidSmoke.minSize, skidSmoke.maxSize) * Mathf.Clamp(sideSlip * 0.1f, 0.5f, 1f), UnityEngine.Random.Range(skidSmoke.minEnergy, skidSmoke.maxEnergy), Color.white);
								}
							}
							else
							{
								skidSmoke.Emit(hit.point + new Vector3(UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f)), velocity + wheel.wheelVelo * 0.05f, UnityEngine.Random.Range(skidSmoke.minSize, skidSmoke.maxSize) * Mathf.Clamp(sideSlip * 0.1f, 0.5f, 1f), UnityEngine.Random.Range(skidSmoke.minEnergy, skidSmoke.maxEnergy), Color.white);
							}
							// Marks and the skid sound need slip above skidmarksThresh, so a
							// lateral speed over 35 with the defaults.
							if (sideSlip > skidmarksThresh)
							{
								if(isPlayer)sound.Skid(Mathf.Clamp01(sideSlip * 0.05f));
								if (!(optimized))
								{
									if (!(Vector3.Distance(hit.point, wheel.lastEmitPosition) <= skidmarks.minDistance))
									{
										wheel.lastEmitPosition = hit.point;
										wheel.lastEmitTime = Time.time;
										//stop skidmarks from getting stuck in the air when landing
										wheel.lastSkidmark = skidmarks.AddSkidMark(hit.point + rb.velocity*skidTime, hit.normal, (sideSlip * 0.1f + handbrakeSkid) * Mathf.Clamp01(hit.force / collider.suspensionSpring.spring), wheel.lastSkidmark);
									}
								}
							}
						}
					}
					else
					{
						skidmarkTime[(int)wheelCount] += Time.deltaTime;
					}
				}
			}
			else
			{
				if(type!="tank")
				{
					// An airborne wheel model hangs suspensionRange below its collider.
					Vector3 position = collider.transform.position + -collider.transform.up * suspensionRange;
					wheel.wheelGraphic.position = position;
				}	
				// An airborne steer wheel's spin decays by 10% per frame. The others are scaled by
				// 0.9 × (1 - throttle): they stop at once under full forward throttle and spin up
				// by 80% per frame under full reverse.
				if (wheel.steerWheel) wheel.wheelVelo *= 0.9f; else wheel.wheelVelo *= 0.9f * (1 - throttle);
				if (skidmarks) wheel.lastSkidmark = -1;
			}
			if (wheel.steerWheel)
			{
				Vector3 eulerAngles = wheel.wheelGraphic.parent.localEulerAngles;
				// The steer column turns by steer × maximumTurn, so full steer with the default
				// gives 15 degrees.
				eulerAngles.y = steer * maximumTurn;
				wheel.wheelGraphic.parent.localEulerAngles = eulerAngles;
				// Spin is ground speed over radius in degrees: 10 units/s on a 0.4 radius is 25
				// rad/s, about 1432 degrees/s.
				wheel.tireGraphic.Rotate(Vector3.right * (wheel.groundSpeed.z / wheelRadius) * Time.deltaTime * Mathf.Rad2Deg);
			}
			else if (!handbrake && wheel.driveWheel)
			{
				wheel.tireGraphic.Rotate(Vector3.right * (wheel.groundSpeed.z / wheelRadius) * Time.deltaTime * Mathf.Rad2Deg);
			}
		}
	}
	//
	// Update the boat
	//
	public virtual void UpdateBoatGraphics ( Vector3 relativeVelocity )
	{
		if(Vector3.Distance(prevWakeSegPos, tf.position) > 2+UnityEngine.Random.Range(1f,3f))
		{
			WakeSeg segment = ((WakeSeg)Instantiate(wakeSeg, tf.position,tf.rotation));
			segment.setParent(this);
			//snap to waterY
			Vector3 segmentPos = segment.transform.position;
			segmentPos.y = g.water.transform.position.y + 0.2f;
			segment.transform.position=segmentPos;
			//zero out x,z
			Quaternion localRotation=segment.transform.localRotation;
			localRotation.x=0;
			segment.transform.localRotation=localRotation;
			localRotation=segment.transform.localRotation;
			localRotation.z=0;
			segment.transform.localRotation=localRotation;
			prevWakeSegPos = tf.position;
		}
		//WAKESPRAY
		Vector3 localVelo=tf.InverseTransformDirection(rb.velocity);
		float sprayAmount;
		{
			//right
			sprayAmount = Mathf.Abs(localVelo.z) * 0.1f + localVelo.x * 1.2f;
			Vector3 localVelocity = wakeSprayR.particleEmitter.localVelocity;
			localVelocity.x = Mathf.Clamp(sprayAmount, 0, 100);
			wakeSprayR.particleEmitter.localVelocity=localVelocity;
			
			Vector3 worldVelocity = wakeSprayR.particleEmitter.worldVelocity;
			worldVelocity.y = -Mathf.Abs(localVelo.x) * 0.2f;
			wakeSprayR.particleEmitter.worldVelocity=worldVelocity;
			
			localVelocity = wakeSprayR.particleEmitter.localVelocity;
			localVelocity.z = localVelo.z * 0.5f;
			wakeSprayR.particleEmitter.localVelocity=localVelocity;
			// Off the water the spray shrinks 2% per frame. On it, size follows speed × 0.04, so
			// 25 gives a minimum of 1 and a maximum of 2.
			if (isOnWater == 0)
			{
				wakeSprayR.particleEmitter.minSize *= 0.98f;
				wakeSprayR.particleEmitter.maxSize *= 0.98f;
			}
			else
			{
				wakeSprayR.particleEmitter.minSize = rb.velocity.magnitude * 0.04f;
				wakeSprayR.particleEmitter.maxSize = wakeSprayR.particleEmitter.minSize * 2f;
			}
			Vector3 localPosition = wakeSprayR.transform.localPosition;
			localPosition.x = wakeSprayR.particleEmitter.maxSize * 0.3f;
			wakeSprayR.transform.localPosition=localPosition;
		}
		{
			//left
			sprayAmount = -(Mathf.Abs(localVelo.z) * 0.1f) + localVelo.x * 1.2f;
			Vector3 localVelocity = wakeSprayL.particleEmitter.localVelocity;
			localVelocity.x = Mathf.Clamp(sprayAmount, -100, 0);
			wakeSprayL.particleEmitter.localVelocity=localVelocity;
			
			Vector3 worldVelocity = wakeSprayL.particleEmitter.worldVelocity;
			worldVelocity.y = -Mathf.Abs(localVelo.x) * 0.2f;
			wakeSprayL.particleEmitter.worldVelocity=worldVelocity;
			
			localVelocity = wakeSprayL.particleEmitter.localVelocity;
			localVelocity.z = localVelo.z * 0.5f;
			wakeSprayL.particleEmitter.localVelocity=localVelocity;
			if (isOnWater == 0)
			{
				wakeSprayL.particleEmitter.minSize *= 0.98f;
				wakeSprayL.particleEmitter.maxSize *= 0.98f;
			}
			else
			{
				wakeSprayL.particleEmitter.minSize = rb.velocity.magnitude * 0.04f;
				wakeSprayL.particleEmitter.maxSize = wakeSprayL.particleEmitter.minSize * 2f;
			}
			Vector3 localPosition = wakeSprayL.transform.localPosition;
			localPosition.x = -wakeSprayL.particleEmitter.maxSize * 0.3f;
			wakeSprayL.transform.localPosition=localPosition;
		}
		if(isOnWater != 0)
		{
			// sprayAmount holds the left-side value here. The sound starts once |sprayAmount| goes
			// past skidThresh + skidmarksThresh, which is 35 with the defaults.
			float slip=Mathf.Abs(sprayAmount)-skidThresh;//slight slip on turns - deadzone
			if(slip>skidmarksThresh)sound.Skid(Mathf.Clamp01(Mathf.Abs(sprayAmount)*0.02f));
		}
		else sound.Skid(0);
	}
	/// <summary>
	/// Builds or bleeds engine power each tick: down 200/s with no throttle, down 300/s when
	/// throttle opposes motion, and otherwise up by 200/s times the normalised-power curve. It then
	/// clamps to the current gear's band, which is 0 to engineForceValues[0] in gear 0.
	/// </summary>
	public virtual void CalculateEnginePower (Vector3 relativeVelocity)
	{
		if (throttle == 0)
		{
			// Mathf.Sign(0) is 1, so from a standstill forward throttle counts as the same sign
			// and reverse counts as opposing.
			currentEnginePower -= Time.deltaTime * 200;
		}
		else if (HaveTheSameSign(relativeVelocity.z, throttle))
		{
			// Power as a fraction of the top gear force, doubled. Half of the top force gives 1.
			float normPower = currentEnginePower / engineForceValues[engineForceValues.Length - 1] * 2;
			currentEnginePower += Time.deltaTime * 200 * EvaluateNormPower(normPower);
		}
		else
		{
			currentEnginePower -= Time.deltaTime * 300;
		}
		if (currentGear == 0) currentEnginePower = Mathf.Clamp(currentEnginePower, 0, engineForceValues[0]); else currentEnginePower = Mathf.Clamp(currentEnginePower, engineForceValues[currentGear - 1], engineForceValues[currentGear]);
	}
	/// <summary>
	/// Power in the direction of travel pushes with currentEnginePower × mass, cut by the handbrake
	/// and raised by turbo. Opposing throttle pushes with a fixed first-gear force. throttleCoef
	/// scales only the first part.
	/// </summary>
	public virtual void ApplyThrottle ( bool  canDrive,Vector3 relativeVelocity ) 
	{
		float forceThrust = 0.0f;
		float torqueThrust = 0.0f;
		if (canDrive)
		{
			if (HaveTheSameSign(relativeVelocity.z, throttle))
			{
				forceThrust = Mathf.Sign(throttle) * currentEnginePower * rb.mass;
				if (handbrake) forceThrust *= handBrakeForwardThrottleCoef;
			}
			else
			{
				torqueThrust = Mathf.Sign(throttle) * engineForceValues[0] * rb.mass;
			}
			if (turboActive)
			{
				forceThrust *= turboThrottleCoef;
				//*******SPECIAL BOAT*************
				if(type=="boat" && isOnWater==0)forceThrust*=0.35f;
			}
			if (throttle != 0)
			{
				// The force is scaled by deltaTime and added with the Rigidbody's default force
				// mode.
				Vector3 force = tf.forward * Time.deltaTime * (forceThrust * this.throttleCoef + torqueThrust);
				rb.AddForce(force);
			}
		}
	}
	/// <summary>
	/// Reads player steering, adds an upright torque against pitch and roll, then rotates the body
	/// around a pivot out to the side, with a rate that falls off with speed.
	/// </summary>
	public virtual void ApplySteering (bool  canSteer,Vector3 relativeVelocity) 
	{
		if(isPlayer)
		{
			if(cFreezeMode!=0) steer=0;
			else
			{
				steer=0;
				if(Input.GetKey("a") || Input.GetKey(KeyCode.LeftArrow) )
				{
					steer = -1;
				}
				else if(Input.GetKey("d") || Input.GetKey(KeyCode.RightArrow) )
				{
					steer = 1;
				}
			}
		}
		// Tanks reverse their steering while reversing.
		if(type=="tank"&&throttle<0) steer=-steer;
		float forwardDot = tf.forward.y;
		float sideDot = -tf.right.y;
		float pUprightFactor=1.2f;
		// The upright torque drops to 0.24 of mass × 8 with no wheels or at least four wheels
		// grounded, and is 1.2 × mass × 8 otherwise.
		if (wheelsOnGround == 0 || wheelsOnGround >= 4)
		{
			pUprightFactor *= 0.2f;
		}
		rb.AddRelativeTorque(new Vector3(forwardDot * rb.mass * pUprightSpringCoef * pUprightFactor, 0, sideDot * rb.mass * pUprightSpringCoef*pUprightFactor));
		if (type != "tank")
		{
			// Steering flips when throttle opposes the direction of travel.
			if (relativeVelocity.z < 0 && throttle > 0 || relativeVelocity.z > 0 && throttle < 0) steer = -steer;
		}
		//calculate turn angle corresponding to ackermann angle
		float turnRadius = 3f / Mathf.Sin((90 - steer * 30) * Mathf.Deg2Rad);
		float speedTurn = EvaluateSpeedToTurn(rb.velocity.magnitude);
		// At 20 forward and topSpeed 120, speedTurn is 13.3, so the rate clamps to 1.33 rad/s,
		// about 76 degrees per second at full steer.
		float turnAngle = Mathf.Clamp((relativeVelocity.z + 2) / turnRadius, -speedTurn / 10, speedTurn / 10);
		turnAngle *= handlingCoef;
		if(wheelsOnGround==0) turnAngle=Mathf.Abs(turnAngle);
		if(type=="tank")
		{
			turnAngle=100*handlingCoef;
			// A fixed 100 degrees per second × handlingCoef, less 5% per wheel short of 7. Four
			// grounded wheels give 85.
			turnAngle*=1-(7-wheelsOnGround)*0.05f;//turn less when less wheels on ground!
			tf.RotateAround(tf.position + tf.right * steer, tf.up, turnAngle * Time.deltaTime * steer);
		}
		else
		{
			if(wheelsOnGround==0)
			{
				turnAngle=turnAngle*0.4f;
			}
			tf.RotateAround(tf.position + tf.right * turnRadius * steer, tf.up, turnAngle * Mathf.Rad2Deg * Time.deltaTime * steer);
		}
	}
	/// <summary>
	/// Mathf.Sign(0) is 1, so zero matches any positive value.
	/// </summary>
	public virtual bool HaveTheSameSign (float first,float second)
	{
		if (Mathf.Sign(first) == Mathf.Sign(second)) return true;
		else return false;
	}
	/// <summary>
	/// At or above half of topSpeed this gives minimumTurn. Below that it rises linearly to
	/// maximumTurn at a standstill, so 30 out of 120 gives 12.5.
	/// </summary>
	public virtual float EvaluateSpeedToTurn (float speed)
	{
		float turn;
		if (speed >= topSpeed / 2)
		{
			turn = minimumTurn;
		}
		else
		{
			float speedIndex = 1 - speed / (topSpeed / 2);
			turn = minimumTurn + speedIndex * (maximumTurn - minimumTurn);
		}
		return turn;
	}
	/// <summary>
	/// A piecewise line: 10 at 0, falling to 1 at 1, then 0.1 at 2. Both pieces give 1 at the join.
	/// </summary>
	public virtual float EvaluateNormPower (float normPower)
	{
		if (normPower < 1) return 10 - normPower * 9; else return 1.9f - normPower * 0.9f;
	}
	/// <summary>
	/// In gear 0 this is forward speed over the first gear's speed, so 15 against 30 gives 0.5.
	/// </summary>
	public virtual float GetGearState()
	{
		Vector3 localVelocity = tf.InverseTransformDirection(rb.velocity);
		float lowLimit = (currentGear != 0) ? gearSpeeds[currentGear - 1] : 0;
		return (localVelocity.z - lowLimit) / gearSpeeds[(int)(currentGear - lowLimit)] * (1 - currentGear * 0.1f) + currentGear * 0.1f;
	}
	//
	//FREEZE - USED AT START OF M1/GARAGE/FINISHED
	//
	public virtual void startFreezeMode (  ) 
	{
		if(TailLightL!=null)
		{
			TailLightL.enabled=true;
			TailLightR.enabled=true;
		}
		if (turboActive ) 
		{
			sndBoost.Stop();
			sndBoost.PlayOneShot(snd_ThrustPowerdown);
			if(pressingTurbo)
			{
				sndBoost.Stop();//exploit backup - mission complete & still pressing w!
				sndBoost.PlayOneShot(snd_ThrustPowerdown);
			}
			if(TurboDust!=null)showChildren(TurboDust,false);
			turboActive = false;
		}
		pressingTurbo=false;
		throttle = 0;
		steer = 0;
		cFreezeMode = 999999;
	}
	public virtual void stopFreezeMode (  ) 
	{
		cFreezeMode=0;
		if(TailLightL!=null)
		{
			TailLightL.enabled=false;
			TailLightR.enabled=false;
		}
	}
	/// <summary>
	/// Handles the wrong-way cube and the finish box for the player, counts laps, and starts arena
	/// flag grabs and captures.
	/// </summary>
	public virtual void OnTriggerEnter ( Collider col ) 
	{
		if(g.dbFinish==true)
		{
			pcPathsMetCurLap=999;
		}
		if(isPlayer)
		{
			if(countdownFreeroamActive) return;
			// Hitting the wrong-way cube shows the warning unless it is already the last message,
			// and deals 100 damage.
			if (col.name == "ResetCube")
			{
				string wrongWayMsg = "WRONG WAY!";
				if(g.lastInformMsg!=wrongWayMsg)StartCoroutine(g.inform(wrongWayMsg, 0.5f, Color.red));
				addHealth(-100);
			}
		}
		if (col.name == "FinishBox")
		{
			if(g.totalLaps>1)
			{
				// A lap counts only after more than half the path points were passed this lap.
				// With 40 points that means more than 20.
				if(pcPathsMetCurLap>Game.paths.points.length/2) newLap();//increase curlap
				if(isPlayer) 
				{
					g.setLap(pCurLap);
				}
			}
			//Finished!
			else
			{
				if(isPlayer)
				{
					if(g.mode=="race")finishLine();
				}
				else 
				{
					// In a single-lap race the first finish-box hit ends the run for AI cars.
					enemyIsFinished=true;
				}
			}
		}
		if(Game.multiplayerMode=="arena" && isPlayer && isActive && type!="jet")
		{
			if(col.name == "flag-" + enemyTeamName)
			{
				StartCoroutine (grabFlag((Flag) col.gameObject.GetComponent(typeof(Flag))));
			}
			else if(col.name == "baseTrig-" + teamName)
			{
				StartCoroutine (captureFlag(col.gameObject.transform.parent.gameObject));
			}
		}
	}
	/// <summary>
	/// Polls every 0.2 s until the mode is "battle". It then takes the flag unless the flag is at
	/// its base or the car already carries one. OnTriggerEnter only starts this for the player car,
	/// which is g.player.
	/// </summary>
	public virtual IEnumerator grabFlag(Flag flag)
	{
		while(g.mode!="battle")
		{
			MonoBehaviour.print("IGNORING grabFlag() until mode==battle");
		    yield return new WaitForSeconds(0.2f);
		}
		if(flag.attachedToBase==true) yield break;
		if(flagAttached==null)
		{
			MonoBehaviour.print("i have no flag attached, therefore i am grabbing "+enemyTeamName);
			flag.attachTo(g.player);
			flagAttached=flag;
			SendMessage("flagGrab");
		}
	}
	/// <summary>
	/// Waits for "battle" mode, then, if a flag is carried, attaches it to the base and reports the
	/// capture.
	/// </summary>
	public virtual IEnumerator captureFlag(GameObject @base)
	{
		while(g.mode!="battle")
		{
		   yield return new WaitForSeconds(0.2f);
		}
		if(flagAttached!=null)
		{
			MonoBehaviour.print(teamName+" i do have a flag attached, therefore i am claiming "+enemyTeamName);
			flagAttached.attachTo(@base);
			flagAttached=null;
			SendMessage("flagWon");
		}
	}
	/// <summary>
	/// Resets the per-lap counters. A lap number above g.totalLaps finishes the race, so with 3
	/// laps reaching lap 4 finishes.
	/// </summary>
	public virtual void newLap (  ) 
	{
		pCurLap++;
		pcPathsMetCurLap=0;
		pCurPathNum=0;
		MonoBehaviour.print(this.gameObject+": newLap: "+pCurLap);
		if(isPlayer)
		{
			if(pCurLap>g.totalLaps) finishLine();
		}
		else
		{
			if(pCurLap>g.totalLaps) 
			{
				enemyIsFinished=true;
			}
		}
	}
	/// <summary>
	/// Freezes the car and switches the game to finish mode through a coroutine.
	/// </summary>
	public virtual void finishLine (  ) 
	{
		MonoBehaviour.print("finishLine()");
		cFreezeMode = 999999;
		StartCoroutine(g.setMode("finish"));
	}
	/// <summary>
	/// The goal is set from the index held before this update, five points ahead. With 40 points
	/// and an old index of 37 it wraps to 2 in multi-lap races, or clamps to 39 otherwise. Only
	/// forward moves add to the lap count.
	/// </summary>
	public virtual void updatePathPos()
	{
		if(Game.paths==null) return;
		UnityScript.Lang.Array arr = Game.paths.points;
		int newPathNum=getPathNum();
		if(pCurPathNum!=newPathNum)//increase path
		{
			pGoalPathNum=pCurPathNum+5;
			if(pGoalPathNum>=arr.length)
			{
				if(g.totalLaps>1)pGoalPathNum-=arr.length;
				else pGoalPathNum=arr.length-1;
			}
			if(newPathNum>pCurPathNum)pcPathsMetCurLap+=1;
		}
		pCurPathNum=newPathNum;
	}
	/// <summary>
	/// Moves at most one index per call, toward whichever neighbour is closer than the current
	/// point. At the last point, multi-lap races wrap to 0. Debug mode always returns 0.
	/// </summary>
	public virtual int getPathNum()
	{
		if(dbMode) return 0;//DEBUG MODE
		int pathNum = pCurPathNum;
		if(pathNum+1<Game.paths.points.length)
		{
			float distCur=Vector3.Distance(tf.position,((Point)Game.paths.points[pathNum]).position);
			float distNext=Vector3.Distance(tf.position,((Point)Game.paths.points[pathNum+1]).position);
			int distPrev;
			// The previous distance is truncated to int. A missing previous point counts as 999999
			// away, so the index never drops below 0 from here.
			if (pathNum >= 1)//is prev path
					distPrev=(int)Vector3.Distance(tf.position,((Point)Game.paths.points[pathNum-1]).position);
			else distPrev=999999;
			if(distCur>distNext)//next path is closer, increase!
				pathNum++;
			else if(distCur>distPrev) 
			{
				pathNum--;
				if(pathNum<0)pathNum=0;
			}
			//else keep same - player is in between paths
		}
		// !!!updated for wrap around !!!
		else if(g.totalLaps>1)
		{
			MonoBehaviour.print("NEW LAP!");
			pathNum=0;
		}
		return pathNum;
	}
	/// <summary>
	/// Stores the XP and its level from Game.calcLevel.
	/// </summary>
	public virtual void assignLevel ( int xp ) 
	{
		curXP=xp;
		curLevel=Game.calcLevel(xp);
	}
	/// <summary>
	/// Applies upgrade levels once; later calls only warn. Each speed level adds 7 top speed.
	/// Shield levels cut armorCoef by 0.07 each, down to a floor of 0.05, so level 3 gives 0.79.
	/// Regen adds 1 per level, turbo adds 0.08 and turbo recharge adds 2. The gun upgrades need gun
	/// to be set.
	/// </summary>
	public virtual void assignUpgrades ( int[] upgrades ) 
	{
		if(upgradesAssigned)MonoBehaviour.print("WARNING: upgradesAssigned!!!");
		else
		{
			upgradesAssigned=true;
			MonoBehaviour.print("________________assignUpgrades__________________");
			if(upgrades[Game.kSpeed]>0)
			{
				assignTopSpeed(topSpeed+upgrades[Game.kSpeed]*7);//7-8kmh
			}
			if(upgrades[Game.kGunDamage]>0)
			{
				gun.assignGunDamageUpgrade(upgrades[Game.kGunDamage]);
			}
			if(upgrades[Game.kGunRecharge]>0)
			{
				gun.assignGunRechargeUpgrade(upgrades[Game.kGunRecharge]);
			}
			if(upgrades[Game.kShield]>0)
			{
				armorCoef-=0.07f*upgrades[Game.kShield];
				if(armorCoef<0.05f)
				{ MonoBehaviour.print("WARNING:  armorCoef<0.1  ABORT!!");  armorCoef=0.05f;  }
				MonoBehaviour.print("NEW kShield -> armorCoef="+armorCoef);
			}
			if(upgrades[Game.kShieldRecharge]>0)
			{
				healthRegenRate+=upgrades[Game.kShieldRecharge];
				MonoBehaviour.print("NEW healthRegenRate="+healthRegenRate);
			}
			if(upgrades[Game.kTurbo]>0)
			{
				turboThrottleCoef+=upgrades[Game.kTurbo]*0.08f;
				MonoBehaviour.print("NEW turboThrottleCoef="+turboThrottleCoef);
			}
			if(upgrades[Game.kTurboRecharge]>0)
			{
				turboJuiceRechargeRate+=upgrades[Game.kTurboRecharge]*2;
				MonoBehaviour.print("NEW turboJuiceRechargeRate="+turboJuiceRechargeRate);
			}
		}
	}
	/// <summary>
	/// Sizes wheels to front + rear. SetupWheelColliders and the tank branch of Start write into
	/// it, so it has to run before Start.
	/// </summary>
	public virtual void Main (  )
	{
		wheels = new Wheel[frontWheels.Length + rearWheels.Length];
	}
}
