/*
 * Builds, tunes and drives a two-wheeled 2D race car, for either a local player, a bot or a copy
 * owned by another network peer. Awake stores the base power and decides ownership, and Start then
 * takes one of three paths: a player car loads its parts, engine, rims, decals, gears and colors
 * from PlayerPrefs keys prefixed with the object name and sends them to peers, a bot randomizes
 * them, and a remote copy is moved to the bot spawn. Update handles manual shifting, while
 * FixedUpdate runs nitro, wheel smoke, turbo and engine sound. FixedUpdate also turns
 * EngineSound.pitch into wheel torque, so the audio pitch acts as the engine's RPM. Other peers
 * get horizontal velocity through OnSerializeNetworkView and replay looks and effects through the
 * Sync RPCs.
 */
using UnityEngine;
using System.Collections;

public class CarController : MonoBehaviour {

	/// <summary>
	/// True when this instance is simulated here: the owning peer in network mode, or always when
	/// playing offline. Only instances with this set run the driving block of FixedUpdate.
	/// </summary>
	public bool isMine;
	public NetworkView netview;

	//---------
    public int price;

    /// <summary>
    /// This class only reads Gas and Brake and never assigns them.
    /// </summary>
    public bool Gas;
    public bool Brake;
    public bool Bot;

    public Rigidbody2D FrontWheel;
    public Rigidbody2D RearWheel;

    public ParticleSystem Fsmoke;
    public ParticleSystem Rsmoke;
    public AudioSource Skid;

    public WheelJoint2D FSpring;
    public WheelJoint2D RSpring;

	/// <summary>
	/// Divided by 7000 to give the pitch ceiling, so 7000 gives 1.0 and 8400 gives 1.2. LoadGearBox
	/// replaces it with the saved value.
	/// </summary>
	public int MaxRPM = 7000;
	public float HP;
	/// <summary>
	/// Base power captured in Awake, so LoadEnginePower adds upgrades to it instead of stacking
	/// them on an already upgraded HP.
	/// </summary>
	public float FactoryHP;
	/// <summary>
	/// Share of drive torque sent to the rear wheel, with the front getting 1 - DriveTrain: 1 is
	/// rear drive only, and 0.5 is an even split.
	/// </summary>
	public float DriveTrain = 1f;
	public float boost; 
	/// <summary>
	/// Turbo boost, from TurboStage * 0.4. Any value above 0 enables the blow-off sound on upshifts
	/// and the turbo whine.
	/// </summary>
	public float bar;
	public int nitroPower;
	/// <summary>
	/// Used directly as a 0/1 multiplier in the torque formula, so values other than 0 or 1 would
	/// scale the nitro push.
	/// </summary>
	public int nitroActive; //0 = OFF : 1 = ON
	/// <summary>
	/// Drained by 0.02 each physics step while nitro is on, so the starting 3 lasts 150 steps.
	/// </summary>
	public float nitroAmount;

	/// <summary>
	/// Each entry is the speed cap of that gear in Speed units. Drive torque stops once Speed
	/// reaches Gears[GearIndex], and engine pitch is proportional to Speed / Gears[GearIndex].
	/// </summary>
	public float[] Gears;
	public int GearIndex;
	public float ShiftTime;

	public AudioSource EngineSound;
	/// <summary>
	/// True for ShiftTime seconds during a shift. While it is set FixedUpdate applies no drive
	/// torque and runs the clutch-in sound logic instead.
	/// </summary>
	public bool Clutch;
	public AudioSource BOV;
	public AudioSource Turbo;
	/// <summary>
	/// Detached from the car in Start and moved along the ground each physics step. SetNeonColor
	/// also tints it, so it doubles as the under-glow.
	/// </summary>
	public GameObject Shadow;			
    public float Speed;
   	public ParticleSystem BackFire;

	//Tuning:
	//---------
    public GameObject[] f_bumpers;
	public GameObject[] r_bumpers;
	public GameObject[] sideskirts;
	public GameObject[] hoods;
	public GameObject[] trunks;
	public GameObject[] wings;	
	public GameObject[] headlights;
	public GameObject[] taillights;

	/// <summary>
	/// Selected indices into the matching part arrays. ResetTuning loads them from PlayerPrefs, and
	/// SyncTuning sends them to peers.
	/// </summary>
	public int f_bumper;
	public int r_bumper;
	public int sideskirt;
	public int hood;
	public int trunk;
	public int wing;
	public int headlight;
	public int taillight;
	public int rims;

	public Sprite[] decals;
	public GameObject sticker_prefab;
	public PhysicsMaterial2D f_tire;
	public PhysicsMaterial2D r_tire;
	public bool DragTires;

	public Color BackFireColor;
	public Color NitrousColor;

	//--------
	public void SetFrontBumper(int a){
		// Every Set* part method works the same way: hide every variant, then show the one at
		// index a. An index outside the array throws, and an empty array throws even for 0.
		for (int i = 0; i < f_bumpers.Length; i++) {
			f_bumpers[i].SetActive(false);
		}
		f_bumpers[a].SetActive(true);
	}

