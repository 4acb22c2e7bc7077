// The engine player's scenes, built in code with the objects the scripts look up by name.
// Textures, skins and prefabs that the scripts expect from the inspector are blank placeholders.
using System;
using System.Linq;
using UnityEngine;

public static class Scenes
{
	public const string Race = "Speedway", Arena = "Arena";
	public const int TrackPoints = 32;
	public const float TrackRadius = 120;

	/// <summary>Registers the builders and points the game at the login server stand-in.</summary>
	public static void Register(string phpPath)
	{
		// Race and arena levels share one builder and differ only in the arena flag. Program's
		// start command accepts a level name only if it is a key here.
		Engine.scenes["Splash"] = Splash;
		Engine.scenes["Garage"] = Garage;
		Engine.scenes[Race] = () => Level(false);
		Engine.scenes[Arena] = () => Level(true);
		// The three URLs are built by plain concatenation, so the path needs its trailing
		// separator.
		phpLogin.phpPath = phpPath;
		phpLogin.URL_playerUpdate = phpPath + "playerUpdate.php";
		phpLogin.URL_getLeaders = phpPath + "getLeaders.php";
		phpLogin.URL_getRank = phpPath + "getRank.php";
	}

	/// <summary>Starts a level as the player would; a multiplayer mode ("race" or "arena") connects first.</summary>
	public static void Start(string level, string multiplayerMode)
	{
		Game.multiplayerMode = multiplayerMode ?? string.Empty;
		// An empty mode means a single-player level and no connection. Any other mode connects,
		// unless the client is already connected.
		if (Game.multiplayerMode != string.Empty && !PhotonNetwork.connected) PhotonNetwork.ConnectUsingSettings(Game.gameVersion);
		Engine.Load(level);
	}

	static T Add<T>(GameObject o) where T : Component { return o.AddComponent<T>(); }
	static GameObject Child(GameObject parent, string name, Vector3 localPos)
	{
		GameObject o = new GameObject(name);
		o.transform.parent = parent.transform;
		o.transform.localPosition = localPos;
		o.transform.localRotation = Quaternion.identity;
		return o;
	}
	/// <summary>
	/// The styles named "bigBucks" and "smallBucks" are there for scripts that look a style up by
	/// name.
	/// </summary>
	static GUISkin Skin() { return new GUISkin { customStyles = new[] { new GUIStyle(), new GUIStyle { name = "bigBucks" }, new GUIStyle { name = "smallBucks" } } }; }
	static Texture2D Blank() { return new Texture2D(16, 16); }

	static void Photon(bool login)
	{
		GameObject photon = new GameObject("Photon");
		// Only the splash scene passes true, so the login script exists only there.
		if (login) Add<phpLogin>(photon).customSkin = Skin();
		Add<GameManager>(photon);
		Add<ChatBraretia>(photon);
	}
	static void MainCamera(bool carCam)
	{
		GameObject cam = new GameObject("Main Camera") { tag = "MainCamera" };
		Add<Camera>(cam);
		if (carCam) Add<CarCam>(cam);
	}
	static MainMenu Menu()
	{
		MainMenu m = Add<MainMenu>(new GameObject("Menu"));
		m.customSkin = Skin();
		m.customSkin_Locked = Skin();
		m.bgImg = m.garageComingSoonImg = m.statsBG = m.curStatsBG = Blank();
		m.statsBtnPlusOV = m.statsBtnPlusNorm = m.statsBtnMinusOV = m.statsBtnMinusNorm = Blank();
		// There is one dot texture per stat level from 0 to maxUpgradeLevelPerStat, so seven for a
		// maximum of 6.
		m.statsDots = Enumerable.Range(0, Game.maxUpgradeLevelPerStat + 1).Select(i => (Texture)Blank()).ToArray();
		return m;
	}

	static void Splash()
	{
		Photon(true);
		Menu();
		GameObject loading = new GameObject("LoadingImg");
		Add<MeshRenderer>(loading).enabled = false;
		Add<GUIText>(new GameObject("progText"));
		MainCamera(false);
	}

