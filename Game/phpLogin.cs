/*
 * Draws a login and account-creation form, posts its fields to a PHP login script, and turns the
 * server's reply into static player state. OnGUI waits for a Photon connection, then draws the
 * mode held in guiMode; its Sign In and Create Account buttons both start the Login coroutine.
 * Login reads a tilde-separated success reply through readSavedPlayerData, or turns error keywords
 * into messages in formText. updateXPstats derives level, XP needed and the upgrade budget from
 * honorPoints and starts UpdateRank, which fetches the rank from the server. Per-car upgrade
 * levels live in PlayerPrefs under keys built from login, car number and upgrade index.
 */
using System.Collections;
using System;
using System.Text;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using UnityEngine;

public class phpLogin : MonoBehaviour
{
	/// <summary>
	/// An example implementation of login with PHP and mySQL.
	/// In Inspector set customSkin, width, height(pref 200) and if you wish yposCoef
	/// to change position of GUI
	/// </summary>
	
	private Game g;
	
	//The GUI skin to use
	public GUISkin customSkin;
	
	//Width of the box
	public int width = 250;
	/// <summary>
	/// Width of the message box drawn under the form, which is centred on its own and not tied to
	/// width.
	/// </summary>
	public int formTextWidth = 300;
	
	//Height of the box
	public int height = 170;
	
	//If your game can change resolution you can change the y position of the
	//login box with this setting
	public float yposCoef = 0.5f;
	
	//Don't need to change anything bellow this line
	//**********************************************
	
	private string guiMode = "login";
	
	/// <summary>
	/// Holds the request made by Login; UpdateRank uses its own local request instead.
	/// </summary>
	private WWW www;
	
	/// <summary>
	/// Once true, OnGUI returns at once and draws nothing, not even the message box.
	/// </summary>
	public static bool logged=false;
	public static bool isGuest=true;
	/// <summary>
	/// While true the form fields are hidden but the message box is still drawn; Login sets it
	/// during the one-second welcome pause.
	/// </summary>
	public static bool lockForms=false;
	private string formPassword = string.Empty;//input password value
	
	//This holds text which will be displayed by formText switch value
	[HideInInspector]
	public string formText = string.Empty;//return web
	/// <summary>
	/// Static because the static upgrade helpers build their PlayerPrefs keys from it; a guest has
	/// it empty, so guest keys look like ".3.1".
	/// </summary>
	public static string formLogin = string.Empty;//input login value
	private string formEmail = string.Empty;
	private string savedLogin = string.Empty;
	
	private int minPasswordLength = 5;
	/// <summary>
	/// With a minimum of zero the email check in Create Account can never fail, so email stays
	/// optional.
	/// </summary>
	private int minEmailLength = 0;
	
	
	
	/**
	 * PHP STUFF
	 */
	public static int honorPoints = 0;//user score
	public static int initXP = 0;
	/// <summary>
	/// These URLs are built once, when the class is first used, from whatever Game.title holds at
	/// that moment.
	/// </summary>
	public static string phpPath = "https://gamestudio.example/games/" + Game.title + "/php/";
	public static string URL_playerUpdate = phpPath + "playerUpdate.php";
	public static string URL_getLeaders= phpPath + "getLeaders.php";
	public static string URL_getRank= phpPath + "getRank.php";
	public static string hash = "YOUR_SERVER_HASH";
	public static int curLevel = 0;
	public static int curRank = 0;
	public static int xp = 0;
	public static int xpNeeded = 0;
	public static int curMotorBucks=0;
	public static int totalMotorBucks=0;
	
	// Use this for initialization
	void Start ()
	{
		print("playerPrefQuality:" + PlayerPrefs.GetInt("qualityLevel"));

		g = FindObjectOfType(typeof(Game)) as Game;
		showWelcome();
	}
	
	/// <summary>
	/// PlayerPrefs returns an empty string for a missing key, so the welcome-back line appears only
	/// after a login has been saved on this device.
	/// </summary>
	private void showWelcome() {
		formText = string.Empty;
		savedLogin = PlayerPrefs.GetString("savedLogin");
		
		if(savedLogin != null && savedLogin.Length > 0) {
			formText = "Welcome back, " + savedLogin + "!";
		}
		
		formText += "\nPlease Login or Create a New Account";
	}
	