	public void SetRearBumper(int a){
		for (int i = 0; i < r_bumpers.Length; i++) {
			r_bumpers[i].SetActive(false);
		}
		r_bumpers[a].SetActive(true);
		
	}

	public void SetSideSkirt(int a){
		for (int i = 0; i < sideskirts.Length; i++) {
			sideskirts[i].SetActive(false);
		}
		sideskirts[a].SetActive(true);
		
	}
	
	public void SetHood(int a){
		for (int i = 0; i < hoods.Length; i++) {
			hoods[i].SetActive(false);
		}
		hoods[a].SetActive(true);
		
	}
	
	public void SetTrunk(int a){
		for (int i = 0; i < trunks.Length; i++) {
			trunks[i].SetActive(false);
		}
		trunks[a].SetActive(true);
		
	}
	
	public void SetWing(int a){
		for (int i = 0; i < wings.Length; i++) {
			wings[i].SetActive(false);
		}
		wings[a].SetActive(true);
		
	}
	
	public void SetHeadLight(int a){
		for (int i = 0; i < headlights.Length; i++) {
			headlights[i].SetActive(false);
		}
		headlights[a].SetActive(true);
		
	}
	
	public void SetTailLight(int a){
		for (int i = 0; i < taillights.Length; i++) {
			taillights[i].SetActive(false);
		}
		taillights[a].SetActive(true);
	}


	public void ResetTuning(){
		// PlayerPrefs.GetInt returns 0 for a key never saved, so an unsaved car shows the first
		// variant of each part.
		f_bumper = PlayerPrefs.GetInt(this.gameObject.name + "front bumper");
		r_bumper = PlayerPrefs.GetInt(this.gameObject.name + "rear bumper");
		sideskirt = PlayerPrefs.GetInt(this.gameObject.name + "sideskirt");
		hood = PlayerPrefs.GetInt(this.gameObject.name + "hood");
		trunk = PlayerPrefs.GetInt(this.gameObject.name + "trunk");
		wing = PlayerPrefs.GetInt(this.gameObject.name + "wing");
		headlight = PlayerPrefs.GetInt(this.gameObject.name + "head light");
		taillight = PlayerPrefs.GetInt(this.gameObject.name + "tail light");
		SetFrontBumper(f_bumper);
		SetRearBumper(r_bumper);
		SetSideSkirt(sideskirt);
		SetHood(hood);
		SetTrunk(trunk);
		SetWing(wing);
		SetHeadLight(headlight);
		SetTailLight(taillight);
	}
	
	//------

	public IEnumerator ShotBackFire(){
		// Fires only half the time, after a random 0.01–0.15 s delay. The colour is set on every
		// call because ShotNitroFire recolours the same particle system.
		if (Random.Range(0f, 1f) >= 0.5f) {
			yield return new WaitForSeconds(Random.Range(0.01f, 0.15f));
			BackFire.startColor = BackFireColor;
			BackFire.Emit(3);
			BackFire.GetComponent<AudioSource>().volume = 3f;
			BackFire.GetComponent<AudioSource>().Play();
		}
	}

	public void ShotNitroFire(){
		// Reuses the backfire particle system, recoloured, and emits one particle per call.
		// FixedUpdate calls it every step while nitro burns.
		BackFire.startColor = NitrousColor; 
		BackFire.Emit(1);
	}
	
	//------
	void Awake () {
		// Must run before anything changes HP, otherwise upgrades would be counted in the base.
		FactoryHP = HP;
		nitroAmount = 3f;
		Skid.minDistance = 7f;

		netview = GetComponent<NetworkView>();
		netview.stateSynchronization = NetworkStateSynchronization.Unreliable;
		// Observing this component is what makes Unity call OnSerializeNetworkView. Unreliable
		// sync at 40 sends per second lets stale updates be dropped rather than resent.
		netview.observed = GetComponent<CarController>();
		Network.sendRate = 40;

		// A "Network" flag of 1 means the NetworkView decides ownership. Any other value treats
		// the car as local.
		if(PlayerPrefs.GetInt ("Network") == 1){
			isMine = netview.isMine;
		} else {
			isMine = true;
		}
	}
	