	static void Garage()
	{
		Photon(false);
		Menu();
		Game g = Add<Game>(new GameObject("Game"));
		// With isPlayLevel false, Game.Start only looks for the car marked as player (GarageCar
		// here) and runs no countdown.
		g.isPlayLevel = false;
		g.water = new GameObject("water");
		Car car = Car("GarageCar", Vector3.zero, Quaternion.identity, true);
		Add<PhotonView>(car.gameObject);
		Add<NetCar>(car.gameObject);
		MainCamera(false);
	}

	/// <summary>A race track (a ring of points) with the player and two computer cars; the arena adds teams' bases and flags.</summary>
	static void Level(bool arena)
	{
		bool multiplayer = Game.multiplayerMode != string.Empty;
		Photon(false);
		Game g = Add<Game>(new GameObject("Game"));
		g.water = new GameObject("water");
		// CarCam counts the camera as underwater below this object's height, so only under y =
		// -100.
		g.water.transform.position = new Vector3(0, -100, 0);
		GameObject track = new GameObject("Track");
		Add<Paths>(track);
		for (int i = 0; i < TrackPoints; i++)
			Child(track, "point" + i, PointAt(i));
		// Point 0 is the origin and the track there runs along +x, so the box is 4 deep along the
		// track and 40 across it.
		Trigger("FinishBox", PointAt(0), new Vector3(4, 10, 40));
		// This trigger sits at the ring's centre, away from the track.
		Trigger("ResetCube", new Vector3(0, 0, -TrackRadius), new Vector3(40, 10, 40));
		// The respawns go at points 6, 14, 22 and 30: i * 32 / 4 - 2 puts each one two points
		// before a quarter mark.
		for (int i = 1; i <= 4; i++) new GameObject("respawn" + i).transform.position = PointAt(i * TrackPoints / 4 - 2);
		Quaternion start = Quaternion.LookRotation(PointAt(1) - PointAt(0));
		if (arena)
		{
			foreach (string team in new[] { "red", "blue" })
			{
				Vector3 home = team == "red" ? new Vector3(0, 0, 60) : new Vector3(0, 0, -60);
				GameObject spawn = new GameObject("spawnPos_" + team);
				spawn.transform.position = home + new Vector3(30, 0, 0);
				GameObject teamBase = new GameObject("BaseTeam-" + team);
				teamBase.transform.position = home;
				Trigger("baseTrig-" + team, home, new Vector3(10, 10, 10)).transform.parent = teamBase.transform;
				// The flag's name carries its team after the dash, and Flag.release passes that on
				// as "red" or "blue". The position is set before Flag is added, so the home that
				// Flag records is this spot.
				Add<Flag>(Trigger("flag-" + team, home + new Vector3(-30, 0, 0), new Vector3(4, 10, 4)));
			}
		}
		if (multiplayer)
		{
			// The player's car is not built here. This template goes into Resources under "car",
			// with a PhotonView and a NetCar, and Game.Start waits until a car marked as player
			// appears.
			GameObject prefab = Car("car", Vector3.zero, Quaternion.identity, false).gameObject;
			Add<PhotonView>(prefab);
			Add<NetCar>(prefab);
			Resources.assets["car"] = Engine.Prefab(prefab);
		}
		else
		{
			// The start rotation turns each offset into the track's heading: the player goes 6
			// ahead of point 0, and the two computer cars 4 ahead and 6 to either side.
			Car("PlayerCar", PointAt(0) + start * new Vector3(0, 0, 6), start, true);
			Car("Enemy1", PointAt(0) + start * new Vector3(-6, 0, 4), start, false);
			Car("Enemy2", PointAt(0) + start * new Vector3(6, 0, 4), start, false);
		}
		MainCamera(true);
		GameObject sky = new GameObject("Sky");
		sky.transform.position = new Vector3(0, 50, 0);
		Add<followCam>(sky).addLocalPos = true;
		Add<GlassManager>(new GameObject("GlassManager"));
	}