	void OnGUI ()
	{
		if(logged) {
			return;
		}
		
		// Read at the top of each OnGUI call; only the login mode uses it, as a shortcut for Sign
		// In.
		bool enter = (Event.current.type == EventType.keyDown && Event.current.keyCode == KeyCode.Return);

		GUI.skin = customSkin;
		
		//formtext popup that displays messages from server
		Rect textPos = new Rect((Screen.width - formTextWidth) / 2, Screen.height * yposCoef + height, 
		                        formTextWidth, height / 3);
		
		GUILayout.BeginArea(textPos);
		
		GUI.skin.textArea.alignment = TextAnchor.UpperCenter;
		GUILayout.TextArea(formText, GUILayout.Width(formTextWidth), GUILayout.Height(height / 3));
		
		GUILayout.EndArea();
		
		if(!PhotonNetwork.connected) {
			formText="...Connecting...";
			return;
		}
		
		// Swaps the placeholder for the greeting once connected; Login's own text starts with a
		// newline, so it does not match here and stays on screen.
		if(formText == "...Connecting...")
			showWelcome();
		
		if (lockForms)
			return;
		
		GUI.skin.textArea.alignment = TextAnchor.UpperLeft;

		Rect pos = new Rect((Screen.width - width) / 2, Screen.height * yposCoef, width, height);
		GUILayout.BeginArea(pos);
		
		GUILayout.BeginVertical();
		
		//LOGIN STUFF
		switch(guiMode) {
	
			case "login":
			GUILayout.Space(20);
			
			GUILayout.BeginHorizontal();
			GUILayout.Label("Login ID:", GUILayout.Width(width/2));
			formLogin = GUILayout.TextArea(formLogin, 24);
			
			//REMOVE ILLEGAL CHARS
			formLogin = Regex.Replace(formLogin, @"[^a-zA-Z0-9 ]", string.Empty );
			
			// An emptied login field is refilled from the saved login on the next frame, so after
			// a successful login it cannot stay blank.
			if(formLogin.Length == 0 && savedLogin != null) {
				formLogin = savedLogin;
			}
			
			GUILayout.EndHorizontal();
			
			GUILayout.BeginHorizontal();
			GUILayout.Label("Password:", GUILayout.Width(width/2));
			formPassword = GUILayout.TextArea(formPassword, 24);
			
			//REMOVE ILLEGAL CHARS
			formPassword = Regex.Replace(formPassword, @"[^a-zA-Z0-9 ]", string.Empty );

			GUILayout.EndHorizontal();
			
			GUILayout.BeginHorizontal();
			
			if(GUILayout.Button("New Account", GUILayout.Width(width/2))) {
				guiMode = "newAccount";
				
				formText = "\nEnter a new Login and Password.";
			}
			
			if(enter || GUILayout.Button("Sign In")) {
				// Sign In only needs more than three characters, while Create Account asks for
				// minPasswordLength, which is five.
				if(formPassword.ToCharArray().Length <= 3) {
					formText = "\nPlease enter your Password!";
				} else {
					StartCoroutine(Login());
				}
			}
			
			GUILayout.EndHorizontal();
			
			// The guest button is shown only while the password field is empty.
			if(formPassword.ToCharArray().Length == 0) {
				GUILayout.Space(20);
				if(GUILayout.Button("Play as Guest")) {
					honorPoints = 0;
					formLogin = string.Empty;
					logged = true;
					isGuest = true;
					updateXPstats();
					
					print("START phpLogin.isGuest=" + isGuest);
				}
			}
			
			break;
			
			
			
			/*****************************
			 * CREATE AN ACCOUNT
			 */
			case "newAccount":
			
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.Label("CREATING A NEW ACCOUNT");
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.Space(10);
			
			GUILayout.BeginHorizontal();
			GUILayout.Label("Login ID:", GUILayout.Width(width/3) );
			formLogin = GUILayout.TextArea(formLogin, 24);
			
			//REMOVE ILLEGAL CHARS
			formLogin = Regex.Replace(formLogin, @"[^a-zA-Z0-9 ]", string.Empty );

			GUILayout.EndHorizontal();
			
			GUILayout.BeginHorizontal();
			GUILayout.Label("Password:", GUILayout.Width(width/3));
			formPassword = GUILayout.TextArea(formPassword, 24);
			
			//REMOVE ILLEGAL CHARS
			formPassword = Regex.Replace(formPassword, @"[^a-zA-Z0-9 ]", string.Empty );

			GUILayout.EndHorizontal();
			
			GUILayout.BeginHorizontal();
			GUILayout.Label("Email (optional):", GUILayout.Width(width/3));
			formEmail = GUILayout.TextArea(formEmail, 32);
			
			//REMOVE ILLEGAL CHARS
			formEmail = Regex.Replace(formEmail, @"[^.@a-zA-Z0-9 ]", string.Empty );
			
			GUILayout.EndHorizontal();
			
			GUILayout.Space(20);
			
			GUILayout.BeginHorizontal();
			if(GUILayout.Button("Cancel")) {
				formText = "\nPlease Login or Create an Account";
				
				guiMode = "login";
			}
			
			if(GUILayout.Button("Create Account")) {
				if(formPassword.ToCharArray().Length < minPasswordLength) {
					formText = "PROBLEM!\nPassword must be at least " + minPasswordLength + " characters!";
				} else if(formEmail.ToCharArray().Length < minEmailLength) {
					formText = "\nPlease Provide an Email!";
				} else {
					// The same coroutine serves both modes; the posted guiMode field tells the
					// server whether to log in or create an account.
					StartCoroutine(Login());
				}
			}
			
			GUILayout.EndHorizontal();
			
			break;
		}
		
		GUILayout.EndVertical();
		
		GUILayout.EndArea();
	}
	