	//---------
	void Start () {

		if(isMine){

			if(!Bot){

				ResetTuning();

				// The shadow is unparented so it stays at ground height on the "ground" object
				// instead of following the body's suspension movement.
				Shadow = transform.Find("shadow").gameObject;
				Shadow.transform.parent = null;
				Shadow.transform.position = new Vector3(Shadow.transform.position.x, GameObject.Find ("ground").transform.position.y, 1f);

				rims = PlayerPrefs.GetInt(this.gameObject.name + "Rims");

				// LoadEnginePower sets HP, ShiftTime, bar and nitroPower. LoadRims needs rims,
				// which is read just above. LoadDecals may send an RPC per decal.
				LoadEnginePower();
				LoadRims(rims);
				LoadDecals();
				LoadGearBox();

				for (int i = 0; i < wings.Length; i++) {
					wings[i].GetComponent<SpriteRenderer>().sortingOrder = 3;
				}
				
				// On first run, body and rim colours default to white and the flag is stored so
				// later runs keep the saved values. Neon keys are not seeded, so an unsaved neon
				// reads as 0,0,0.
				if(PlayerPrefs.GetInt(this.gameObject.name + "NewColor") != 1){
					
					PlayerPrefs.SetFloat(this.gameObject.name + "BodyColorR", 1f);
					PlayerPrefs.SetFloat(this.gameObject.name + "BodyColorG", 1f);
					PlayerPrefs.SetFloat(this.gameObject.name + "BodyColorB", 1f);
					
					PlayerPrefs.SetFloat(this.gameObject.name + "RimsColorR", 1f);
					PlayerPrefs.SetFloat(this.gameObject.name + "RimsColorG", 1f);
					PlayerPrefs.SetFloat(this.gameObject.name + "RimsColorB", 1f);
					
					PlayerPrefs.SetInt (this.gameObject.name + "NewColor", 1);
					
				}
				
				SetBodyColor (new Color( PlayerPrefs.GetFloat(this.gameObject.name + "BodyColorR"), PlayerPrefs.GetFloat(this.gameObject.name + "BodyColorG"), PlayerPrefs.GetFloat(this.gameObject.name + "BodyColorB")));  
				SetNeonColor (new Color( PlayerPrefs.GetFloat(this.gameObject.name + "NeonColorR"), PlayerPrefs.GetFloat(this.gameObject.name + "NeonColorG"), PlayerPrefs.GetFloat(this.gameObject.name + "NeonColorB")));  
				
				if (PlayerPrefs.GetInt("Network") == 1){
					// RPCMode.Others runs these on every other peer's copy of this car, which is
					// how remote copies get their look.
					netview.RPC("SyncTuning", RPCMode.Others, f_bumper, r_bumper, sideskirt, wing, hood, trunk, rims, DragTires);
					netview.RPC("SyncColors", RPCMode.Others, new Vector3 ( PlayerPrefs.GetFloat(this.gameObject.name + "BodyColorR"), PlayerPrefs.GetFloat(this.gameObject.name + "BodyColorG"), PlayerPrefs.GetFloat(this.gameObject.name + "BodyColorB")), new Vector3 ( PlayerPrefs.GetFloat(this.gameObject.name + "NeonColorR"), PlayerPrefs.GetFloat(this.gameObject.name + "NeonColorG"), PlayerPrefs.GetFloat(this.gameObject.name + "NeonColorB")));
				
				}
					
			} else { //If Bot
				
				// Bots and remote cars go on layer 9 and take the "bot" tag, along with both
				// wheels.
				gameObject.tag = "bot";
				gameObject.layer = 9;
				FrontWheel.gameObject.layer = 9;
				RearWheel.gameObject.layer = 9;

				
				Shadow = transform.Find("shadow").gameObject;
				Shadow.transform.parent = null;
				Shadow.transform.position = new Vector3(Shadow.transform.position.x, GameObject.Find ("ground_bot").transform.position.y, 3f);
				
				EngineSound.minDistance = 0.5f;

				// Integer Random.Range excludes its maximum, so each pick is a valid index of its
				// array.
				SetFrontBumper(UnityEngine.Random.Range(0, f_bumpers.Length));
				SetRearBumper(Random.Range(0, r_bumpers.Length));
				SetSideSkirt(Random.Range(0, sideskirts.Length));
				SetHood(Random.Range(0, hoods.Length));
				SetTrunk(Random.Range(0, trunks.Length));
				SetWing(Random.Range(0, wings.Length));				
				SetHeadLight(Random.Range(0, headlights.Length));
				SetTailLight(Random.Range(0, taillights.Length));
				
				for (int i = 0; i < Gears.Length; i++) {
					// Jitters each gear cap by an integer from -15 to 14, so bots of the same
					// model get different gearing.
					Gears[i] = Gears[i] + Random.Range(-15, 15);
				}


				SetBodyColor (new Color( Random.value, Random.value, Random.value)); 
				
				// Half of the bots get a random neon; the rest keep the shadow sprite's own
				// colour.
				if (Random.Range(0, 2) == 1){
					SetNeonColor (new Color( Random.value, Random.value, Random.value)); 
				}
				
				
				transform.Find("mask").GetComponent<SpriteRenderer>().sortingOrder = 1;
				transform.Find("gloss").GetComponent<SpriteRenderer>().sortingOrder = 2;
				GetComponent<SpriteRenderer>().sortingOrder = 1;

				// Adds 0–9 random stickers at offsets within ±4.6 by ±1 of the car's centre,
				// scaled 1–1.5 times and rotated −50 to 49 degrees.
				int stickerCount = Random.Range(0, 10);
				for (int i = 0; i < stickerCount; i++) {
					GameObject sticker = (GameObject)Instantiate(sticker_prefab, transform.position + new Vector3(Random.Range(-4.6f, 4.6f), Random.Range(-1f, 1f), 0f), Quaternion.identity);
					sticker.GetComponent<SpriteRenderer>().sprite = decals[UnityEngine.Random.Range(0, decals.Length)];
					sticker.transform.parent = gameObject.transform.Find("decals");
					sticker.transform.localScale = sticker.transform.localScale * Random.Range(1f, 1.5f);
					sticker.transform.Rotate(0f,0f, Random.Range(-50, 50));
					sticker.GetComponent<SpriteRenderer>().sortingOrder = 2;
				}

				// The drag-tire look is chosen from tire grip: front friction above 22 or rear
				// above 9. For a player, LoadRims gives front 13 + 2.4 × TiresStage, so stage 4
				// yields 22.6 and crosses the front threshold.
				if(FrontWheel.GetComponent<CircleCollider2D>().sharedMaterial.friction > 22 || RearWheel.GetComponent<CircleCollider2D>().sharedMaterial.friction > 9){
					DragTires = true;
				}

				// Picks an index from 0 to childCount − 2, so the last child, the drag-tire
				// overlay, is never chosen as a rim.
				rims = Random.Range(0, FrontWheel.transform.childCount - 1);
				FrontWheel.transform.GetChild(0).gameObject.SetActive(false);
				if(FrontWheel.transform.GetChild(rims) != null){
					FrontWheel.transform.GetChild(rims).gameObject.SetActive(true);
				}
				
				RearWheel.transform.GetChild(0).gameObject.SetActive(false);
				if(RearWheel.transform.GetChild(rims) != null){
					RearWheel.transform.GetChild(rims).gameObject.SetActive(true);
				}
				
				if(DragTires){
					FrontWheel.transform.GetChild(FrontWheel.transform.childCount - 1).gameObject.SetActive(true);
					RearWheel.transform.GetChild(RearWheel.transform.childCount - 1).gameObject.SetActive(true);
				}
				
			}

		} else { //if it isn't mine
			gameObject.tag = "bot";
			gameObject.layer = 9;
			FrontWheel.gameObject.layer = 9;
			RearWheel.gameObject.layer = 9;
			
			EngineSound.minDistance = 0.5f;
			
			transform.Find("mask").GetComponent<SpriteRenderer>().sortingOrder = 1;
			transform.Find("gloss").GetComponent<SpriteRenderer>().sortingOrder = 2;
			GetComponent<SpriteRenderer>().sortingOrder = 1;

			// A remote car is placed at the race's bot spawn, 2 units further along z.
			transform.position = FindObjectOfType<race1>().bot_spawn.position;
			transform.position += new Vector3(0,  0f, 2f);

			//Bot himself starts race when all players spawns

				if(Network.isServer){
					// Only the server starts the race, and it does so when a remote car spawns.
					StartCoroutine(FindObjectOfType<race1>().StartRace());
				}

		}


	}