	public static Vector3 PointAt(int i)
	{
		// This gives a ring of radius 120 centred at (0, 0, -120) that passes through the origin
		// at i = 0. For i = 8, a = π/2 gives (120, 0, -120); i = 16 gives (0, 0, -240).
		double a = 2 * Math.PI * i / TrackPoints;
		return new Vector3((float)Math.Sin(a) * TrackRadius, 0, (float)Math.Cos(a) * TrackRadius - TrackRadius);
	}

	static GameObject Trigger(string name, Vector3 position, Vector3 size)
	{
		GameObject o = new GameObject(name);
		o.transform.position = position;
		Collider c = Add<Collider>(o);
		c.isTrigger = true;
		c.size = size;
		return o;
	}

	/// <summary>A car with the parts Car looks up by name, and blank prefabs for what it clones.</summary>
	public static Car Car(string name, Vector3 position, Quaternion rotation, bool isPlayer)
	{
		GameObject o = new GameObject(name);
		o.transform.position = position;
		o.transform.rotation = rotation;
		Add<Rigidbody>(o).mass = 1000;
		Add<SoundController>(o);
		Car car = Add<Car>(o);
		car.isPlayer = isPlayer;
		car.colorRenderers = new[] { Add<MeshRenderer>(Child(o, "Body", Vector3.zero)) };
		Add<MeshRenderer>(Child(o, "proxyVis", Vector3.zero));
		GameObject tag = Child(o, "Nametag", new Vector3(0, 2, 0));
		Add<Nametag>(tag);
		Add<TextMesh>(tag);
		Add<MeshRenderer>(tag);
		Add<Gun>(Child(o, "gun", new Vector3(0, 1, 0)));
		GameObject bar = Child(o, "HealthBar", new Vector3(0, 3, 0));
		Add<MeshRenderer>(bar);
		Add<MeshRenderer>(Child(bar, "HealthGreen", Vector3.zero));
		Add<Light>(Child(o, "HeadlightL", new Vector3(-0.6f, 0.5f, 2)));
		Add<Light>(Child(o, "HeadlightR", new Vector3(0.6f, 0.5f, 2)));
		// Index parity picks the side and the first two wheels are the front: WheelFL sits at
		// (-0.8, 0.4, 1.3) and WheelBR at (0.8, 0.4, -1.3), matching the names' order.
		GameObject[] wheels = new[] { "WheelFL", "WheelFR", "WheelBL", "WheelBR" }.Select((w, i) =>
		{
			GameObject wheel = Child(o, w, new Vector3(i % 2 == 0 ? -0.8f : 0.8f, 0.4f, i < 2 ? 1.3f : -1.3f));
			Add<MeshRenderer>(Child(wheel, "Tire", Vector3.zero));
			return wheel;
		}).ToArray();
		car.WheelFL = wheels[0]; car.WheelFR = wheels[1]; car.WheelBL = wheels[2]; car.WheelBR = wheels[3];
		car.frontWheels = new[] { wheels[0].transform, wheels[1].transform };
		car.rearWheels = new[] { wheels[2].transform, wheels[3].transform };
		car.fx_explode = Engine.Prefab(new GameObject("fx_explode"));
		car.BlastTire = Engine.Prefab(Add<Rigidbody>(new GameObject("BlastTire")));
		car.blastObjs = new[] { Engine.Prefab(Add<Rigidbody>(new GameObject("blastObj")).gameObject) };
		Skidmarks marks = Add<Skidmarks>(new GameObject("Skidmarks"));
		Add<ParticleEmitter>(Child(marks.gameObject, "SkidSmoke", Vector3.zero));
		// One skid-mark prefab serves street, dirt and snow alike.
		car.skidmarks_Street = car.skidmarks_Dirt = car.skidmarks_Snow = Engine.Prefab(marks);
		return car;
	}
}
