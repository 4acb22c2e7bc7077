/*
 * Keeps one car in step across a Photon room. On creation it binds the car to its owner's view:
 * tag, name, team, level, upgrades and any flag the car already holds. After that it relays round,
 * battle, flag, race-finish, firing, damage and kill events as RPCs: a local method changes the
 * shared Game object, then sends an RPC whose handler repeats that change on the other clients.
 * The master client writes room custom properties (flag owners, team tallies, start time) and
 * assigns race ranks. Position, inputs and aim are streamed each serialization tick and applied
 * smoothly to remote copies in Update.
 */
using UnityEngine;
using System.Collections;

public class NetCar : Photon.MonoBehaviour
{	private GameObject photon;
	private ChatBraretia chat;
	private Car car;
	private Gun gun;
	private Game g;
	private GameManager gameManager;
	
	private TextMesh nametag;
	
	/// <summary>
	/// Time.time of the last capture this client accepted; zero means none yet, and both flagWon
	/// and RPCflagWon test it against an 8-second window.
	/// </summary>
	private float timeOfLastFlagWon=0f;
	
	private Vector3 correctPlayerPos = Vector3.zero; //We lerp towards this
	/// <summary>
	/// Last values read from the stream for a remote car; Update copies them onto the car and gun
	/// every frame.
	/// </summary>
	private Quaternion correctPlayerRot = Quaternion.identity;
	private float correctThrottle;
	private float correctSteer;
	private Vector3 correctAimPos = Vector3.zero;
	private bool correctTurboActive;
	
	
	void Awake() {
		print("NetCar:Awake()");
		
		// In the Garage level the PhotonView and this script are destroyed, so the car there runs
		// without network sync.
		if(Application.loadedLevelName=="Garage")
		{
			Destroy(gameObject.GetComponent("PhotonView"));
			Destroy(this);
		}else{
			g=FindObjectOfType(typeof(Game)) as Game; 
			// With networking off or no multiplayer mode the script disables itself before the
			// Photon lookups, leaving car null; OnPhotonInstantiate checks for that null.
			if(Game.dbNetOff || Game.multiplayerMode==string.Empty){ enabled=false; return; }
			//
			photon = GameObject.Find ("Photon");
			chat = photon.GetComponent<ChatBraretia>();
			gameManager = photon.GetComponent<GameManager>();
			//
			car=GetComponent<Car>();
			gun=car.gun;
			// Ownership sets the role: the owner's copy is the player, every other copy is a
			// network enemy driven by the stream.
			car.isPlayer=photonView.isMine;
			car.isNetEnemy=!photonView.isMine;
			if(!photonView.isMine){
				gameObject.tag="enemy";
			}else{
				gameObject.tag="Player";
			}
			// The view ID becomes the car's nameID, e.g. view 1001 gives "1001"; every RPC below
			// passes this string and finds the car again with g.getCarNamed.
			name=name+photonView.viewID;
			car.nameID=string.Empty+photonView.viewID;
			car.nickname=photonView.owner.name;
			if(car.isNetEnemy){
				// Only remote cars get a nametag reference, and Update writes to it only for
				// remote cars.
				nametag=car.tf.Find("Nametag").GetComponent<TextMesh>();
				nametag.text=string.Empty;
			}
			if( photonView.owner.customProperties["upgrades"]!=null )
			{		print ("Assigning Upgrades!");
					// Upgrades arrive as one string in the owner's "upgrades" property and are
					// parsed into an int list before being applied.
					int[] list = phpLogin.getUpgradesList((string)photonView.owner.customProperties["upgrades"]);
					car.assignUpgrades(list);
			}
		}
	}
	