 public void LoadEnginePower(){
		// Each stage adds a fixed amount: 2 for air and intake, 3 for exhaust, head and pistons, 4
		// for ECU, 5 for camshafts and 45 for turbo. For example, turbo stage 1 plus ECU stage 2
		// adds 45 + 8 = 53 HP.
		HP = FactoryHP + (PlayerPrefs.GetInt(this.gameObject.name + "AirStage") * 2 + 
					PlayerPrefs.GetInt(this.gameObject.name + "ExhaustStage") * 3 +
					PlayerPrefs.GetInt(this.gameObject.name + "ECUStage") * 4 +
					PlayerPrefs.GetInt(this.gameObject.name + "IntakeStage") * 2 +
					PlayerPrefs.GetInt(this.gameObject.name + "HeadStage") * 3 +
					PlayerPrefs.GetInt(this.gameObject.name + "PistonsStage") * 3 +
					PlayerPrefs.GetInt(this.gameObject.name + "TurboStage") * 45 +
					PlayerPrefs.GetInt(this.gameObject.name + "CamshaftsStage") * 5);
		
		// Each clutch stage shortens the shift by 0.025 s, so stage 4 gives 0.4 − 0.1 = 0.3 s.
		ShiftTime = 0.4f - (PlayerPrefs.GetInt(this.gameObject.name + "ClutchStage"))/40f;
		
		bar = PlayerPrefs.GetInt(this.gameObject.name + "TurboStage") * 0.4f;
		
		nitroPower = PlayerPrefs.GetInt(this.gameObject.name + "NitrousStage") * 20;
	}

public void LoadRims(int rim){
		// Front grip grows by 2.4 and rear grip by 1 per tire stage. This writes to the physics
		// materials themselves, not to per-wheel copies.
		f_tire.friction = 13 + PlayerPrefs.GetInt(this.gameObject.name + "TiresStage") * 2.4f;
		r_tire.friction = 5 + PlayerPrefs.GetInt(this.gameObject.name + "TiresStage");


		// All wheel children are hidden first so only the chosen rim, plus the optional drag
		// overlay, stays visible.
		for (int i = 0; i < FrontWheel.transform.childCount; i++) {
			FrontWheel.transform.GetChild(i).gameObject.SetActive(false);
			RearWheel.transform.GetChild(i).gameObject.SetActive(false);
		}
		FrontWheel.transform.GetChild(rim).gameObject.SetActive(true);
		RearWheel.transform.GetChild(rim).gameObject.SetActive(true);
		
		// Unlike the bot path, this also clears DragTires, so lowering the tire stage removes the
		// overlay.
		if(FrontWheel.GetComponent<CircleCollider2D>().sharedMaterial.friction > 22 || RearWheel.GetComponent<CircleCollider2D>().sharedMaterial.friction > 9){
			DragTires = true;
		}else{
			DragTires = false;
		}
		
		if(DragTires){
			FrontWheel.transform.GetChild(FrontWheel.transform.childCount - 1).gameObject.SetActive(true);
			RearWheel.transform.GetChild(RearWheel.transform.childCount -1).gameObject.SetActive(true);
		}
	}

public void LoadGearBox(){

		// A stored 0 means no value was ever saved, so the inspector's MaxRPM is written as the
		// default.
		if(PlayerPrefs.GetInt(this.gameObject.name + "MaxRPM") == 0){
			PlayerPrefs.SetInt(this.gameObject.name + "MaxRPM", MaxRPM);
		}
		MaxRPM = PlayerPrefs.GetInt(this.gameObject.name + "MaxRPM");

		for (int i = 0; i < Gears.Length; i++) {

			if(PlayerPrefs.GetFloat (this.gameObject.name + "Gear" + (i + 1) + "Ratio") == 0){
				// Seeds the saved ratio from the inspector cap: a cap of 100 stores 400 / 260 ≈
				// 1.538.
				PlayerPrefs.SetFloat (this.gameObject.name + "Gear" + (i + 1) + "Ratio", 400 / (Gears[i] * 2.6f));
			}
			
			// Turns the ratio back into a speed cap, 156 / ratio, so a higher ratio means a lower
			// top speed for that gear. The seeded 1.538 comes back as about 101.4, because 0.39 ×
			// 2.6 = 1.014.
			Gears[i] = 0.39f / PlayerPrefs.GetFloat (this.gameObject.name + "Gear" + (i+1) + "Ratio") * 400;
			
		}
	
}