	/// <summary>
	/// Posts the form fields, polls until the request finishes, then either loads the player from a
	/// tilde-separated reply or sets formText from the server's keyword.
	/// </summary>
	private IEnumerator Login() {
		formText = "\n...Connecting...";
		
		WWWForm form = new WWWForm();
		form.AddField("hash", hash);

		form.AddField("formLogin", formLogin);
		form.AddField("formPassword", formPassword);
		form.AddField("formEmail", formEmail);
		
		form.AddField("guiMode", guiMode);
		
		print("path:" + phpPath + "playerLogin.php");
	   	www = new WWW(phpPath + "playerLogin.php", form);
		
		//WAIT ..web form load...
		while (!www.isDone && www.error == null) yield return null;

		//DB ERROR
		if (www.error != null || www.text == "dberror")
		{			
			formText = www.error + "\n ERROR! (Sorry) Email support at: support@gamestudio.example\nOr Play as a Guest!";
			www.Dispose();
		} else
		{

			//LOGIN SUCCESS
			if (readSavedPlayerData(www.text))
			{
				if(!alreadyLoggedIn()) {
					//SAVE LOGIN on this device
					PlayerPrefs.SetString("savedLogin", formLogin);
					
					formText = "\nWelcome Back, " + PlayerPrefs.GetString("nickname") + "!";
					lockForms = true;
					// Forms stay locked for one second so the welcome text shows before logged
					// hides the whole GUI.
					yield return new WaitForSeconds(1);
					
					logged = true;
					isGuest = false;
					Game.login = formLogin;
					print("Game.login=" + formLogin);
					
					updateXPstats();
					
					www.Dispose();
					yield return true;
					yield break;
				} else {
					formText = "PROBLEM!\nYou are already logged in!\nIf this seems to be an error, contact:\nsupport@gamestudio.example";
				}
			}
			
			//FAILED: the server's answer
			switch (www.text) {
			case "missingLoginOrPass":
				formText = "PROBLEM!\nYou must enter your Login and Password!";
					break;
			case "wrongPassword":
				formText = "PROBLEM!\nYour Login or Password is wrong!";
					break;
			case "noAccount":
				formText = "PROBLEM!\nWe cannot find that Login.\nHave you created an account?";
					break;
			case "createdAccount":
				
				
				formText = "\nWelcome To " + Game.title + "!";
						
				PlayerPrefs.SetString("savedLogin", formLogin);

				honorPoints = 0;
				updateXPstats();
				
				//nickname
				if(formLogin != null && formLogin.Length > 0) {
					PlayerPrefs.SetString("nickname", formLogin);
					PhotonNetwork.playerName = formLogin;
				}
				
				lockForms = true;
				yield return new WaitForSeconds(1);

				logged = true;
				isGuest = false;
				Game.login = formLogin;
				
				updateXPstats();
				
				break;
			case "accountAlreadyExists":
					formText = "PROBLEM!\nThat Login ID already exists!\n(Please choose another)";
				
					break;
			}
		
			www.Dispose();
		}

		formPassword = string.Empty;
	}