	void OnPhotonInstantiate(PhotonMessageInfo info){
		// car is null when Awake returned early, so nothing here runs in that case.
		if(car==null){ 
			return; 
		}
		print ("INSTANTIATE:   Game.multiplayerMode="+Game.multiplayerMode+"   isMine:"+photonView.isMine);
		if(Game.multiplayerMode=="arena" && !photonView.isMine){
			// In arena mode a remote car takes its team from its owner's "teamName" property; the
			// local car is not reassigned here.
			string newTeamName=(string)photonView.owner.customProperties["teamName"];
			car.assignTeam(newTeamName);
		}
		if(photonView.owner.customProperties["honorPoints"]!=null )
		{ 
			// Honor points are stored as a string property; int.Parse throws on a non-numeric
			// value, and a missing value gives level 0.
			int hp=int.Parse((string)photonView.owner.customProperties["honorPoints"]);
			car.assignLevel(hp);
		}else{
			print("HONOR POINTS IS NULL___");
			car.assignLevel(0);
		}
		if(photonView.owner.customProperties["login"]!=null )
		{ 
			// isAdmin can only become true on the local copy.
			car.isAdmin=photonView.isMine && ((string)photonView.owner.customProperties["login"])=="siteadmin";
		}
		// A car created after the flag was grabbed gets it back: if the room's "flagOwner_<enemy
		// team>" entry equals this car's nameID, the "flag-<enemy team>" object is attached to it.
		if( PhotonNetwork.room.customProperties["flagOwner_"+car.enemyTeamName]!=null && ((string)PhotonNetwork.room.customProperties["flagOwner_"+car.enemyTeamName]).Equals(car.nameID) )
		{
			{
				GameObject flagGO = GameObject.Find("flag-"+car.enemyTeamName);
				Flag car_flag=flagGO.GetComponent<Flag>();
				car_flag.attachTo(car);
				car.flagAttached=car_flag;
			}
			//attach the flag directly
		}
	}
	
	void updateMode(string newMode){
		// Only the master client writes "curMode" to the room, and the "flagCaptured" mode is
		// never written.
		if(PhotonNetwork.isMasterClient)
		{
			if(newMode=="flagCaptured"){
				print("--NEW:isMasterClient:  do not update room props for flagCaptured mode");
				return;
			}
			gameManager.setMyRoomProp("curMode",newMode);
			print ("__updateMode:"+newMode);
		}
	}
	
	/// <summary>
	/// Resets the round here, tells every other client to do the same, and shows the player list
	/// for 10; RPCnextRound repeats both steps on the receivers.
	/// </summary>
	void nextRound() { 
		print ("nextRound()");
		g.resetRound();
		photonView.RPC("RPCnextRound",PhotonTargets.Others); 
		gameManager.cDisplayPlayers=10f;
	}
	
	[RPC]
	void RPCnextRound() { 
		print ("RPCnextRound()");
		g.resetRound();
		gameManager.cDisplayPlayers=10f;
	}
	
	/// <summary>
	/// Clears the sorted list, this player's props and the four team tallies, and puts zeros into
	/// the room's property table before refreshing the display.
	/// </summary>
	void resetBattleStats(){
			print("resetBattleStats.. isMaster=="+PhotonNetwork.isMasterClient);
			{
				gameManager.sortedPlayerList = null;
				print("gameManager.sortedPlayerList="+gameManager.sortedPlayerList);
				gameManager.resetMyProps();
				g.teamBlueKills=0;
				g.teamRedKills=0;
				g.teamBlueFlags=0;
				g.teamRedFlags=0;
				PhotonNetwork.room.customProperties["blueKills"]=0;
				PhotonNetwork.room.customProperties["redKills"]=0;
				PhotonNetwork.room.customProperties["blueFlags"]=0;
				PhotonNetwork.room.customProperties["redFlags"]=0;
				g.updateTeamStats();
			}
	}
	
	void resetBattle() { 
		print ("NetCar: resetBattle()");
		g.resetBattle();
		photonView.RPC("RPCresetBattle",PhotonTargets.Others); 
	}
	
	[RPC]
	void RPCresetBattle() { 
		//RESET Battle  ~-5 seconds before the battle officially begins
		print ("================== RECIEVED resetBattle from MASTER (or any player who noticed curTimeLeft<-5) ======================");
		print ("RPCresetBattle()");
		g.resetBattle();
	}
	