	public void LoadDecals(){
		
		for (int i = 0; i < decals.Length; i++) {
			
			// Each decal sprite index with a saved flag of 1 is placed once, at its saved local
			// position, uniform scale and rotation. It is then sent to peers so they can rebuild
			// it.
			if(PlayerPrefs.GetInt(this.gameObject.name + "Decal" + i) == 1){
				
				GameObject decal = (GameObject)Instantiate(sticker_prefab, this.transform.position, Quaternion.identity);
				decal.GetComponent<SpriteRenderer>().sprite = decals[i];
				decal.name = i.ToString();
				
				decal.transform.parent = this.gameObject.transform.Find("decals");
				decal.transform.localPosition = new Vector3(PlayerPrefs.GetFloat(this.gameObject.name + "Decal" + i + "PosX"), PlayerPrefs.GetFloat(this.gameObject.name + "Decal" + i + "PosY"), 0f);
				decal.transform.localScale = new Vector3(PlayerPrefs.GetFloat(this.gameObject.name + "Decal" + i + "Scale"), PlayerPrefs.GetFloat(this.gameObject.name + "Decal" + i + "Scale"), 1f);
				
				decal.transform.Rotate(0f, 0f, PlayerPrefs.GetFloat(this.gameObject.name + "Decal" + i + "Rotate"));

				if(PlayerPrefs.GetInt("Network") == 1){
					netview.RPC("SyncDecal", RPCMode.Others, i, decal.transform.localPosition, decal.transform.localScale.x, PlayerPrefs.GetFloat(this.gameObject.name + "Decal" + i  + "Rotate"));

				}
			}
		}
	}


public void SetBodyColor( Color clr){


	// Every variant is tinted, not just the active one, so a part swapped in later already has the
	// body colour. Hoods whose name contains "carbon" keep their own colour, and only wings[0] is
	// tinted.
	GetComponent<SpriteRenderer>().color = clr;
	for (int i = 0; i < f_bumpers.Length; i++) {
		f_bumpers[i].GetComponent<SpriteRenderer>().color = clr;
	}
	for (int i = 0; i < r_bumpers.Length; i++) {
		r_bumpers[i].GetComponent<SpriteRenderer>().color = clr;
	}
	for (int i = 0; i < sideskirts.Length; i++) {
		sideskirts[i].GetComponent<SpriteRenderer>().color = clr;
	}
	for (int i = 0; i < trunks.Length; i++) {
		trunks[i].GetComponent<SpriteRenderer>().color = clr;
	}
	for (int i = 0; i < hoods.Length; i++) {
		if(!hoods[i].name.Contains("carbon")){
			hoods[i].GetComponent<SpriteRenderer>().color = clr;
			}
	}
	
	wings[0].GetComponent<SpriteRenderer>().color = clr;
}

public void SetNeonColor(Color clr){ //Shadow-spotlights
		// The remote-car path of Start never sets up the shadow, so the first colour sent to a
		// remote copy finds, detaches and grounds it here.
		if(!isMine){
			Shadow = transform.Find("shadow").gameObject;
			Shadow.transform.parent = null;
			Shadow.transform.position = new Vector3(Shadow.transform.position.x, GameObject.Find ("ground_bot").transform.position.y, 3f);
		}
		Shadow.GetComponent<SpriteRenderer>().color = clr;
	}

