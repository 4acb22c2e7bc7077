/*
 * Runs the pre-game menus of a Unity game. In the Splash scene it connects to Photon and, once
 * phpLogin reports a login, lets the player set a nickname, pick a map, create or join rooms, and
 * browse leaders and news. In the Garage scene it draws the car upgrade panel. Static fields such
 * as pRoomName, pIsHost and chosenMapName hold the player's choices across scene loads. OnGUI
 * redraws everything on each GUI event from Photon's room list and phpLogin's account state, and
 * starts coroutines for scene loading and web requests.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Text.RegularExpressions;
public class MainMenu : MonoBehaviour {
	
	Game g;
	public static string gameVersion;
	/// <summary>
	/// Static so the choice survives into the next scene: a random name from Awake, the text a host
	/// types, or the name of a room being joined.
	/// </summary>
	public static string pRoomName;
	public static string pLevelName;
	public static int pLevelReq;
	/// <summary>
	/// True when this client creates the room (NEW button, or getRaceRoom finding no match) and
	/// false when it joins a listed room.
	/// </summary>
	public static bool pIsHost;
	public static bool pIsAdmin;
	/// <summary>
	/// Set for the two seconds of waitForConnect. OnGUI returns early while it is true, so
	/// ShowConnectingGUI starts at most one wait at a time.
	/// </summary>
	bool attemptingToConnect=false;
	/// <summary>
	/// Set by loadLevel. While it is true, OnGUI draws only the LOBBY button and the login label.
	/// </summary>
	bool loadingLevel=false;
	/// <summary>
	/// Text of the Level Req box, kept apart from pLevelReq so the field can be edited digit by
	/// digit.
	/// </summary>
	string levelReqStr="0";
	/// <summary>
	/// Map selected in the lobby. It also carries the map into the Garage scene, because loadLevel
	/// overwrites pLevelName with the scene it loads.
	/// </summary>
	public static string chosenMapName;
	/// <summary>
	/// When false, the level-based locks in the map row are skipped.
	/// </summary>
	bool mapLockEnabled=false;


	// UI variables
	public GUISkin customSkin;
	public GUISkin customSkin_Locked;
	public GUIStyle activeStyle;
	public GUIStyle scrollViewStyle;
	
	// finder
	int prevRoomCount=999;
	string findName="";
	
	// garage
	public Texture2D curStatsBG;
	public Rect curStatsBGRect;
	

	Vector2 scrollPos = Vector2.zero;
	/// <summary>
	/// Selects which lobby section OnGUI draws: main, find, garage, leaders or news.
	/// </summary>
	string menuMode="main";

	/// <summary>
	/// Leaderboard rows split from the web reply. It stays null until ShowLeaders succeeds, and
	/// leadersText is shown in its place.
	/// </summary>
	string[] leaders;

	string leadersText="";
	string newsText="";

	public Texture bgImg;
	public Texture garageComingSoonImg;

	public Texture statsBG;
	public Texture2D statsBtnPlusOV;
	public Texture2D statsBtnMinusOV;
	public Texture2D statsBtnPlusNorm;
	public Texture2D statsBtnMinusNorm;
	public Texture[] statsDots;
	public Vector2 statsDotsPosStart;
	public Vector2 motorBucksLabelPos;
	public Vector2 statsDotsDim;
	public float statsDotsYspace;
	public Vector2 minusBtnPos;

	
	/// <summary>
	/// Tab drawn with activeStyle. The tab buttons keep it in step with menuMode.
	/// </summary>
	string curTab="Lobby";
	
	// Use this for initialization


	void Awake(){
		
		Screen.lockCursor=false;
		
		// setup networking
		if(Application.loadedLevelName=="Splash") 
		{
			// Network setup runs only in the Splash scene; other scenes keep whatever the static
			// fields already hold.
			gameVersion=Game.gameVersion;
			
			pIsHost=false;
			// Random.Range with ints excludes the upper bound, so default room names run from Room
			// 1000 to Room 9998.
			pRoomName="Room "+UnityEngine.Random.Range(1000,9999);
			pLevelReq=0;
			
			// Skips connecting again when the player returns to Splash with the connection still
			// open.
			if(!PhotonNetwork.connected)
				PhotonNetwork.ConnectUsingSettings(gameVersion);
			
			// A saved nickname takes priority. Otherwise a random Guest name is used, which the
			// find list may hide when many players are online.
			if(PlayerPrefs.GetString("nickname").Length>0)
				PhotonNetwork.playerName=PlayerPrefs.GetString("nickname","Guest "+UnityEngine.Random.Range(1,9999));
			else
				PhotonNetwork.playerName="Guest "+UnityEngine.Random.Range(1,9999);
			
		}
		
		
	}
	
	
	// Use this for initialization
	void Start () { 
		// The Garage refreshes XP stats. Only Splash resets the chosen map to the first entry of
		// Game.levelNames.
		if(Application.loadedLevelName=="Garage") {
			print("updateXPstats!!!");
			phpLogin.updateXPstats();
		}

		if(Application.loadedLevelName!="Splash")
			return;

		chosenMapName=Game.levelNames[0] as string;
	}
	
	private void updateXPstats() {
			phpLogin.updateXPstats();
	}


	void OnGUI() {
		Screen.showCursor=true;
		// Nothing is drawn in Splash until phpLogin reports a successful login.
		if(Application.loadedLevelName=="Splash" && !phpLogin.logged)
			return;

		// During a load or in the Garage, the top-left button returns to the lobby by destroying
		// this menu and reloading Splash. Otherwise it logs out by clearing phpLogin's flags and
		// disconnecting from Photon.
		if(loadingLevel || Application.loadedLevelName=="Garage"){
			if(GUI.Button(new Rect(20f,5f,90f,20f),"LOBBY")) {
				Destroy(gameObject);
				Application.LoadLevel("Splash");
				return;
			}
			
		} else {
			if(PhotonNetwork.connected) {
				if(GUI.Button(new Rect(20f,5f,90f,20f),"LOGOUT")) {
					phpLogin.logged=false;
					phpLogin.lockForms=false;
					PhotonNetwork.Disconnect();
					return; 
				}
			}
		}
		GUI.Label(new Rect(20f,35f,90f,20f), phpLogin.formLogin); 

		GUIStyle style; 
		
		int logX=120; 
		GUI.skin=customSkin;
		GUI.skin.textArea.alignment=TextAnchor.UpperLeft;
		GUI.skin.verticalScrollbar.fixedWidth=15;
		GUI.skin.label.fixedHeight=0;
		
		// Rebuilt on every pass; the selected tab and the selected map button use these grey
		// textures.
		activeStyle=new GUIStyle(GUI.skin.button);
		activeStyle.normal.background=Resources.Load("greyButton") as Texture2D;
		activeStyle.hover.background=Resources.Load("greyButtonDown") as Texture2D;
		

		Rect p;



		// Garage upgrade panel with one row per stat, drawn only while the current car choice is
		// not locked. The method returns before any lobby drawing.
		if(!loadingLevel && Application.loadedLevelName=="Garage")
		{
			if(!Game.curChoiceLocked)
			{


				GUIStyle motorBucksStyle=GUI.skin.GetStyle("bigBucks");
				GUIStyle bucksStyle=GUI.skin.GetStyle("smallBucks");
				
				GUIStyle  minusStyle=new GUIStyle();
				minusStyle.normal.background=statsBtnMinusNorm;
				minusStyle.onActive.background=null;
				minusStyle.onFocused.background=null;
				minusStyle.hover.background=statsBtnMinusOV;
				
				GUIStyle plusStyle=new GUIStyle();
				plusStyle.normal.background=statsBtnPlusNorm;
				plusStyle.onActive.background=null;
				plusStyle.onFocused.background=null;
				plusStyle.hover.background=statsBtnPlusOV;
				
				
				GUI.Label(new Rect(0f,0f,900f,600f),statsBG);
				GUI.Label(new Rect(motorBucksLabelPos.x,motorBucksLabelPos.y,300,100),"$"+phpLogin.curMotorBucks.ToString(),motorBucksStyle);
				
				int curStat=0;
				for(int i=1;i<=Game.totalUpgrades;i++) {
					
					// PlayerPrefs key per login, car and stat, e.g. name.2.3 for car 2, stat 3. A
					// missing key reads as 0 purchased upgrades.
					string key=phpLogin.formLogin+"."+Game.chosenCarNum.ToString()+"."+(i).ToString(); 
					

					int carUpgrade=Game.getBaseCarUpgrade(Game.chosenCarNum,i);
					int curUpgrade=PlayerPrefs.GetInt(key);
					// The shown level is the car's base level plus purchased upgrades, and it
					// picks the statsDots texture directly.
					curStat=carUpgrade + curUpgrade;
					
					
					Texture statDot = statsDots[curStat];
					
					p=new Rect(statsDotsPosStart.x,statsDotsPosStart.y+((i-1)*statsDotsYspace),statsDotsDim.x,statsDotsDim.y);
					GUI.Label(p,statDot);
					

					p.y-=10;
					p.x+=(statsDotsDim.x-10);

					// Buying moves from curStat to curStat+1 for costForUpgrade(curStat). Selling
					// refunds costForUpgrade(curStat-1), the price of the last step. For curStat
					// 3, plus costs cost(3) and minus refunds cost(2).
					int cost=Game.costForUpgrade(curStat);
					int previousCost=0;
			
					if(curStat>0)
						previousCost=Game.costForUpgrade(curStat-1);
					
					string label="$"+cost.ToString();
					if(curStat>=Game.maxUpgradeLevelPerStat)
						label="Maxed";
					
					GUI.Label(p,label,bucksStyle);

					
					p=new Rect(p.x+minusBtnPos.x,p.y+minusBtnPos.y,statsBtnMinusOV.width,statsBtnMinusOV.height);
					
					// Minus appears only when upgrades have been bought, so the car's base levels
					// cannot be sold.
					if(curUpgrade>0)
						if(GUI.Button(p,"",minusStyle)) {
							PlayerPrefs.SetInt(key,curUpgrade-1);
							phpLogin.curMotorBucks+=previousCost;
						}
					
					p=new Rect(p.x+p.width,p.y,statsBtnPlusOV.width,statsBtnPlusOV.height);
					
					// Plus appears only when the player can afford the next step and the stat is
					// below the maximum.
					if(phpLogin.curMotorBucks>=cost && curStat<Game.maxUpgradeLevelPerStat)
						if(GUI.Button(p,"",plusStyle)) {
							PlayerPrefs.SetInt(key,curUpgrade+1);
							phpLogin.curMotorBucks-=cost;
							
						}
					
					
				}
			}
			return;
		} else if(!PhotonNetwork.connected) {
			
			GUI.Label(new Rect(Screen.width/2-100,Screen.height/2,300,40),"... Connecting To Network ...");
		} 

		// The rest is the Splash lobby, drawn only when connected, not loading or waiting, and not
		// already inside a room.
		if(Application.loadedLevelName!="Splash") return;
		if(attemptingToConnect || loadingLevel) return;
		if(!PhotonNetwork.connected) {
			ShowConnectingGUI();
			return;
		}
		
		
		if(PhotonNetwork.room!=null) return;
		
		// Panel centred on screen. The background area is shifted up and left by borderSize while
		// keeping the same right and bottom edges.
		p=new Rect((Screen.width-650)/2,(Screen.height-250)/2,650f,380f);
		
		float borderSize=12;

		GUILayout.BeginArea(new Rect(p.x-borderSize,p.y-borderSize,p.width+borderSize,p.height+borderSize));
		// draw BG
		GUILayout.Label(new GUIContent(bgImg));
		GUILayout.EndArea();
			
		GUILayout.BeginArea(p);
		
		GUILayout.Space(5);
		GUILayout.BeginHorizontal();
		GUILayout.Label("",GUILayout.Width(logX));
		if(curTab=="Lobby")
			style=activeStyle;
		else style=GUI.skin.button;
		if(GUILayout.Button("Lobby",style,GUILayout.Width(100))) {curTab="Lobby";menuMode="main";}
		
		// garage
		if(curTab=="Garage")
			style=activeStyle;
		else style=GUI.skin.button;
		// The Garage tab sets chosenMapName and pLevelName to Splash, then loads the Garage scene
		// at once.
		if(GUILayout.Button("Garage",style,GUILayout.Width(100))) {
			
			curTab="Garage";
			menuMode="garage";
			chosenMapName="Splash";
			pLevelName=chosenMapName;
			StartCoroutine(loadLevel("Garage"));
		}

		// The Find and News tabs are hidden for one value of Game.title.
		if(Game.title!="OffroadRage2") {
		// finder
		if(curTab=="Find")
			style=activeStyle;
		else style=GUI.skin.button;
		if(GUILayout.Button("Find",style,GUILayout.Width(100))) {curTab="Find";menuMode="find";}
		}
		
		if(curTab=="Leaders")
			style=activeStyle;
		else style=GUI.skin.button;
		if(GUILayout.Button("Leaders",style,GUILayout.Width(100))) {curTab="Leaders";menuMode="leaders";StartCoroutine(ShowLeaders());}
		
		if(Game.title!="OffroadRage2") {
		if(curTab=="News")
			style=activeStyle;
		else style=GUI.skin.button;
		if(GUILayout.Button("News",style,GUILayout.Width(100))) {curTab="News";menuMode="news";StartCoroutine(ShowNews());}
		}
		
		GUILayout.EndHorizontal();
		GUILayout.Space(15);
		if(menuMode=="main") {
			
			GUI.Label(curStatsBGRect,curStatsBG);
			GUILayout.BeginHorizontal(); 
			GUILayout.Label("Nickname:",GUILayout.Width(logX));
			// The nickname is limited to 16 characters. Tilde and comma are stripped because the
			// leaderboard reply and room nickname lists in this file are split on them; quotes and
			// newlines are stripped as well.
			PhotonNetwork.playerName=GUILayout.TextArea(PhotonNetwork.playerName,16,GUILayout.Width(200)); 
			PhotonNetwork.playerName=System.Text.RegularExpressions.Regex.Replace(PhotonNetwork.playerName,"~","");
			PhotonNetwork.playerName=System.Text.RegularExpressions.Regex.Replace(PhotonNetwork.playerName,",","");
			PhotonNetwork.playerName=System.Text.RegularExpressions.Regex.Replace(PhotonNetwork.playerName,"\"","");
			PhotonNetwork.playerName=System.Text.RegularExpressions.Regex.Replace(PhotonNetwork.playerName,"'","");
			PhotonNetwork.playerName=System.Text.RegularExpressions.Regex.Replace(PhotonNetwork.playerName,"\n","");
			
			// GUI.changed covers any control changed so far in this pass, so the nickname is saved
			// whenever the text box edits it.
			if(GUI.changed)
			{
					PlayerPrefs.SetString("nickname",PhotonNetwork.playerName);
				
			}
			
			
			

				
			GUILayout.Space(5);
			// XP figures are scaled by Game.xpCoef and floored for display. The second figure is
			// the XP still needed for the next level.
			GUILayout.Label("Level: "+phpLogin.curLevel+ "   Rank: "+phpLogin.curRank+"  \nXP: " + Mathf.FloorToInt(phpLogin.xp*Game.xpCoef) + "  (need: " + Mathf.FloorToInt((phpLogin.xpNeeded-phpLogin.xp)*Game.xpCoef) + ")",GUILayout.Width(300));
			
			GUILayout.EndHorizontal();
		} else if(menuMode=="find") {
			GUILayout.BeginHorizontal(); 
			GUILayout.Label("Find Player:",GUILayout.Width(logX));
			// The search text gets the same character stripping as the nickname.
			findName=GUILayout.TextArea(findName,16,GUILayout.Width(200)); 
			findName=System.Text.RegularExpressions.Regex.Replace(findName,"~","");
			findName=System.Text.RegularExpressions.Regex.Replace(findName,",","");
			findName=System.Text.RegularExpressions.Regex.Replace(findName,"'","");
			findName=System.Text.RegularExpressions.Regex.Replace(findName,"\"","");
			findName=System.Text.RegularExpressions.Regex.Replace(findName,"\n","");
			
			GUILayout.EndHorizontal();
		} 
		GUILayout.Space(5);
				
		if(menuMode=="garage") {

			GUILayout.BeginHorizontal();
			

			GUILayout.EndHorizontal();
			GUILayout.EndArea();
			return;
		} else if(menuMode=="news") {
			GUI.skin.label.alignment=TextAnchor.UpperLeft;
			GUILayout.BeginHorizontal();
			
			
			GUILayout.BeginHorizontal();
			GUILayout.BeginVertical();
			scrollPos=GUILayout.BeginScrollView(scrollPos);
			GUILayout.Label(newsText);
			
			GUILayout.EndHorizontal();
			GUILayout.EndVertical();
			GUILayout.EndScrollView();
		}
		if(menuMode=="leaders") {
			GUI.skin.label.alignment=TextAnchor.UpperLeft;
			GUILayout.BeginHorizontal();
			
			GUILayout.BeginVertical();
			
			GUILayout.BeginHorizontal();
			GUILayout.Space(logX);
			GUILayout.Label("---- Top Players ----",GUILayout.Width(240));
			GUILayout.Label("-- XP --",GUILayout.Width(80));
			GUILayout.Label("-- LEVEL --",GUILayout.Width(100));
			GUILayout.EndHorizontal();
			
			scrollPos=GUILayout.BeginScrollView(scrollPos);
			
			// Before a successful fetch, this shows the connecting or error text from ShowLeaders.
			if(leaders==null) GUILayout.Label(leadersText);
			
			if(leaders!=null && leaders.Length>0) {
				int i=0;
				foreach(string s in leaders) {
					// Only the first 99 rows are shown; i is 1-based and doubles as the rank.
					if(++i>99) break;
					GUILayout.BeginHorizontal();
					// Rows have the form name,xp, and a row without a comma gives an empty line.
					// XP is scaled by xpCoef for display, while calcLevel takes the raw value.
					if(s.Split(","[0]).Length>1) {
						GUILayout.Space(logX);
						GUILayout.Label(i+". ",GUI.skin.customStyles[0],GUILayout.Width(30));
						GUILayout.Label(s.Split(","[0])[0],GUI.skin.customStyles[0],GUILayout.Width(220));
						GUILayout.Label(""+Mathf.FloorToInt(Game.xpCoef*int.Parse(s.Split(","[0])[1])),GUI.skin.customStyles[0],GUILayout.Width(110));
						GUILayout.Label(""+Game.calcLevel(int.Parse(s.Split(","[0])[1])),GUI.skin.customStyles[0],GUILayout.Width(50));
					}
					
					GUILayout.EndHorizontal();
				}
			}
			GUILayout.EndVertical();
			
			GUILayout.EndScrollView();
		}
		
		if(menuMode=="main") {
			GUILayout.BeginHorizontal();
			GUILayout.BeginHorizontal();

			
			GUILayout.Label("Choose Map:",GUILayout.Width(logX));
			
			int curBTN=0;
			// curBTN is the 1-based position of each map. With locking on, a map needs level
			// curBTN-2, so the fourth map needs level 2. Maps past Game.numAvailableMaps are drawn
			// as labels that cannot be clicked.
			foreach(string level in Game.levelNames) {
				curBTN++;
				Texture2D bigImg=Resources.Load("Btn"+level) as Texture2D;
				if(level=="ComingSoon") {
					style=customSkin_Locked.button;
					GUILayout.Label(new GUIContent("[ Coming Soon ]",level),style,GUILayout.Width(128),GUILayout.Height(64));
				} else if(mapLockEnabled && (curBTN-2)>phpLogin.curLevel) {
					style=customSkin_Locked.button;
					GUILayout.Label(new GUIContent("[ LOCKED ]\nRequires Level: "+(curBTN-2),level),style,GUILayout.Width(128),GUILayout.Height(64));
				} else {
					if(level.Equals(chosenMapName))
						style=activeStyle; 
					else style=GUI.skin.button;
					if(curBTN>Game.numAvailableMaps) {
						GUILayout.Label(new GUIContent(bigImg,level),style,GUILayout.Width(128),GUILayout.Height(64));
					} else if(GUILayout.Button(new GUIContent(bigImg,level),style,GUILayout.Width(128),GUILayout.Height(64))) {
						chosenMapName=level; 
						
					}
					
				}
			}
			
			// Shows the map name from the tooltip of whichever map entry the pointer is over.
			GUI.Label(new Rect(30,120,80,30),GUI.tooltip);
			GUILayout.EndHorizontal();
			
		} else if(menuMode=="find") {
			GUILayout.BeginHorizontal();
		}
		GUILayout.EndHorizontal(); 
		GUILayout.Space(10);
		int joinableRoomCount=0;

		
		if(menuMode=="main") {
			GUILayout.BeginHorizontal();
			// The create-room row appears when Photon lists no rooms or the previous pass found
			// none joinable.
			if(PhotonNetwork.GetRoomList().Length==0 || prevRoomCount==0) {
				GUILayout.Label("Create Room:",GUILayout.Width(logX));
				pRoomName=GUILayout.TextArea(pRoomName,16,GUILayout.Width(150));
				// Room names keep only letters, digits and spaces.
				pRoomName=System.Text.RegularExpressions.Regex.Replace(pRoomName,"[^a-zA-Z0-9 ]","");
				
				GUI.skin.label.alignment=TextAnchor.UpperRight;
				
				GUILayout.Label("Level Req:",GUILayout.Width(100));
				GUI.skin.label.alignment=TextAnchor.UpperLeft;
				
				// Level Req accepts up to three digits. A value above the player's level is reset
				// in the box on this pass and in pLevelReq on the next. With curLevel 5, typing 12
				// sets pLevelReq to 12 and the box to 5; the next pass parses 5.
				levelReqStr=GUILayout.TextArea(levelReqStr,3,GUILayout.Width(40));
				levelReqStr=System.Text.RegularExpressions.Regex.Replace(levelReqStr,"[^0-9]","");
				if(levelReqStr.Length>0) {
					pLevelReq=short.Parse(levelReqStr);
					levelReqStr=""+pLevelReq;
				} else
					pLevelReq=0;
				if(pLevelReq>phpLogin.curLevel)
					levelReqStr=""+phpLogin.curLevel;
				
				GUILayout.Space(50);
				// NEW makes this client the host. pLevelName is set to the map, but loadLevel
				// overwrites it with the scene it loads, so on the Garage route the map travels in
				// chosenMapName.
				if(GUILayout.Button("NEW",GUILayout.Width(170))) {
					pIsHost=true;
					pLevelName=chosenMapName;
					if(Game.title=="MartianWars") {
						StartCoroutine(loadLevel(pLevelName));
					} else {
						StartCoroutine(loadLevel("Garage"));
					}
				}
			}

			// Opening and closing the scroll view both depend on prevRoomCount. It changes only at
			// the end of this block, so the two calls stay paired within one pass.
			if(prevRoomCount>0) {
				GUILayout.Label("Rooms:",GUILayout.Width(logX));
				scrollPos=GUILayout.BeginScrollView(scrollPos);

			}
			// Only rooms on the chosen map are listed. A countdownToRace under 11 hides the room,
			// and a room without that property counts as not racing.
			foreach(RoomInfo room in PhotonNetwork.GetRoomList()) {
				if(!object.Equals(chosenMapName,room.customProperties["levelName"])) continue;
				
				int racing=0;
				if(room.customProperties["countdownToRace"]!=null) {
					racing=((int)room.customProperties["countdownToRace"]);
					if(racing<11) continue;
				}
				
				GUILayout.BeginHorizontal();
				int levelReq=0;
				int netVersion=0;
				// A room without netVersion counts as the local version. Rooms needing a higher
				// level or a newer netVersion get an empty row.
				if(room.customProperties["netVersion"]!=null) {
					netVersion=(int)room.customProperties["netVersion"];
				}else netVersion=Game.netVersion;

				if(room.customProperties["levelReq"]!=null) {
					levelReq=((int)room.customProperties["levelReq"]);
				}
				string str="";
				if(levelReq>0)
					str="  (Level Req: "+levelReq+")  ";


				
				// Counting-down rooms show their full maxPlayers. Other rooms show capacity and
				// count as full at maxPlayers minus 2, e.g. 6 players in an 8-slot room shows 6/6
				// [FULL]. Full rooms are listed only for admins or when there are at most 10
				// rooms.
				if(racing>0) {
					GUILayout.Label("\""+room.name+"\"  "+"["+room.customProperties["levelName"]+"]"+str+" "+room.playerCount+"/"+room.maxPlayers);
					if(room.playerCount>=room.maxPlayers) {
						if(pIsAdmin || PhotonNetwork.countOfRooms<=10)
							GUILayout.Label("[FULL]",GUILayout.Width(100));
					} else if(levelReq>phpLogin.curLevel || netVersion>Game.netVersion) {
					} else {
						if(racing<11) {
							GUILayout.Label("[RACING]",GUILayout.Width(100));
						} else {
							GUILayout.Label("[ Count: "+racing+" ]",GUILayout.Width(120));
							joinableRoomCount++;
							if(GUILayout.Button("JOIN",GUILayout.Width(100))) {
								pIsHost=false;
								pRoomName=room.name;
								chosenMapName=(room.customProperties["levelName"] as string);
								StartCoroutine(loadLevel("Garage"));
							}
						}
					}
				} else if(room.playerCount>=room.maxPlayers-2) {
					if(pIsAdmin || PhotonNetwork.countOfRooms<=10) {
						GUILayout.Label("\""+room.name+"\"  "+"["+room.customProperties["levelName"]+"]"+str+" "+room.playerCount+"/"+(room.maxPlayers-2));
						GUILayout.Label("[FULL]",GUILayout.Width(100));
					}
				} else if(levelReq>phpLogin.curLevel || netVersion>Game.netVersion) {
				} else {
					GUILayout.Label("\""+room.name+"\"  "+"["+room.customProperties["levelName"]+"]"+str+" "+room.playerCount+"/"+(room.maxPlayers-2));
					
					joinableRoomCount++;
					if(GUILayout.Button("JOIN",GUILayout.Width(100))) {
						pIsHost=false;
						pRoomName=room.name;
						chosenMapName=(room.customProperties["levelName"] as string);
						// One title loads the room's map directly; the others go through the
						// Garage, with the map held in chosenMapName.
						if(Game.title=="MartianWars") {
							loadChosenMap();
						} else {
							StartCoroutine(loadLevel("Garage"));
						}
					}
				}
				
				GUILayout.EndHorizontal();
			}
			if(prevRoomCount>0)
				GUILayout.EndScrollView();
			GUILayout.EndHorizontal();
			
			// Carried into the next pass to choose between the create row and the room list.
			prevRoomCount=joinableRoomCount;
		} else if(menuMode=="find") {
			
			
			GUILayout.BeginHorizontal();
			GUILayout.Label("Players:",GUILayout.Width(logX));
			scrollPos=GUILayout.BeginScrollView(scrollPos);
			
			
			// Find lists each name from every room's comma-separated roomNicknames property,
			// whatever the room's map.
			foreach(RoomInfo room in PhotonNetwork.GetRoomList()) {
				int levelReq=0;
				int netVersion=0;
				if(room.customProperties["netVersion"]!=null) {
					netVersion=(int)room.customProperties["netVersion"];
				}else netVersion=Game.netVersion;
				if(levelReq>phpLogin.curLevel || netVersion>Game.netVersion)
					continue;
				
				GUILayout.BeginVertical();
				
				string nicks=room.customProperties["roomNicknames"] as string;
				if(nicks!=null) {
					string[] names=nicks.Split(",".ToCharArray());
					foreach(string s in names) {
						if(s==string.Empty) continue;
						// With an empty search and more than 30 players online, names starting
						// with Guest are hidden. The length check keeps Substring(0,5) in range.
						if(findName.Length==0 && PhotonNetwork.countOfPlayers>30 && s.Length>4 && s.Substring(0,5)=="Guest") continue;
						if(findName.Length>s.Length) continue;
						// Case-insensitive prefix match: the search ab matches Abby but not Nab.
						if(findName.ToLower()!=s.ToLower().Substring(0,findName.Length)) continue;
						GUILayout.BeginHorizontal();
						GUILayout.Label(s,GUILayout.Width(140));
						GUILayout.Label("["+room.customProperties["levelName"]+"]   \""+room.name+"\"");
						if(room.playerCount>=room.maxPlayers) {
							GUILayout.Label("[FULL]",GUILayout.Width(100));
						} else {
							joinableRoomCount++;
							if(GUILayout.Button("JOIN",GUILayout.Width(100))) {
								pIsHost=false;
								pRoomName=room.name;
								chosenMapName=(room.customProperties["levelName"] as string);
								if(Game.title=="MartianWars") {
									loadChosenMap();
								} else {
									StartCoroutine(loadLevel("Garage"));
								}
							}
						}
						GUILayout.EndHorizontal();
					}
				}
				GUILayout.EndVertical();
			}
			GUILayout.EndScrollView();
			GUILayout.EndHorizontal();
			
			
			
		}

		GUILayout.EndArea();			
		
		// Online player and room totals, drawn bottom-left.
		GUI.Label(new Rect(30,Screen.height-50,100,60),PhotonNetwork.countOfPlayers+" Players\n"+PhotonNetwork.countOfRooms+" Rooms");
				
	}
	
	/// <summary>
	/// Takes the first room on the chosen map that has space, allows the player's level and has a
	/// nonzero countdownToRace, and sets it as the room to join. If no room qualifies, this client
	/// becomes host under pRoomName.
	/// </summary>
	void getRaceRoom() {
		RoomInfo r=null;
		if(PhotonNetwork.GetRoomList().Length==0) {
			print("..no races available..");
			pIsHost=true;
		} else {
			foreach(RoomInfo room in PhotonNetwork.GetRoomList()) {
				if(!object.Equals(chosenMapName,room.customProperties["levelName"])) continue;
				int levelReq=0;
				if(room.customProperties["levelReq"]!=null) {
					levelReq=((int)room.customProperties["levelReq"]);
				}	
				
				if(room.playerCount>=room.maxPlayers) continue;
				if(levelReq>phpLogin.curLevel) continue;
				if((int)room.customProperties["countdownToRace"]!=0) {
					r=room;
					chosenMapName=r.customProperties["levelName"] as string;
					break;
				}
			}	
			
			if(r==null) {
				pIsHost=true;
			} else {
				pIsHost=false;
				pRoomName=r.name;
			}
		}
	}
	
	/// <summary>
	/// Called from OnGUI while disconnected. The waitForConnect it starts sets attemptingToConnect
	/// at once, which keeps OnGUI from reaching here again for two seconds.
	/// </summary>
	void ShowConnectingGUI() {
		GUILayout.BeginArea(new Rect((Screen.width-400)/2,(Screen.height-300)/2,400,300)); 
		GUILayout.Label("Connecting to server...");
		StartCoroutine(waitForConnect());
		GUILayout.EndArea();
	}
	
	void loadChosenMap() {
		StartCoroutine(loadLevel(chosenMapName));
	}
	
	/// <summary>
	/// Shows the loading image and a percentage, polls the scene's streaming progress, then loads
	/// the scene. It expects objects named LoadingImg and progText in the current scene.
	/// </summary>
	IEnumerator loadLevel(string levelName) {
		pLevelName=levelName;
		print("pLevelName:"+pLevelName);
		loadingLevel=true;
		GameObject loadingImg=GameObject.Find("LoadingImg");
		loadingImg.renderer.enabled=true;
		if(GameObject.Find("screen_inst")) {
			GameObject.Find("screen_inst").renderer.enabled=true;
		}
		GUIText progText=(GameObject.Find("progText").GetComponent("GUIText") as GUIText);
		float percLoaded = 0;
		
		int progTextNum=0;
		
		Vector3 startPos=loadingImg.transform.localPosition;
		Vector3 endPos=new Vector3(0,0,0.8f);
		startPos.x=-2;
		loadingImg.transform.localPosition=startPos;
		progText.gameObject.active=true;
		progText.enabled=true;
		
		while(true) {
			loadingImg.transform.localPosition=endPos;
			// While the scene streams, the counter rises by at most 1 per step toward the floored
			// percentage, so it never jumps.
			if(Application.GetStreamProgressForLevel(pLevelName)!=1) {
				percLoaded=Application.GetStreamProgressForLevel(pLevelName)*100;
				if((Mathf.Floor(percLoaded)>progTextNum))
					progTextNum++;
				progText.text=progTextNum.ToString()+"%";
			} else {
				// Once streaming completes, the counter speeds up by 1+(100-n)/10 per step, e.g.
				// 50 to 56 to 61, capped at 100. Then the scene loads, or Splash is reloaded if it
				// cannot be.
				if(progTextNum<100) {
					progTextNum+=1+(100-progTextNum)/10; 
					if(progTextNum>100) progTextNum=100;
					progText.text="";
				} else { 
					if(Application.CanStreamedLevelBeLoaded(pLevelName)) {
						Application.LoadLevel(pLevelName);
						break;
					} else {
						progText.text="Error";
						Application.LoadLevel("Splash");
						break;
					}
				}
			}
			
			// Steps about once per frame, since 5 ms is shorter than most frames.
			yield return new WaitForSeconds(0.005f); 
		}
	}
	
	/// <summary>
	/// Fetches the leaderboard from phpLogin.URL_getLeaders and splits it into rows on tilde. An
	/// error or a dberror reply leaves leaders unchanged and shows a message instead.
	/// </summary>
	IEnumerator ShowLeaders() {
		leadersText="\n...Connecting...";
		
		WWW www=new WWW(phpLogin.URL_getLeaders);		
		// Polls each frame until the request finishes or reports an error.
		while(!www.isDone && www.error==null)
			yield return null;
		if(www.error!=null || string.Equals(www.text,"dberror")) {
			leadersText=www.error+"\n(Sorry)\n Cannot connect at this time.\nPlease try again later.";
			www.Dispose();
		} else {
			leadersText="___Top Players___";
			string webdata=www.text;
			leaders=webdata.Split("~"[0]);
			www.Dispose();
			yield return true;
		}
	}
	
	/// <summary>
	/// Posts the session hash and a getNews callback to callback.php under phpLogin.phpPath, and
	/// shows the reply text as it arrives.
	/// </summary>
	IEnumerator ShowNews() {
		newsText="\n...Connecting...";
		
		
		WWWForm form=new WWWForm();
		form.AddField("hash", phpLogin.hash);
		form.AddField("callback", "getNews");
		
		
		WWW www=new WWW(phpLogin.phpPath+"callback.php",form);
		
		while(!www.isDone && www.error==null)
			yield return null;
		
		if(www.error!=null || string.Equals(www.text,"dberror")) {
			newsText=www.error+"\n(Sorry)\n Cannot connect at this time.\nPlease try again later.";
			www.Dispose();

		} else {
			newsText=www.text;
			www.Dispose();
			yield return true;
		}
	}
	
	/// <summary>
	/// Keeps attemptingToConnect true for two seconds, then logs Photon's player and room counts.
	/// </summary>
	IEnumerator waitForConnect() {
		attemptingToConnect=true;
		
		yield return StartCoroutine(wait(2.0f));
		print("---------------------------");
		print("countOfPlayers: "+PhotonNetwork.countOfPlayers);
		print("countOfRooms: "+PhotonNetwork.countOfRooms);
		print("---------------------------");
		
		attemptingToConnect=false;
	}
	
	/// <summary>
	/// Yields each frame until delay seconds of game time have passed.
	/// </summary>
	IEnumerator wait(float delay) {
		float timer=Time.time+delay; 
		while(Time.time<timer) 
			yield return null;
	}
}