	/// <summary>
	/// Scans each listed Photon room's comma-separated "roomLogins" property and reports true on
	/// the first exact, case-sensitive match with formLogin; empty entries are skipped.
	/// </summary>
	public static bool alreadyLoggedIn() {
		RoomInfo[] rooms = PhotonNetwork.GetRoomList();
		
		foreach (RoomInfo room in rooms) {
		
			string roomLogins = room.customProperties["roomLogins"] as string;
			
			if (roomLogins != null) {

			    var split = roomLogins.Split(",".ToCharArray());
			    foreach (string login in split)
			    {
					if(login.Length <= 0 || login == string.Empty)
						continue;
					
					if(login == formLogin) {
						print("alreadyLoggedIn!!!");
						return true;
					}
				}
			}
		}
		
		return false;
	}

	
	/// <summary>
	/// Expects "nickname~xp", so "Ace~120" stores nickname Ace and sets honorPoints and initXP to
	/// 120. With no tilde it returns false; an empty nickname falls back to formLogin, and an XP
	/// part that is not a whole number makes int.Parse throw.
	/// </summary>
	private bool readSavedPlayerData(string webdata) {
		string[] playerList = webdata.Split(new Char[] { '~' });
		
		if(playerList.Length > 1) {
			if(playerList[0] != null && playerList[0].Length > 0) {
				PlayerPrefs.SetString("nickname", playerList[0]);
				PhotonNetwork.playerName = PlayerPrefs.GetString("nickname");
			} else {
				if(formLogin != null && formLogin.Length > 0) {
					PlayerPrefs.SetString("nickname", formLogin);
					PhotonNetwork.playerName = PlayerPrefs.GetString("nickname");
				}
				print("nickname data is missing!");
			}
			
			if(playerList.Length > 1 && playerList[1].Length > 0) {
				initXP = int.Parse(playerList[1]);
				honorPoints = initXP;
			    print ("honorPoints=="+honorPoints);
			    updateXPstats();
			} else {
				print("honorPoints data is missing!");
			}
			
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// System to get 0-based ranking (dense) for available Logins.
	/// This checks NETWORK, NOT PlayerPrefs.
	/// </summary>
	public IEnumerator UpdateRank()
	{	
		print("============= UpdateRank ==============");
		print("UpdateRank formLogin=" + formLogin);
		
		int rank=0;
		
		WWWForm form = new WWWForm();
		form.AddField("loginName", formLogin);
		
		WWW www = new WWW(URL_getRank, form);
		
		//WAIT ..web form load...
		while (!www.isDone && www.error == null) yield return null;
		
		
		//DB ERROR
		if (www.error != null || www.text == "dberror")
		{			
			print(www.error);
			www.Dispose();
		}
		else {
			string webdata = www.text;
			rank = int.Parse(webdata);
			
			www.Dispose();
			
			curRank = rank;
			
			Game.curRank = curRank;
			
			print("phpLogin.curRank:"+rank);
		}
		
	}

	
	/// <summary>
	/// Recomputes level, XP needed and upgrade budget from honorPoints and starts a rank refresh,
	/// so it should run after honorPoints changes.
	/// </summary>
	public static void updateXPstats() {
	
		xp = honorPoints;
		xpNeeded = Game.calcXPNeededForNextLevel(xp);
		curLevel = Game.calcLevel(xp);
		print("isGuest=" + isGuest);
		
		// The method is static, so it finds the phpLogin on the object named "Photon" to host the
		// rank coroutine.
		var phpObj = GameObject.Find("Photon").GetComponent<phpLogin>();
		
		if(phpObj != null)
			phpObj.StartCoroutine(phpObj.UpdateRank());
		
		//UPGRADE STATS based on bucks and level
		totalMotorBucks = 100 + Mathf.FloorToInt((curLevel*(curLevel+1))/2f) * Game.bucksPerLevel;
		
		//reset if necessary
		curMotorBucks=0;
		// With no car chosen, curMotorBucks stays zero and no upgrades are checked.
		if(Game.chosenCarNum > 0) {
			curMotorBucks = totalMotorBucks - getTotalBucksSpent();
			
			// Overspending, for example after losing levels, clears every upgrade of the current
			// car for this login.
			if(curMotorBucks < 0) {
				resetCurUpgrades();
			}
		}
		
		Game.curPlayerLevel = curLevel;

		
		//Update XP if it's active...
		Game g = (Game)FindObjectOfType(typeof(Game));
		if(g != null) {
		
			if(g.player != null) {
			
				g.player.assignLevel(xp);
				
			}
			
		}
		
		print ("updateXPstats:  xp:" + xp + " /" + xpNeeded + "  Level:" + curLevel);

	}
	
	/// <summary>
	/// For each upgrade slot, adds the cost of every step bought above the car's base level: base 2
	/// with 3 bought adds costForUpgrade(4), (3) and (2).
	/// </summary>
	public static int getTotalBucksSpent() {
		
		int totalBucksSpent=0;
		
		for(int i=1; i<=Game.totalUpgrades; i++) {
		
			string key = formLogin + "." + Game.chosenCarNum + "." + i;

			int baseUpgrade = Game.getBaseCarUpgrade(Game.chosenCarNum, i);
			int curUpgrade = PlayerPrefs.GetInt(key);
			
			for(int f=baseUpgrade+curUpgrade; f>baseUpgrade; f--) {
				totalBucksSpent += Game.costForUpgrade(f-1);
			}
		
		}
		
		print("TOTAL SPENT:" + totalBucksSpent);
		
		return totalBucksSpent;
		
	}
	
	/// <summary>
	/// Sets every upgrade slot of the current car to zero for the current login.
	/// </summary>
	public static void resetCurUpgrades() {
		
		for(int i=1; i<=Game.totalUpgrades; i++) {
	
			string key = formLogin + "." + Game.chosenCarNum + "." + i;
			
			PlayerPrefs.SetInt(key, 0);
			
		}
		
	}
	
	/// <summary>
	/// Calls updateXPstats first, which may reset upgrades, then writes each slot followed by a
	/// dot, such as "2.0.1.".
	/// </summary>
	public static string getUpgradesTxt() {
		
		string str="";
		updateXPstats();
		
		for(int i=1; i<=Game.totalUpgrades; i++) {
			
			string key = formLogin + "." + Game.chosenCarNum + "." + i;
			
			str += PlayerPrefs.GetInt(key) + ".";

		}
		
		return str;
		
	}
	
	/// <summary>
	/// Reads back the format getUpgradesTxt writes: "2.0.1." gives [2, 0, 1]. The empty piece after
	/// the last dot is never read, but fewer than Game.totalUpgrades numbers makes the index throw.
	/// </summary>
	public static int[] getUpgradesList(string upgradesTxt ) {
	
		int[] nums = new int[Game.totalUpgrades];
		
		for(int i=1; i<=Game.totalUpgrades; i++) {
		
			string str = upgradesTxt.Split(new Char[] { '.' })[i-1];
			
			nums[i-1] = int.Parse(str);
		
		}
		
		return nums;
		
		
	}
	
}