	//---------------------
    public IEnumerator ShiftUp() { //shifting
        // Nothing happens in top gear. The pitch bump makes the upshift audible before the gear
        // changes.
        if (GearIndex < Gears.Length - 1) {

            Clutch = true;

            EngineSound.pitch += 0.06f;

			// Turbo cars backfire and play the blow-off above pitch 0.5 and tell peers to do the
			// same. Non-turbo cars only backfire above pitch 0.9, and only locally.
			if (bar > 0)
			{
				if (EngineSound.pitch > 0.5f)
				{ 
					StartCoroutine(ShotBackFire());
					BOV.Play();
					if(PlayerPrefs.GetInt ("Network") == 1){
						netview.RPC("SyncBOV", RPCMode.Others); 
						netview.RPC("SyncBackFire", RPCMode.Others);
					}
								
				}
			} 
			else 
			{ 
				if (EngineSound.pitch > 0.9f)
				{ 
					StartCoroutine(ShotBackFire()); 
				}
			}
            GearIndex++;
            // GearIndex changes at once, but the clutch stays in for ShiftTime, so torque resumes
            // only after the delay.
            yield return new WaitForSeconds(ShiftTime);
            Clutch = false;
        }
    }

	public IEnumerator ShiftDown(){ 
		if(GearIndex > 0){

			Clutch = true;

			// Unlike ShiftUp, there are no sound or effect changes; only the gear and the clutch
			// delay.
			GearIndex--;

			yield return new WaitForSeconds(ShiftTime);

			Clutch = false;
		
		}
		
	}
	//--------------------
	void Update () {
	


		// Keyboard shifting applies only to the local human player; bots shift from FixedUpdate.
		if(isMine && !Bot){
		
		if (Input.GetKeyDown(KeyCode.LeftShift)){
			StartCoroutine(ShiftUp());
		} 
		
		if (Input.GetKeyDown(KeyCode.LeftControl)){ 
			StartCoroutine(ShiftDown());
		}
		
		}

	}