	/// <summary>
	/// Every client stamps its start from PhotonNetwork.time, the room's shared server clock; only
	/// the master publishes the value as the "startTime" room property.
	/// </summary>
	void resetClock(){
		print ("NetCar: resetClock!");
		g.startTime=PhotonNetwork.time;
		gameManager.startClock();
		if( PhotonNetwork.isMasterClient )
		{
			PhotonNetwork.room.customProperties["startTime"]=g.startTime;
			PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.customProperties);
			print("isMasterClient, so updating the custom room property 'startTime'");
		}else{
			print("is NOT MasterClient, so setting the custom room property as: PhotonNetwork.time: "+g.startTime);
		}
	}
	
	void startRace() { 
		print ("NetCar: startRace()");
		g.StartRace();//starts the race clock!
		photonView.RPC("RPCstartRace",PhotonTargets.Others); 
	}
	
	[RPC]
	void RPCstartRace() { 
		print ("RPCstartRace()");
		g.StartRace();//starts the race clock!
	}
	
	/// <summary>
	/// Records the grabbing car's nameID under "flagOwner_&lt;flagName&gt;"; a null car changes
	/// nothing. In this script it is only called on the master client.
	/// </summary>
	void updateFlagOwner(string flagName,Car grabCar) { 
		if(grabCar){
			print("updateFlagOwner:"+flagName+":"+grabCar);
			PhotonNetwork.room.customProperties["flagOwner_"+flagName]=grabCar.nameID;
			PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.customProperties);
		}
	}
	
	void removeFlagOwner(string flagName) {
		if(PhotonNetwork.isMasterClient){
			print("removeFlagOwner:"+flagName);
			// An empty string marks a flag as unowned, so the nameID comparison in
			// OnPhotonInstantiate no longer matches any car.
			PhotonNetwork.room.customProperties["flagOwner_"+flagName]=string.Empty;
			PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.customProperties);
		}
	}

	void addMyHonorPoints(){
		//always add for battle mode.... and only once for race mode
		print ("____addMyHonorPoints____");
		// addedMyHonorPoints makes every call after the first in a round return without adding XP.
		if(g.player.addedMyHonorPoints){
			print ("ERROR:  addMyHonorPoints must only be called once!  ABORT!!");
			return;
		}
		g.player.addedMyHonorPoints=true;
		// Race XP comes from the finishing rank; other modes add flagsWon × flagWinBonusCoef
		// truncated to int, e.g. 2 flags with a coefficient of 37.5 add 75.
		if(Game.multiplayerMode=="race"){
			print ("car.rankWon="+car.rankWon);
			g.player.xpEarned += gameManager.getMyRankPointsEarned( car.rankWon );
			print ("-- RACE MODE -->>> addMyHonorPoints g.player.xpEarned:"+g.player.xpEarned);
		}else{
			g.player.xpEarned += (int)(g.player.flagsWon*Game.flagWinBonusCoef);
		}
		// Being on the winning team doubles the whole round total, kill XP included, e.g. 150
		// becomes 300.
		if(g.winningTeam!=null && g.winningTeam!=string.Empty && (g.player.teamName==g.winningTeam) )
		{
			g.player.xpEarned*=2;
		}
		
		// The round total is added to honor points, then published as string player properties and
		// saved.
		phpLogin.honorPoints += g.player.xpEarned;//use the actual honor points earned, which are now stored in player.xpEarned
		phpLogin.updateXPstats();
		
		gameManager.setMyCustomProp("honorPoints",string.Empty+phpLogin.honorPoints);
		print("INFORMING everyone about my new honorPoints:"+phpLogin.honorPoints);
		gameManager.setMyCustomProp("xpEarned",string.Empty+g.player.xpEarned);
		print("INFORMING everyone about my new xpEarned (TOTAL XP FOR THIS ROUND):"+g.player.xpEarned);
		
		gameManager.startSavePlayerData();
		g.player.dataSaved=true;
	}
	
	void flagGrab() { 
		
		if(g.mode!="battle")
			return;
		string grabMsg = g.player.nickname+" grabbed "+g.player.enemyTeamName+" flag!";
		if(string.Equals(g.mode,"battle")){
			g.inform (grabMsg,1);
		}
		photonView.RPC("RPCflagGrab",PhotonTargets.Others,new object[]{g.player.nameID,grabMsg});
		
		// When the grabber is the master the owner is recorded here; otherwise the master records
		// it while handling RPCflagGrab.
		if(PhotonNetwork.isMasterClient){	updateFlagOwner(g.player.enemyTeamName,g.player);		}
	}
	
	[RPC]
	void RPCflagGrab(string carName,string msg) { 
		
		if(string.Equals(g.mode,"battle") ){
			g.inform (msg,1);
		}
		
		// The grabber is found by nameID and gets its enemy team's flag object; an unknown name is
		// ignored.
		Car attachCar = g.getCarNamed(carName);
		if(attachCar){
			GameObject flagGO = GameObject.Find("flag-"+attachCar.enemyTeamName);
			Flag flag=flagGO.GetComponent<Flag>();
			
			flag.attachTo(attachCar);
			attachCar.flagAttached=flag;
			gameManager.cDisplayPlayers=10f;
			
			if(PhotonNetwork.isMasterClient){	updateFlagOwner(attachCar.enemyTeamName,attachCar);		}
		}
	}
	
	public void sortThePlayerList() { 
		print ("NetCar: invoking sortThePlayerList() in GameManagerRace");
		StartCoroutine(gameManager.refreshSortThePlayerList());
	}
	
	void rankWon() { 
		
        gameManager.finish();
		
		// The finishing driver reports its nameID and elapsed time only to the master client,
		// which decides the rank.
		photonView.RPC("RPCrankWon",PhotonTargets.MasterClient,new object[]{g.player.nameID,g.elapsedTime});
	}
	
	[RPC]
	
	void RPCrankWon( string rankWonCarName,
	
	double elapsedTime ) { 
		print ("MasterClient=> RPCrankWon: "+rankWonCarName+" ... elapsedTime:"+elapsedTime);
		// A reported time more than 3 s below the master's own elapsed time is replaced by the
		// master's time: master 62.0 with a report of 58.5 gives 62.0, but a report of 60.0 (2 s
		// early) is kept.
		if(elapsedTime<g.elapsedTime){
			print ("MasterClient=> RPCrankWon: time discrepancy="+(g.elapsedTime-elapsedTime));
			if( (g.elapsedTime-elapsedTime) > 3 ){//no more than 3 seconds early!
				elapsedTime=g.elapsedTime;
			}
		}
		// Finish times must increase strictly by rank: a time at or below prevRankTime becomes
		// prevRankTime + 0.10, e.g. 61.0 after 61.2 becomes 61.3.
		if( elapsedTime <= gameManager.prevRankTime ){
			print("RPCrankWon=> WARNING: elapsedTime<=prevRankTime for this player! (ADJUSTING) "+rankWonCarName);
			elapsedTime=gameManager.prevRankTime + 0.10;
		}
		// The master's counter supplies the next rank, which is broadcast to all clients including
		// the master.
		Game.rankCount++;
		photonView.RPC("RPCrankWonInform",PhotonTargets.All,new object[]{rankWonCarName,Game.rankCount,elapsedTime});
		print ("XXXX CALL:RPCrankWonInform: "+rankWonCarName+":"+Game.rankCount+":"+elapsedTime);
	}
	
	[RPC]
	void RPCrankWonInform( string rankWonCarName,int rankNum,double elapsedTime ) { 
		// The local counter only rises, to the highest rank received so far.
		if(rankNum>Game.rankCount){
			Game.rankCount=rankNum;
		}
		Car rankWonCar = g.getCarNamed(rankWonCarName);
		if(!rankWonCar){ Debug.Log ("RPCrankWonInform:Warning:  a car is missing! -> "+rankWonCarName); return; }
		rankWonCar.rankWon=rankNum;
		rankWonCar.rankWonElapsedTime=elapsedTime;
		// totalRacers only grows, up to the current number of players in the room.
		if( Game.totalRacers<PhotonNetwork.playerList.Length ){
			Game.totalRacers=PhotonNetwork.playerList.Length;
			print ("Game.totalRacers="+Game.totalRacers);
		}
		print ("---RPCrankWonInform-----------");
		print ("rankWonCarName:"+rankWonCarName);
		print ("rankWon:"+rankWonCar.rankWon);
		print ("rankWonElapsedTime:"+rankWonCar.rankWonElapsedTime);		
		// The finishing player stores rank and time as player properties and collects XP once;
		// other clients only show a message.
		if(rankWonCar==g.player){			
			gameManager.setMyCustomProp("rankWonElapsedTime",string.Empty+elapsedTime);
			gameManager.setMyCustomProp("rankWon",string.Empty+rankNum);
			
			addMyHonorPoints();
			print("-- ADDED HONOR POINTS --");
			print("TODO: update the player's clock display to the now adjusted, authoritated elapsed time");
		}else{
			string rankNumText=string.Empty;
			// Ranks 1 to 3 get their own suffix and every other rank takes "th", e.g. 4 gives
			// "4th".
			switch(rankNum){
			case 1: rankNumText="1st"; break;
			case 2: rankNumText="2nd"; break;
			case 3: rankNumText="3rd"; break;
			default: rankNumText=rankNum+"th"; break;
			}
			string rankWonMsg = rankWonCar.nickname+" finished "+rankNumText+" place!";
			
			g.inform (rankWonMsg,4);
		}

		sortThePlayerList();
	}
	
	void flagWon() { 
		// A capture less than 8 s after the previous one makes this client reset its props and
		// leave the room instead of scoring.
		float checkTime=Time.time-timeOfLastFlagWon;
		if(checkTime<8){ 
			//leave pronto!
			gameManager.resetMyProps();
			StartCoroutine( gameManager.LeaveRoom() );
			return; 
		}else{
			timeOfLastFlagWon=Time.time;
		}
		// The timestamp is updated before the mode check, so a capture outside battle mode also
		// starts the window.
		if(!string.Equals(g.mode,"battle")){			
			return;
		}
		Car player=g.player;
		player.flagsWon++;
		string winMsg = player.nickname+" captured the flag! +1 "+player.teamName+" Team!";
		photonView.RPC("RPCflagWon",PhotonTargets.Others,new object[]{g.player.nameID,winMsg});
		g.inform (winMsg,5);
		
		// The capturer's team becomes the winner; flag tallies only count the teams "red" and
		// "blue".
		g.winningTeam=player.teamName;
		g.flagCaptured();		
		if(g.winningTeam=="red"){ g.teamRedFlags++;		}
		else if(g.winningTeam=="blue"){ g.teamBlueFlags++;		}
		g.updateTeamStats();
		gameManager.setMyCustomProp("flagsWon",string.Empty+g.player.flagsWon);
	}

	[RPC]
	void RPCflagWon(string winningCarName,string msg) { 
		
		// Receipts within 8 s of the last capture are dropped. Only a local flagWon starts the
		// timestamp, so while it is zero every receipt is accepted.
		if(timeOfLastFlagWon!=0){
			float checkTime=Time.time-timeOfLastFlagWon;
			if(checkTime<8){ 
				return; 
			}else{
				timeOfLastFlagWon=Time.time;
			}
		}
		
		Car winningCar = g.getCarNamed(winningCarName);
		if(!winningCar){ Debug.Log ("RPCflagWon:Warning:  a car is missing! -> "+winningCarName); return; }
		// The capture is sent to Others, so the winner's own copy has already scored in flagWon.
		if(winningCar==g.player){
			print("WARNING: receiving RPCflagWon, but i am the winner!  ABORTing");
			return;
		}
		// The carried flag goes back to the object named "BaseTeam-<enemy team>".
		if(winningCar.flagAttached){
			winningCar.flagAttached.attachTo(GameObject.Find("BaseTeam-"+winningCar.enemyTeamName));
			winningCar.flagAttached=null;
		}
		
		g.inform (msg,5);
		
		g.winningTeam=winningCar.teamName;
		g.flagCaptured();
		if(g.winningTeam=="red"){ g.teamRedFlags++;		}
		else if(g.winningTeam=="blue"){ g.teamBlueFlags++;		}
		g.updateTeamStats();
	}

	void showFire(ArrayList p) {
		// p[0] must be the firing Car. The RPC goes to all clients, but the handler skips the
		// local player and cars with distToCam of 1000 or more.
		Car carFiring = (Car)p[0];
		photonView.RPC ("RPCshowFire",PhotonTargets.All,new object[]{carFiring.nameID});
	}

	[RPC]
	void RPCshowFire(string carFiring_Name) {
		Car carFiring=g.getCarNamed(carFiring_Name);
		if(carFiring && carFiring!=g.player && carFiring.distToCam<1000  ){
			carFiring.gun.showFire();
		}
	}

    void updateTeamStats()
    {
		// The master mirrors the four local tallies into the room properties.
		if(PhotonNetwork.isMasterClient){
			PhotonNetwork.room.customProperties["blueKills"]=g.teamBlueKills;
			PhotonNetwork.room.customProperties["redKills"]=g.teamRedKills;
			PhotonNetwork.room.customProperties["blueFlags"]=g.teamBlueFlags;
			PhotonNetwork.room.customProperties["redFlags"]=g.teamRedFlags;
			PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.customProperties);
		}
    }

	void netSelfDestruct(string msg) {
		// Receivers put the car's nickname in front of msg, show it in battle or race mode and set
		// that car's health to 0.
		if(g.player!=null)
			photonView.RPC("RPCselfDestruct",PhotonTargets.Others,new object[]{g.player.nameID,msg});
	}

	[RPC]
	void RPCselfDestruct(string carName,string msg) { 
		if(!g.getCarNamed(carName)){ Debug.Log ("RPCselfDestruct:Warning:  a car is missing! -> "+carName); return; }
		msg = g.getCarNamed(carName).nickname+" "+msg;
		if(g.mode=="battle" || g.mode=="race")	g.inform (msg,1);
		g.getCarNamed(carName).updateHealth(0f);
	}

	void doDamage(ArrayList p) {
		// The ArrayList must hold the attacker Car, the target Car and a boxed float damage;
		// unboxing anything but a float throws.
		Car carDamaging = (Car)p[0];
		Car carDamaged  = (Car)p[1];
		float dmg=		  (float)p[2];
		photonView.RPC("RPCdoDamage",PhotonTargets.All,new object[]{carDamaging.nameID,carDamaged.nameID,dmg,carDamaged.health});
	}

	[RPC]
	void RPCdoDamage(string carName1,string carName2,float dmg,float newCar2health,PhotonMessageInfo info) {
		Car carDamaging = g.getCarNamed(carName1);
		Car carDamaged  = g.getCarNamed(carName2);
		
		if(!carDamaging || !carDamaged){ 
			Debug.Log ("Warning:  a car is missing! -> "+carDamaging+":"+carDamaged); 
			return; 
		}
		// Every client queues the target on the attacker's gun, but only the damaged car's owner
		// applies the damage.
		carDamaging.gun.queueTarget(carDamaged);
		if( carDamaged==g.player && g.player.isActive){
			g.player.addHealth(dmg);
			// The owner broadcasts the resulting health. At zero or below it broadcasts the kill
			// and credits the other team, e.g. a red victim adds a blue kill.
			photonView.RPC("RPCnewHealth",PhotonTargets.All,new object[]{g.player.nameID,g.player.health});
			if(g.player.health<=0)
			{
				photonView.RPC("RPCnewKill",PhotonTargets.All,new object[]{carDamaging.nameID,carDamaged.nameID});
				if(g.player.teamName!=string.Empty){
					if(g.player.teamName=="red"){	g.teamBlueKills++;	}
					else if(g.player.teamName=="blue"){	g.teamRedKills++;	}
					g.updateTeamStats();
				};
			}
		}
	}

	[RPC]
	void RPCnewKill(string carNameKiller,string carNameKilled) { 
		
		print ("RPCnewKiller:"+carNameKiller);
		Car carKiller = g.getCarNamed(carNameKiller);
		Car carKilled = g.getCarNamed(carNameKilled);
		
		if(!carKiller || !carKilled){ 
			Debug.Log ("RPCnewKill:Warning:  a car is missing! -> "+carKiller+":"+carKilled); 
			return; 
		}
		
		// Every client counts the kill, but only the killer's client works out XP.
		carKiller.killsWon++;
		if(carKiller==g.player){
			gameManager.setMyCustomProp("killsWon",string.Empty+g.player.killsWon);
			int killXP=carKilled.xpEarnedForDeath;
			// Base XP is the victim's death value plus 5 per victim level, e.g. 50 + 4×5 = 70.
			killXP+=carKilled.curLevel*5;

			// Each level the killer is above the victim costs 10; each level below adds 30. A
			// level-6 killer against level 4 gives 70 − 20 = 50.
			int levelDiff=g.player.curLevel-carKilled.curLevel;
			if(levelDiff>0){
				killXP-=(10*levelDiff);
			}else if(levelDiff<0){
				killXP+=(-levelDiff*30);
			}
			//
			int murderBonus = Mathf.Clamp(carKilled.killsWon * 100,0,1000);
			print ("killerMenaceBonus:"+murderBonus);
			killXP += murderBonus;
			
			if(Game.arenaMode=="ctf"){
				Car myTeamFlagger = g.getTeamFlagger(g.player.teamName);
				if(myTeamFlagger!=null && myTeamFlagger!=g.player){
					float distToTeamFlagger=Vector3.Distance(carKilled.tf.position,myTeamFlagger.tf.position);
					if(distToTeamFlagger<2000f){
						// In ctf, killing within 2000 units of a teammate flag carrier adds 20% of
						// the remaining distance plus 1.5× kill XP, e.g. at 1500 units with 350
						// XP: 100 + 525 = 625.
						int distXPbonus = Mathf.FloorToInt( ( 2000 - distToTeamFlagger ) * 0.20f );
						distXPbonus += Mathf.FloorToInt( killXP * 1.5f );
						print ("teamFlaggerAssistXP="+distXPbonus);
						
						g.inform ("You earned Flag-Assist-XP bonus: +"+distXPbonus+"xp !");
						
						killXP+=distXPbonus;
					}
					print ("distToTeamFlagger="+distToTeamFlagger);
				}else{
					print ("teamFlagger="+myTeamFlagger);
				}
			}
			// A victim killed again under 100 s after its last death scales positive XP by
			// seconds/100, e.g. 350 at 40 s becomes 140.
			if(killXP>0 && carKilled.secsSinceKilled<100f){
				print("PENALTY: carKilled.secsSinceKilled:"+carKilled.secsSinceKilled+"<100 .. adjusting XP earnings from:"+killXP);
				killXP=(int)(killXP*(carKilled.secsSinceKilled*0.01));
				print("...TO ONLY:"+killXP);
			}
			carKilled.secsSinceKilled=0f;
			// The floor of 10 applies before the flag-holder bonus, so that bonus is always added
			// in full.
			if(killXP<10){ killXP=10;		}
			
			if(carKilled.killedHoldingFlag){ killXP+=Game.xpEarnedForKillingFlagHolder;   }
			g.player.xpEarned += killXP;
			
			// The kill display shows the XP scaled by xpCoef and floored.
			gameManager.informKillTexture (Mathf.FloorToInt( killXP * Game.xpCoef ) );
			
			carKilled.killedHoldingFlag=false;
			print("YOU killed "+carKilled+" EARNED: "+killXP+"  holdingFlag:"+carKilled.killedHoldingFlag+"  NEW xpEarned TOTAL: "+g.player.xpEarned);
		}
		string killMsg = carKilled.nickname+" was killed by "+carKiller.nickname+"!  +1 "+carKiller.teamName+" Team!";
		if(g.mode=="battle")	g.inform (killMsg,2);
	}

	[RPC]
	void RPCnewHealth(string carName,float newHealth) { 
		Car c = g.getCarNamed(carName);
		if(!c){ Debug.Log ("RPCnewHealth:Warning:  a car is missing! -> "+c); return; }
		// The owner already set its own health and counted the kill in RPCdoDamage, so each client
		// counts a death once.
		if(c!=g.player){
			c.updateHealth(newHealth);
			if(newHealth<=0){
					if(c.teamName=="red"){	g.teamBlueKills++;	}
					else if(c.teamName=="blue"){	g.teamRedKills++;	}
					g.updateTeamStats();
			}
		}
		
	}

	[RPC]
	void SendDebugMessage(string text, PhotonMessageInfo info) { 
		Debug.Log("["+info.sender+"] " +text); 
	}

	/// <summary>
	/// Sends text to every client, where SendDebugMessage logs it with the sender in front.
	/// </summary>
	void RPCsendDbMsg(string txt) { photonView.RPC("SendDebugMessage",PhotonTargets.All,new object[]{txt}); }
	
	void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{	if(car.carTypeNum==Car.CarType.SPEC) return;
		if( !car.isActive ) return;
		
        if (stream.isWriting) { //write to network
            // The seven values must be written and read in the same order and types; velocity is
            // applied on receipt, the rest is buffered for Update.
            stream.SendNext(transform.position);
            stream.SendNext(transform.rotation);
            stream.SendNext(rigidbody.velocity);
            
            stream.SendNext(car.throttle);
            stream.SendNext(car.steer);
			
            stream.SendNext(gun.aimPos);
            stream.SendNext(car.turboActive);
            
        } else { //update players
            correctPlayerPos = (Vector3)stream.ReceiveNext();
            correctPlayerRot = (Quaternion)stream.ReceiveNext();
            rigidbody.velocity = (Vector3)stream.ReceiveNext();
            
            correctThrottle = (float)stream.ReceiveNext();
            correctSteer = (float)stream.ReceiveNext();
            
            correctAimPos = (Vector3)stream.ReceiveNext();
            correctTurboActive = (bool)stream.ReceiveNext();
        }
	}
	
	void Update () { 
		if(car.carTypeNum==Car.CarType.SPEC) return;
		if(!car.isActive){
			// The target height is overwritten while the car is inactive; the smoothing below runs
			// only for active, unhidden remote cars.
			correctPlayerPos.y=999999f; 
		};
        if(!photonView.isMine && car.isActive && car.cHideMe == 0 ) {
			// Under 20 units away the car lerps 5×deltaTime of the gap per frame (about 8% at 60
			// fps), farther away it snaps; rotation does the same below 15° at 10×deltaTime.
			if(Vector3.Distance(transform.position,correctPlayerPos)<20f){
	            transform.position = Vector3.Lerp(transform.position, correctPlayerPos, Time.deltaTime * 5f);
			}else{
				transform.position=correctPlayerPos;
			}
			if(Quaternion.Angle(transform.rotation,correctPlayerRot)<15f)
			{
            	transform.rotation = Quaternion.Lerp(transform.rotation, correctPlayerRot, Time.deltaTime * 10f );
			}else{
	            transform.rotation = correctPlayerRot;
			}
			
			car.throttle=correctThrottle;
			// Streamed turbo goes to muTurboActive, not to turboActive, which only the owner
			// sends.
			car.muTurboActive=correctTurboActive;
			car.steer=correctSteer;

			if(gun!=null)
				gun.aimPos=correctAimPos;
			
			// The nametag reads "nickname - level"; it exists only on remote cars, which are the
			// only ones that reach this line.
			nametag.text = car.nickname+" - "+car.curLevel;
			
        }
	}
}