    void FixedUpdate() {

        // Speed is the body's velocity magnitude scaled by 2.3. Gear caps, smoke and sound
        // thresholds are all in these units.
        Speed = GetComponent<Rigidbody2D>().velocity.magnitude * 2.3f;

		if(Shadow != null)
		Shadow.transform.position = new Vector3(transform.position.x +  Speed / 100f, Shadow.transform.position.y, 1f);

		if(isMine){	
			//Nitro
			if(nitroPower > 0){
				if(nitroActive == 1){
					if(nitroAmount > 0){
						// When the tank empties, nitroPower is zeroed, so the next step forces
						// nitroActive off and nitro stays unavailable until LoadEnginePower runs
						// again.
						nitroAmount -= 0.02f;
						ShotNitroFire();
						if(PlayerPrefs.GetInt("Network") == 1){
							netview.RPC("SyncNitrous", RPCMode.Others);
						}
					} else {
						nitroPower = 0;
					}
				}
			} else {
				nitroActive = 0;

			}
			
		//RearSmoke	
        if (Mathf.Abs(RearWheel.angularVelocity) > 2000f) {
            if (Mathf.Abs(RearWheel.angularVelocity) / (1f + Speed / 10f) > 500f) {
                Rsmoke.Emit(1);
                Skid.volume = Mathf.Lerp(Skid.volume, 1f, 0.15f);
                } else {
                Skid.volume = Mathf.Lerp(Skid.volume, 0f, 0.15f);
            }
			// The first child of the active rim, and of the drag overlay, is shown only while the
			// wheel spins above 2000.
			RearWheel.transform.GetChild(rims).transform.GetChild(0).gameObject.SetActive(true);
			if (DragTires){
				RearWheel.transform.GetChild(RearWheel.transform.childCount - 1).GetChild(0).gameObject.SetActive(true); 
			}
			} else {
			RearWheel.transform.GetChild(rims).transform.GetChild(0).gameObject.SetActive(false);
			if (DragTires){
				RearWheel.transform.GetChild(RearWheel.transform.childCount - 1).GetChild(0).gameObject.SetActive(false); 
			}
            Skid.volume = Mathf.Lerp(Skid.volume, 0f, 0.15f);
        }
        
		//FrontSmoke
        if (Mathf.Abs(FrontWheel.angularVelocity) > 2000f) {
            if (Mathf.Abs(FrontWheel.angularVelocity) / (1f + Speed / 10f) > 500f) {
                Fsmoke.Emit(1);
                Skid.volume = Mathf.Lerp(Skid.volume, 1f, 0.15f);
                } else {
                Skid.volume = Mathf.Lerp(Skid.volume, 0f, 0.15f);
                }
			FrontWheel.transform.GetChild(rims).transform.GetChild(0).gameObject.SetActive(true);
			if (DragTires){
				FrontWheel.transform.GetChild(FrontWheel.transform.childCount - 1).GetChild(0).gameObject.SetActive(true); 
			}
			} else {
			FrontWheel.transform.GetChild(rims).transform.GetChild(0).gameObject.SetActive(false);
			if (DragTires){
				FrontWheel.transform.GetChild(FrontWheel.transform.childCount - 1).GetChild(0).gameObject.SetActive(false); 
			}
            Skid.volume = Mathf.Lerp(Skid.volume, 0f, 0.15f);
        }


			//Turbo 
			if (Clutch == false){
				if (bar > 0){
					// With the clutch out, turbo volume heads toward pitch × bar, capped at 1.
					// Whine pitch heads toward three times the engine pitch once the engine is
					// above 0.5.
					Turbo.volume = Mathf.Lerp(Turbo.volume, Mathf.Clamp (EngineSound.pitch * bar, 0f, 1f), 0.016f);
					if (EngineSound.pitch > 0.5f){
						Turbo.pitch = Mathf.Lerp(Turbo.pitch, Mathf.Clamp (EngineSound.pitch * 3f, 0f, 3f), 0.016f);
					} else {Turbo.pitch = Mathf.Lerp(Turbo.pitch, 0f, 0.15f);}
				} else {
					Turbo.volume = Mathf.Lerp(Turbo.volume, 0f, 0.05f);
					Turbo.pitch = Mathf.Lerp(Turbo.pitch, 0f, 0.03f);
				}    
			} else {
				// With the clutch in, the turbo dies away when rolling at Speed 10 or more, but
				// still spools when revving nearly stationary with Gas held.
				if (Speed >= 10f ) {
					Turbo.volume = Mathf.Lerp(Turbo.volume, 0f, 0.06f);
					Turbo.pitch = Mathf.Lerp(Turbo.pitch, 0f, 0.04f);
				}
				else if(Gas){
					Turbo.volume = Mathf.Lerp(Turbo.volume, Mathf.Clamp (EngineSound.pitch * bar, 0f, 1f), 0.016f);
					if (EngineSound.pitch > 0.5f){
						Turbo.pitch = Mathf.Lerp(Turbo.pitch, Mathf.Clamp (EngineSound.pitch * 3f, 0f, 3f), 0.016f);
					} else {Turbo.pitch = Mathf.Lerp(Turbo.pitch, 0f, 0.15f);}
				} else { Turbo.volume = Mathf.Lerp(Turbo.volume, 0f, 0.05f);
					Turbo.pitch = Mathf.Lerp(Turbo.pitch, 0f, 0.03f); }
			}
			
			//Bot: Shifting, Max Speed
			//Players: EngineSound
			
			//Engine sound and control
			if (Clutch == false){
				EngineSound.volume = Mathf.Lerp(EngineSound.volume, 1f, 0.3f);
				
				
				if (Speed > 20f) {
					// Target pitch is (MaxRPM/7000) × Speed / gear cap, clamped to 0.1 up to
					// MaxRPM/7000. With MaxRPM 7000, a cap of 100 and Speed 50 it is 0.5. Above
					// Speed 20 it tracks faster (0.25 versus 0.02).
					EngineSound.pitch = Mathf.Lerp(EngineSound.pitch, Mathf.Clamp((MaxRPM / 7000f)*(Speed / Gears[GearIndex]), 0.1f, 1f * (MaxRPM / 7000f)), 0.25f);
				} else {
					EngineSound.pitch = Mathf.Lerp(EngineSound.pitch, Mathf.Clamp((MaxRPM / 7000f)*(Speed / Gears[GearIndex]), 0.1f, 1f * (MaxRPM / 7000f)), 0.02f);
				}
				
				if (Brake == false){
					if (Speed < Gears[GearIndex]){
						// Negative torque drives forward: −HP × clamp(pitch, 0.4, 2) × share × 5 ×
						// 60 / gear cap, minus nitroPower × 5 when nitro is on. HP 100, pitch 0.5,
						// rear drive and cap 60 give −250 on the rear. Lower caps give more
						// torque, and nitro pushes both wheels whatever DriveTrain is.
						FrontWheel.AddTorque(-(HP * Mathf.Clamp(EngineSound.pitch, 0.4f, 2f)) * (1 - DriveTrain) * 5f / (Gears[GearIndex] / 60) - nitroActive * nitroPower * 5); 
						RearWheel.AddTorque(-(HP * Mathf.Clamp(EngineSound.pitch, 0.4f, 2f)) * DriveTrain * 5f / (Gears[GearIndex] / 60) - nitroActive * nitroPower*5);
					} else {
						// Once at the gear's speed cap, the limiter drops pitch and backfires near
						// the ceiling, and a small positive torque holds the speed back.
						if (EngineSound.pitch > 0.995f * (MaxRPM / 7000f)){ 
							StartCoroutine(ShotBackFire()); 
							EngineSound.pitch -= 0.15f;
							EngineSound.volume = 0.5f;
						}
						FrontWheel.AddTorque(100); RearWheel.AddTorque(100); 
					}
				} else if (Speed > 4f){
					// Braking above Speed 4 applies reverse torque to the front wheel only.
					FrontWheel.AddTorque(1000);
				}
			}
			
			if(!Bot){
			//SoundReduce, IdleGas, RevLimiter for Player
			if (Clutch == true){
				if (Speed >= 10f ) {
					EngineSound.volume = Mathf.Lerp(EngineSound.volume, 0.5f, 0.2f);
					EngineSound.pitch = Mathf.Lerp(EngineSound.pitch, 0.1f, 0.02f);
				}
				else {
					if (Gas){
						EngineSound.volume = Mathf.Lerp(EngineSound.volume, 1f, 0.4f);
						if (EngineSound.pitch < 0.995f * (MaxRPM / 7000f)){
							EngineSound.pitch += 0.03f;
						} else { 
							StartCoroutine(ShotBackFire()); 
							EngineSound.pitch -= 0.15f;
							EngineSound.volume = 0.5f;
							if(PlayerPrefs.GetInt("Network") == 1){
								netview.RPC("SyncBackFire", RPCMode.Others);
							}
						}
					} else {
						EngineSound.volume = Mathf.Lerp(EngineSound.volume, 0.5f, 0.3f);
						if (EngineSound.pitch > 0.1f){
							EngineSound.pitch -= 0.014f;
						}
					}
				}
			}
			} else {
				if (Clutch == false){
					// Bots upshift at 97% of the pitch ceiling, and each such shift has a 50%
					// chance to switch nitro on.
					if (EngineSound.pitch > 0.97f * (MaxRPM / 7000f)){ 
						StartCoroutine(ShiftUp()); 
						if (nitroPower > 0 && UnityEngine.Random.Range(0, 2) == 1){
							nitroActive = 1;
						}
					}
				} else {
					// While a bot's clutch is in below Speed 10, it holds revs near 98% of the
					// ceiling for a launch.
					if (Speed < 10f ) {
					EngineSound.volume = Mathf.Lerp(EngineSound.volume, 1f, 0.3f);
					EngineSound.pitch = Mathf.Lerp(EngineSound.pitch, 0.98f * (MaxRPM / 7000f), 0.05f);
				}
					else {
					EngineSound.volume = Mathf.Lerp(EngineSound.volume, 0.5f, 0.2f);
					EngineSound.pitch = Mathf.Lerp(EngineSound.pitch, 0.1f, 0.03f);
					}
				}
			}

			} 
		
		
}

	void OnSerializeNetworkView ( BitStream stream, NetworkMessageInfo info ){

  // Only horizontal velocity is sent. The receiver sets its velocity to that value with vertical
  // velocity zeroed, and position is never sent.
  if (stream.isWriting)
  {

	float SpeedR = (GetComponent<Rigidbody2D>().velocity.x);
	stream.Serialize(ref SpeedR);

  } else
  {
    // Receive latest state information

    float receivedSpeedR = 0;

    stream.Serialize(ref receivedSpeedR);

    GetComponent<Rigidbody2D>().velocity = new Vector2(receivedSpeedR, 0f);
  }
}

	/// <summary>
	/// These RPCs replay on this copy the effects that the owning peer triggered on its own.
	/// </summary>
	[RPC] public void SyncBackFire(){
		StartCoroutine(ShotBackFire());
	}

	[RPC] public void SyncBOV(){
		BOV.Play();
	}

	[RPC] public void SyncNitrous(){
		ShotNitroFire();
	}

	
	/// <summary>
	/// Same rim handling as LoadRims, but the drag flag comes from the sender. It can only show the
	/// overlay, never hide it.
	/// </summary>
	[RPC] public void SyncTuning(int f, int r, int s, int w, int h, int t, int rim, bool drag){
		
		SetFrontBumper(f);
		SetRearBumper(r);
		SetSideSkirt(s);
		SetHood(h);
		SetTrunk(t);
		SetWing(w);
		
		rims = rim;
		for (int i = 0; i < FrontWheel.transform.childCount; i++) {
			FrontWheel.transform.GetChild(i).gameObject.SetActive(false);
			RearWheel.transform.GetChild(i).gameObject.SetActive(false);
		}
		FrontWheel.transform.GetChild(rim).gameObject.SetActive(true);
		RearWheel.transform.GetChild(rim).gameObject.SetActive(true);
		
		if(drag){
			FrontWheel.transform.GetChild(FrontWheel.transform.childCount - 1).gameObject.SetActive(true);
			RearWheel.transform.GetChild(RearWheel.transform.childCount -1).gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// Colours arrive as Vector3 values whose x, y and z are red, green and blue.
	/// </summary>
	[RPC] public void SyncColors(Vector3 body, Vector3 neon){
		SetBodyColor(new Color(body.x, body.y, body.z));
		SetNeonColor(new Color(neon.x, neon.y, neon.z));
	}
	
	/// <summary>
	/// Rebuilds one decal from the sender's values. Unlike LoadDecals, it also sets the sorting
	/// order to 2.
	/// </summary>
	[RPC] public void SyncDecal(int i, Vector3 pos, float scale, float rot){
		
		GameObject decal = (GameObject)Instantiate(sticker_prefab, this.transform.position, Quaternion.identity);
		decal.GetComponent<SpriteRenderer>().sprite = decals[i];
		decal.name = i.ToString();
		
		decal.transform.parent = this.gameObject.transform.Find("decals");
		decal.transform.localPosition = new Vector3(pos.x, pos.y, 0f);
		decal.transform.localScale = new Vector3(scale, scale, 1f);
		
		decal.transform.Rotate(0f, 0f, rot);
		
		decal.GetComponent<SpriteRenderer>().sortingOrder = 2;
		
	}
}
