/*
 * Runs the main menu scene of a car game. It spawns the chosen car at a spawn point, lets the
 * player buy cars, body parts, rims, decals, paint and engine stages, and saves all of it in
 * PlayerPrefs under keys built from the car's name. Button handlers only change a set of bool mode
 * flags, the shared ItemIndex cursor and the shared price. FixedUpdate then copies each flag onto
 * its panel with SetActive every physics step, and it also handles picking parts and dragging
 * decals. Back is the common exit path: it discards unsaved previews by reloading saved values,
 * then returns to the previous panel. Local races use Unity's legacy Network API on port 25000 and
 * load the race_1 scene once a connection exists.
 */
using UnityEngine;
using System.Collections;

public class main_menu : MonoBehaviour {

	public UnityEngine.UI.Text car_info;
	/// <summary>
	/// Car prefabs in selection order. The saved "Car" int and ItemIndex index into this array, and
	/// Race scales the prize by that index, so reordering it changes which car a save points to.
	/// </summary>
	public GameObject[] cars;
	/// <summary>
	/// The spawned instance being shown. Changing car destroys it and instantiates a new one, then
	/// sets its name to the prefab name so the PlayerPrefs keys built from car.name carry no
	/// "(Clone)" suffix.
	/// </summary>
	public GameObject car;

	public Transform spawn;

	/// <summary>
	/// One AudioSource plays all three clips, so starting one sound cuts off any sound still
	/// playing.
	/// </summary>
	public AudioSource click_fx;
	public AudioClip click1;
	public AudioClip click2;
	public AudioClip tone1;

	/// <summary>
	/// Each panel GameObject below is paired with a bool (or *Mode) flag. Code sets only the flag,
	/// and FixedUpdate applies it with SetActive on the next physics step.
	/// </summary>
	public GameObject Menu;
	public bool MenuBool;
	public GameObject Setup;
	public bool SetupBool;
	public GameObject Garage;
	public bool GarageBool;
	public GameObject car_price;
	public GameObject Body;
	public bool BodyBool;
	public GameObject Engine;
	public bool EngineBool;
	public GameObject SelectTab;
	public bool SelectMode;
	public GameObject part_price;
	public GameObject DecalsTab;
	public bool DecalsMode;
	public GameObject PaintTab;
	public bool PaintMode;
	/// <summary>
	/// Either "Body" or "Neon". It decides which colour the HSV sliders preview and which branch of
	/// SaveColor charges and stores.
	/// </summary>
	public string paint_part;
	public GameObject RimsTab;
	public bool RimsMode;
	public GameObject rims_price;
	public GameObject Map;
	public GameObject MapMenu;
	public bool MapMode;
	/// <summary>
	/// BodyTuning sets this to "Body". Back compares it after a part selection to decide which
	/// panel to reopen.
	/// </summary>
	public string TuningType;
	/// <summary>
	/// The picked part's collider name. It forms two keys: car.name+part holds the selected index,
	/// and car.name+part+index holds 1 once that variant is owned.
	/// </summary>
	public string TuningPart;
	public UnityEngine.UI.Text SelectedPartName;
	public UnityEngine.UI.Text Bank;
	/// <summary>
	/// One cursor shared by cars, parts, rims and decals. Each Go method reloads it from the
	/// matching saved key before Next/Prev move it.
	/// </summary>
	public int ItemIndex;
	/// <summary>
	/// The price that BuyCar, BuyPart, BuyRims and UpStage check cash against. The method that
	/// opened the panel or changed the selection must set it first.
	/// </summary>
	public int price;
	/// <summary>
	/// The decal being edited. ResetDecals sets it to null, and FixedUpdate tests it before moving
	/// it.
	/// </summary>
	private GameObject decal;
	/// <summary>
	/// Edit gesture for the current decal in FixedUpdate: 0 moves it, 1 scales it, 2 rotates it.
	/// </summary>
	public int decal_mode;
	public GameObject decal_price;
	public GameObject StagesTab;
	public bool StagesMode;
	public UnityEngine.UI.Text stage_price;
	public UnityEngine.UI.Text stage_hp;
	public string StagePart;
	/// <summary>
	/// Saved level of StagePart, kept between 0 and 5 by UpStage and DownStage.
	/// </summary>
	public int stage;
	/// <summary>
	/// The first N children are switched on to show stage level N.
	/// </summary>
	public Transform stages;
	public int up_hp;

	/// <summary>
	/// Hue in degrees, 0 to 360, matching the bands in PreviewBodyColor. Saturation and Brightness
	/// act as 0 to 1 factors.
	/// </summary>
	public float Hue;
	public float Saturation;
	public float Brightness;

	public GameObject LocalRaceTab;
	public bool LocalRaceMode;
	public GameObject LocalRaceLobby;
	public UnityEngine.UI.Text State;
	public UnityEngine.UI.Text YourIP;
	public UnityEngine.UI.Text Bet;
	public UnityEngine.UI.InputField ip_connect;
	public bool Ready;

	public GameObject loadingScreen;

	public string ip;

	/// <summary>
	/// This field hides the inherited Object.name. Assigning it stores the player name without
	/// renaming the menu's GameObject.
	/// </summary>
	public string name;

	/// <summary>
	/// Start is a coroutine. The short wait pushes car spawning and save loading to a later frame.
	/// Writing Network as 0 marks any race loaded from here as offline until a connection writes 1.
	/// </summary>
	private IEnumerator Start (){
		PlayerPrefs.SetInt("Network", 0);
		yield return new WaitForSeconds(0.01f);
		MenuBool = true;

		//load data
		car = Instantiate(cars[PlayerPrefs.GetInt("Car")], spawn.transform.position, spawn.transform.rotation) as GameObject;
		// LoadEnginePower runs before HP is read on the info line, so the shown figure includes
		// saved stages.
		car.name = cars[PlayerPrefs.GetInt("Car")].name;
		car.GetComponent<CarController>().Clutch = true;
		car.GetComponent<CarController>().LoadEnginePower();

		// The first-run setup runs after spawning because it needs car.name as the ownership key.
		// The car shown, cars[0], becomes owned, and starting cash is 1000.
		if(PlayerPrefs.GetInt("NewGame") != 1){
			PlayerPrefs.SetInt("Car", 0);
			PlayerPrefs.SetInt(car.name, 1);
			PlayerPrefs.SetInt("Cash", 1000);
			PlayerPrefs.SetInt("NewGame", 1);
		}

		car_info.text = "CAR: " + car.name.ToUpper() + " - " + car.GetComponent<CarController>().HP + "HP";
		Bank.text = PlayerPrefs.GetInt("Cash") + "$";
		car_info.gameObject.SetActive(true);

		Application.targetFrameRate = 60;

		// An empty saved name gets a random one. Random.Range with ints excludes the maximum, so
		// names run from Player123456 to Player999998.
		if(PlayerPrefs.GetString("Name").Length < 1){
			PlayerPrefs.SetString("Name", "Player" + Random.Range(123456, 999999));
		}
		name = PlayerPrefs.GetString("Name");

		// Hiding the loading screen is the last step, so it covers the whole setup.
		loadingScreen.SetActive(false);
	}

	/// <summary>
	/// If the car is not owned, the price is paid only when cash is enough. Otherwise nothing
	/// happens and the garage stays open. An owned car is just selected. Back then respawns
	/// whatever "Car" now holds.
	/// </summary>
	public void BuyCar(){
		if(PlayerPrefs.GetInt(car.name) != 1){
			if(PlayerPrefs.GetInt("Cash") >= price){
				PlayerPrefs.SetInt("Cash", PlayerPrefs.GetInt("Cash") - price);
				PlayerPrefs.SetInt(car.name, 1);
				PlayerPrefs.SetInt("Car", ItemIndex); // BUY AND APPLY
				Bank.text = PlayerPrefs.GetInt("Cash") + "$";
				Back();
			}
		}else{
			PlayerPrefs.SetInt("Car", ItemIndex); // APPLY
			Back();
		}
	}

	/// <summary>
	/// Moves to the next prefab, stopping at the last one. The old car and its Shadow object are
	/// destroyed, and the new car is built the same way as in Start. The price tag shows only for
	/// cars not yet owned.
	/// </summary>
	public void NextCar(){
		if(ItemIndex < cars.Length-1){
			ItemIndex++;
			Destroy(car.GetComponent<CarController>().Shadow);
			Destroy(car);
			car = Instantiate(cars[ItemIndex], spawn.transform.position, spawn.transform.rotation) as GameObject;
			car.name = cars[ItemIndex].name;
			car.GetComponent<CarController>().Clutch = true;
			car.GetComponent<CarController>().LoadEnginePower();
			car_info.text = "CAR: " + car.name.ToUpper() + " - " + car.GetComponent<CarController>().HP + "HP";
			if(PlayerPrefs.GetInt(car.name) != 1){
				car_price.SetActive(true);
				car.GetComponent<CarController>().LoadEnginePower();
				car_price.transform.GetChild(1).GetComponent<UnityEngine.UI.Text>().text = car.GetComponent<CarController>().price + "$";
				// The price is set in both branches, so BuyCar always sees the shown car's price.
				price = car.GetComponent<CarController>().price;
			}else{
				car_price.SetActive(false);
				price = car.GetComponent<CarController>().price;
			}
			Tone1();
		}
	}

	/// <summary>
	/// Mirror of NextCar that stops at index 0.
	/// </summary>
	public void PrevCar(){
		if(ItemIndex > 0){
			ItemIndex--;
			Destroy(car.GetComponent<CarController>().Shadow);
			Destroy(car);
			car = Instantiate(cars[ItemIndex], spawn.transform.position, spawn.transform.rotation) as GameObject;
			car.name = cars[ItemIndex].name;
			car.GetComponent<CarController>().Clutch = true;
			car.GetComponent<CarController>().LoadEnginePower();
			car_info.text = "CAR: " + car.name.ToUpper() + " - " + car.GetComponent<CarController>().HP + "HP";
			if(PlayerPrefs.GetInt(car.name) != 1){
				car_price.SetActive(true);
				car_price.transform.GetChild(1).GetComponent<UnityEngine.UI.Text>().text = car.GetComponent<CarController>().price + "$";
				price = car.GetComponent<CarController>().price;
			}else{
				car_price.SetActive(false);
				price = car.GetComponent<CarController>().price;
			}
			Tone1();
		}
	}

	/// <summary>
	/// The key scheme is car.name + part + index for ownership and car.name + part for the selected
	/// variant. For car "rx", part "hood", index 2 this gives "rxhood2" = 1 and "rxhood" = 2. Every
	/// body part costs the 100 set by BodyTuning.
	/// </summary>
	public void BuyPart(){
		if(PlayerPrefs.GetInt(car.name + TuningPart + ItemIndex) != 1){
			if(PlayerPrefs.GetInt("Cash") >= price){
				PlayerPrefs.SetInt("Cash", PlayerPrefs.GetInt("Cash") - price);
				PlayerPrefs.SetInt(car.name + TuningPart + ItemIndex, 1);
				PlayerPrefs.SetInt(car.name + TuningPart, ItemIndex);
				Bank.text = PlayerPrefs.GetInt("Cash") + "$";
				Back();
			}
		}else{
			PlayerPrefs.SetInt(car.name + TuningPart, ItemIndex);
			Back();
		}
	}

	/// <summary>
	/// Only the branch whose string equals TuningPart can run, and it steps at most once. At the
	/// last variant of its array the index stays put. A TuningPart that matches no branch leaves
	/// the index unchanged. The tone plays in every case.
	/// </summary>
	public void NextPart(){
		Tone1();
		if(TuningPart == "front bumper" && ItemIndex < car.GetComponent<CarController>().f_bumpers.Length-1){
			ItemIndex++;
			car.GetComponent<CarController>().SetFrontBumper(ItemIndex);
		}
		if(TuningPart == "rear bumper" && ItemIndex < car.GetComponent<CarController>().r_bumpers.Length-1){
			ItemIndex++;
			car.GetComponent<CarController>().SetRearBumper(ItemIndex);
		}
		if(TuningPart == "sideskirt" && ItemIndex < car.GetComponent<CarController>().sideskirts.Length-1){
			ItemIndex++;
			car.GetComponent<CarController>().SetSideSkirt(ItemIndex);
		}
		if(TuningPart == "hood" && ItemIndex < car.GetComponent<CarController>().hoods.Length-1){
			ItemIndex++;
			car.GetComponent<CarController>().SetHood(ItemIndex);
		}
		if(TuningPart == "trunk" && ItemIndex < car.GetComponent<CarController>().trunks.Length-1){
			ItemIndex++;
			car.GetComponent<CarController>().SetTrunk(ItemIndex);
		}
		if(TuningPart == "wing" && ItemIndex < car.GetComponent<CarController>().wings.Length-1){
			ItemIndex++;
			car.GetComponent<CarController>().SetWing(ItemIndex);
		}
		if(TuningPart == "head light" && ItemIndex < car.GetComponent<CarController>().headlights.Length-1){
			ItemIndex++;
			car.GetComponent<CarController>().SetHeadLight(ItemIndex);
		}
		if(TuningPart == "tail light" && ItemIndex < car.GetComponent<CarController>().taillights.Length-1){
			ItemIndex++;
			car.GetComponent<CarController>().SetTailLight(ItemIndex);
		}
		// The price tag is shown again for the variant that is now current.
		if(PlayerPrefs.GetInt(car.name + TuningPart + ItemIndex) != 1){
			part_price.SetActive(true);
		}else{
			part_price.SetActive(false);
		}
	}
	/// <summary>
	/// Mirror of NextPart that stops at index 0.
	/// </summary>
	public void PrevPart(){
		Tone1();
		if(TuningPart == "front bumper" && ItemIndex > 0){
			ItemIndex--;
			car.GetComponent<CarController>().SetFrontBumper(ItemIndex);
		}
		if(TuningPart == "rear bumper" && ItemIndex > 0){
			ItemIndex--;
			car.GetComponent<CarController>().SetRearBumper(ItemIndex);
		}
		if(TuningPart == "sideskirt" && ItemIndex > 0){
			ItemIndex--;
			car.GetComponent<CarController>().SetSideSkirt(ItemIndex);
		}
		if(TuningPart == "hood" && ItemIndex > 0){
			ItemIndex--;
			car.GetComponent<CarController>().SetHood(ItemIndex);
		}
		if(TuningPart == "trunk" && ItemIndex > 0){
			ItemIndex--;
			car.GetComponent<CarController>().SetTrunk(ItemIndex);
		}
		if(TuningPart == "wing" && ItemIndex > 0){
			ItemIndex--;
			car.GetComponent<CarController>().SetWing(ItemIndex);
		}
		if(TuningPart == "head light" && ItemIndex > 0){
			ItemIndex--;
			car.GetComponent<CarController>().SetHeadLight(ItemIndex);
		}
		if(TuningPart == "tail light" && ItemIndex > 0){
			ItemIndex--;
			car.GetComponent<CarController>().SetTailLight(ItemIndex);
		}
		if(PlayerPrefs.GetInt(car.name + TuningPart + ItemIndex) != 1){
			part_price.SetActive(true);
		}else{
			part_price.SetActive(false);
		}
	}
	/// <summary>
	/// Opens body tuning with a flat price of 100. It shows the car's "parts" child and sets
	/// BodyBool, which lets FixedUpdate pick parts by touch or mouse.
	/// </summary>
	public void BodyTuning(){
		price = 100;
		car.transform.Find("parts").gameObject.SetActive(true);
		MenuBool = false;
		BodyBool = true;
		TuningType = "Body";
		Click1();
	}
	/// <summary>
	/// ItemIndex starts at the saved car, so Next/Prev browse from the car already on display.
	/// </summary>
	public void GoGarage(){
		price = 0;
		ItemIndex = PlayerPrefs.GetInt("Car");
		MenuBool = false;
		GarageBool = true;
		if(PlayerPrefs.GetInt(car.name) != 1){
			car_price.SetActive(true);
			car_price.transform.GetChild(1).GetComponent<UnityEngine.UI.Text>().text = car.GetComponent<CarController>().price + "$";
			price = car.GetComponent<CarController>().price;
		}else{
			car_price.SetActive(false);
			price = car.GetComponent<CarController>().price;
		}
		Click1();
	}

	public void GoBodyPaint(){
		paint_part = "Body";
		price = 0;
		MenuBool = false;
		PaintMode = true;
		Click1();
	}

	/// <summary>
	/// Changes only the target. The preview updates on the next slider change.
	/// </summary>
	public void SetPaintPart(string str){
		paint_part = str;
	}

	/// <summary>
	/// Each slider setter rebuilds the preview at once from all three HSV values.
	/// </summary>
	public void SetHUE(float value){
		Hue = value;
		PreviewBodyColor();
	}
	public void SetS(float value){
		Saturation = value;
		PreviewBodyColor();
	}
	public void SetV(float value){
		Brightness = value;
		PreviewBodyColor();
	}
	/// <summary>
	/// Charges 100 and saves the colour the preview already put on the renderer, not a value
	/// recomputed from HSV. The neon colour is read back from the Shadow object's SpriteRenderer.
	/// With less than 100 cash nothing is saved and the panel stays open.
	/// </summary>
	public void SaveColor(){
		if(paint_part == "Body" && PlayerPrefs.GetInt("Cash") >= 100){
			PlayerPrefs.SetInt("Cash", PlayerPrefs.GetInt("Cash") - 100);
			PlayerPrefs.SetFloat(car.name + "BodyColorR", car.GetComponent<SpriteRenderer>().color.r);
			PlayerPrefs.SetFloat(car.name + "BodyColorG", car.GetComponent<SpriteRenderer>().color.g);
			PlayerPrefs.SetFloat(car.name + "BodyColorB", car.GetComponent<SpriteRenderer>().color.b);
			Bank.text = PlayerPrefs.GetInt("Cash") + "$";
			Back();
		}
		if(paint_part == "Neon" && PlayerPrefs.GetInt("Cash") >= 100){
			PlayerPrefs.SetInt("Cash", PlayerPrefs.GetInt("Cash") - 100);
			PlayerPrefs.SetFloat(car.name + "NeonColorR", car.GetComponent<CarController>().Shadow.GetComponent<SpriteRenderer>().color.r);
			PlayerPrefs.SetFloat(car.name + "NeonColorG", car.GetComponent<CarController>().Shadow.GetComponent<SpriteRenderer>().color.g);
			PlayerPrefs.SetFloat(car.name + "NeonColorB", car.GetComponent<CarController>().Shadow.GetComponent<SpriteRenderer>().color.b);
			Bank.text = PlayerPrefs.GetInt("Cash") + "$";
			Back();
		}
	}
	/// <summary>
	/// Turns Hue into a pure colour in six 60-degree bands, scales it by Brightness, then blends it
	/// toward grey at Brightness by (1 - Saturation). For Hue 90, S 0.5, V 0.8: the band gives
	/// (0.5, 1, 0), scaling gives (0.4, 0.8, 0), and blending gives (0.6, 0.8, 0.4).
	/// </summary>
	public void PreviewBodyColor(){
		// A hue outside 0 to 360 matches no band, so the result stays Color.clear with alpha 0.
		Color newcolor = Color.clear;
		if(Hue >= 0 && Hue <= 60){
			newcolor = new Color(1, Hue/60, 0);
		}
		if(Hue > 60 && Hue <= 120){
			newcolor = new Color(1-(Hue-60)/60, 1,0);
		}
		if(Hue > 120 && Hue <= 180){
			newcolor = new Color(0, 1, (Hue-120)/60);
		}
		if(Hue > 180 && Hue <= 240){
			newcolor = new Color(0, 1-(Hue-180)/60, 1);
		}
		if(Hue > 240 && Hue <= 300){
			newcolor = new Color((Hue-240)/60, 0, 1);
		}
		if(Hue > 300 && Hue <= 360){
			newcolor = new Color(1, 0, 1-(Hue-300)/60);
		}

		newcolor.r *= Brightness;
		newcolor.g *= Brightness;
		newcolor.b *= Brightness;

		newcolor.r += (Brightness - newcolor.r) * (1-Saturation);
		newcolor.g += (Brightness - newcolor.g) * (1-Saturation);
		newcolor.b += (Brightness - newcolor.b) * (1-Saturation);

		// The part not being painted is set back to its saved colour, so switching paint_part
		// drops its unsaved preview. Colour keys never saved read 0, which gives black.
		if(paint_part == "Body"){
			car.GetComponent<CarController>().SetBodyColor(newcolor);
		}else{
			car.GetComponent<CarController>().SetBodyColor(new Color(PlayerPrefs.GetFloat(car.name + "BodyColorR"), PlayerPrefs.GetFloat(car.name + "BodyColorG"), PlayerPrefs.GetFloat(car.name + "BodyColorB")));
		}

		if(paint_part == "Neon"){
			car.GetComponent<CarController>().SetNeonColor(newcolor);
		}else{
			car.GetComponent<CarController>().SetNeonColor(new Color(PlayerPrefs.GetFloat(car.name + "NeonColorR"), PlayerPrefs.GetFloat(car.name + "NeonColorG"), PlayerPrefs.GetFloat(car.name + "NeonColorB")));
		}
	}

	public void GoEngine(){
		EngineBool = true;
		MenuBool = false;
		Click1();
	}

	/// <summary>
	/// Loads the saved level of the chosen stage and prices the next level as (1 + level) times a
	/// base. For TurboStage at level 2 that is 3 * 620 = 1860, shown with +45 hp.
	/// </summary>
	public void GoStages(string str){
		StagePart = str;
		stage = PlayerPrefs.GetInt(car.name + str);

		//set price
		if(StagePart == "AirStage"){
			price = (1 + stage) * 50;
			up_hp = 2;
		}
		if(StagePart == "ExhaustStage"){
			price = (1 + stage) * 80;
			up_hp = 3;
		}
		if(StagePart == "ECUStage"){
			price = (1 + stage) * 120;
			up_hp = 4;
		}
		if(StagePart == "IntakeStage"){
			price = (1 + stage) * 70;
			up_hp = 2;
		}
		if(StagePart == "HeadStage"){
			price = (1 + stage) * 90;
			up_hp = 3;
		}
		if(StagePart == "PistonsStage"){
			price = (1 + stage) * 130;
			up_hp = 3;
		}
		if(StagePart == "TurboStage"){
			price = (1 + stage) * 620;
			up_hp = 45;
		}
		if(StagePart == "CamshaftsStage"){
			price = (1 + stage) * 150;
			up_hp = 5;
		}
		if(StagePart == "ClutchStage"){
			price = (1 + stage) * 165;
			up_hp = 1;
		}
		if(StagePart == "NitrousStage"){
			price = (1 + stage) * 200;
			up_hp = 20;
		}
		if(StagePart == "TiresStage"){
			price = (1 + stage) * 240;
			up_hp = 1;
		}

		stage_price.text = price + "$";
		stage_hp.text = "+" + up_hp + " hp";

		// Nitrous shows its total gain instead of the next step: level 3 gives 20 * 3 = +60 hp.
		if(StagePart == "NitrousStage"){
			stage_hp.text = "+" + (up_hp * stage) + " hp";
		}

		// Shift time falls by 0.025 s per level, for example level 2 gives 0.4 - 0.05 = 0.350 sec.
		// Dividing by 40.0f keeps this in floats.
		if(StagePart == "ClutchStage"){
			stage_hp.text = "Shift Time: " + (0.4f - stage / 40.0f).ToString("F3") + " sec";
		}

		// Grip rises by 10 per level from 50, so level 3 shows 80.000.
		if(StagePart == "TiresStage"){
			stage_hp.text = "Grip: " + (50.0f + stage * 10).ToString("F3");
		}

		EngineBool = false;
		StagesMode = true;

		// At level 5 the stage is maxed, so the price and gain rows hide. Nitrous and Clutch keep
		// their info row because it describes the current level.
		if(PlayerPrefs.GetInt(car.name + StagePart) < 5){
			stage_price.transform.parent.gameObject.SetActive(true);
			stage_hp.transform.parent.gameObject.SetActive(true);
		}else{
			stage_price.transform.parent.gameObject.SetActive(false);
			stage_hp.transform.parent.gameObject.SetActive(false);
		}
		if(StagePart == "NitrousStage" || StagePart == "ClutchStage"){
			stage_hp.transform.parent.gameObject.SetActive(true);
		}
		LoadStages();

		Click1();
	}

	/// <summary>
	/// Shows one indicator per bought level. It then recomputes engine power so the info line's HP
	/// includes the change.
	/// </summary>
	public void LoadStages(){
		for(int i=0;i<stages.childCount;i++){
			if(i < PlayerPrefs.GetInt(car.name + StagePart)){
				stages.GetChild(i).gameObject.SetActive(true);
			}else{
				stages.GetChild(i).gameObject.SetActive(false);
			}
		}

		car.GetComponent<CarController>().LoadEnginePower();
		car_info.text = "CAR: " + car.name.ToUpper() + " - " + car.GetComponent<CarController>().HP + "HP";
	}

	/// <summary>
	/// Works only below level 5 and with enough cash. After paying, the level goes up by one and
	/// the display is rebuilt with the next level's price, using the same table as GoStages.
	/// </summary>
	public void UpStage(){
		if(PlayerPrefs.GetInt(car.name + StagePart) < 5 && PlayerPrefs.GetInt("Cash") >= price){
			PlayerPrefs.SetInt("Cash", PlayerPrefs.GetInt("Cash") - price);
			Bank.text = PlayerPrefs.GetInt("Cash") + "$";
			PlayerPrefs.SetInt(car.name + StagePart, PlayerPrefs.GetInt(car.name + StagePart) + 1);

			//set price
			stage = PlayerPrefs.GetInt(car.name + StagePart);
			if(StagePart == "AirStage"){
				price = (1 + stage) * 50;
				up_hp = 2;
			}
			if(StagePart == "ExhaustStage"){
				price = (1 + stage) * 80;
				up_hp = 3;
			}
			if(StagePart == "ECUStage"){
				price = (1 + stage) * 120;
				up_hp = 4;
			}
			if(StagePart == "IntakeStage"){
				price = (1 + stage) * 70;
				up_hp = 2;
			}
			if(StagePart == "HeadStage"){
				price = (1 + stage) * 90;
				up_hp = 3;
			}
			if(StagePart == "PistonsStage"){
				price = (1 + stage) * 130;
				up_hp = 3;
			}
			if(StagePart == "TurboStage"){
				price = (1 + stage) * 620;
				up_hp = 45;
			}
			if(StagePart == "CamshaftsStage"){
				price = (1 + stage) * 150;
				up_hp = 5;
			}
			if(StagePart == "ClutchStage"){
				price = (1 + stage) * 165;
				up_hp = 1;
			}
			if(StagePart == "NitrousStage"){
				price = (1 + stage) * 200;
				up_hp = 20;
			}
			if(StagePart == "TiresStage"){
				price = (1 + stage) * 240;
				up_hp = 1;
			}

			stage_price.text = price + "$";
			stage_hp.text = "+" + up_hp + " hp";

			if(StagePart == "NitrousStage"){
				stage_hp.text = "+" + (up_hp * stage) + " hp";
			}

			if(StagePart == "ClutchStage"){
				stage_hp.text = "Shift Time: " + (0.4f - stage / 40.0f).ToString("F3") + " sec";
			}

			if(StagePart == "TiresStage"){
				stage_hp.text = "Grip: " + (50.0f + stage * 10).ToString("F3");
			}

			EngineBool = false;
			StagesMode = true;

			if(PlayerPrefs.GetInt(car.name + StagePart) < 5){
				stage_price.transform.parent.gameObject.SetActive(true);
				stage_hp.transform.parent.gameObject.SetActive(true);
			}else{
				stage_price.transform.parent.gameObject.SetActive(false);
				stage_hp.transform.parent.gameObject.SetActive(false);
			}
			if(StagePart == "NitrousStage" || StagePart == "ClutchStage"){
				stage_hp.transform.parent.gameObject.SetActive(true);
			}
			LoadStages();
			//update car in garage
			car.GetComponent<CarController>().LoadRims(PlayerPrefs.GetInt(car.name + "Rims"));
			stage_price.text = price + "$";
			Click1();
		}
	}

	/// <summary>
	/// Lowers the level by one down to 0 without changing Cash. The price shown drops to the cost
	/// of the level just removed.
	/// </summary>
	public void DownStage(){
		if(PlayerPrefs.GetInt(car.name + StagePart) > 0){
			
			PlayerPrefs.SetInt(car.name + StagePart, PlayerPrefs.GetInt(car.name + StagePart) - 1);

			//set price
			stage = PlayerPrefs.GetInt(car.name + StagePart);
			if(StagePart == "AirStage"){
				price = (1 + stage) * 50;
				up_hp = 2;
			}
			if(StagePart == "ExhaustStage"){
				price = (1 + stage) * 80;
				up_hp = 3;
			}
			if(StagePart == "ECUStage"){
				price = (1 + stage) * 120;
				up_hp = 4;
			}
			if(StagePart == "IntakeStage"){
				price = (1 + stage) * 70;
				up_hp = 2;
			}
			if(StagePart == "HeadStage"){
				price = (1 + stage) * 90;
				up_hp = 3;
			}
			if(StagePart == "PistonsStage"){
				price = (1 + stage) * 130;
				up_hp = 3;
			}
			if(StagePart == "TurboStage"){
				price = (1 + stage) * 620;
				up_hp = 45;
			}
			if(StagePart == "CamshaftsStage"){
				price = (1 + stage) * 150;
				up_hp = 5;
			}
			if(StagePart == "ClutchStage"){
				price = (1 + stage) * 165;
				up_hp = 1;
			}
			if(StagePart == "NitrousStage"){
				price = (1 + stage) * 200;
				up_hp = 20;
			}
			if(StagePart == "TiresStage"){
				price = (1 + stage) * 240;
				up_hp = 1;
			}

			stage_price.text = price + "$";
			stage_hp.text = "+" + up_hp + " hp";

			if(StagePart == "NitrousStage"){
				stage_hp.text = "+" + (up_hp * stage) + " hp";
			}

			if(StagePart == "ClutchStage"){
				stage_hp.text = "Shift Time: " + (0.4f - stage / 40.0f).ToString("F3") + " sec";
			}

			if(StagePart == "TiresStage"){
				stage_hp.text = "Grip: " + (50.0f + stage * 10).ToString("F3");
			}

			EngineBool = false;
			StagesMode = true;

			if(PlayerPrefs.GetInt(car.name + StagePart) < 5){
				stage_price.transform.parent.gameObject.SetActive(true);
				stage_hp.transform.parent.gameObject.SetActive(true);
			}else{
				stage_price.transform.parent.gameObject.SetActive(false);
				stage_hp.transform.parent.gameObject.SetActive(false);
			}
			if(StagePart == "NitrousStage" || StagePart == "ClutchStage"){
				stage_hp.transform.parent.gameObject.SetActive(true);
			}

			LoadStages();
			//update car in garage
			car.GetComponent<CarController>().LoadRims(PlayerPrefs.GetInt(car.name + "Rims"));
			stage_price.text = price + "$";
			Click1();
		}
	}

	/// <summary>
	/// Every rim variant has a flat price of 600. Browsing starts at the saved rims.
	/// </summary>
	public void GoRims(){
		price = 600;
		ItemIndex = PlayerPrefs.GetInt(car.name + "Rims");
		if(PlayerPrefs.GetInt(car.name + "Rims" + ItemIndex) != 1){
			rims_price.SetActive(true);
		}else{
			rims_price.SetActive(false);
		}
		RimsMode = true;
		MenuBool = false;
		Click1();
	}

	/// <summary>
	/// Uses the same buy-or-apply scheme as BuyPart, with keys car.name + "Rims" + index for
	/// ownership and car.name + "Rims" for the selection.
	/// </summary>
	public void BuyRims(){
		if(PlayerPrefs.GetInt(car.name + "Rims" + ItemIndex) != 1){
			if(PlayerPrefs.GetInt("Cash") >= price){
				PlayerPrefs.SetInt("Cash", PlayerPrefs.GetInt("Cash") - price);
				PlayerPrefs.SetInt(car.name + "Rims" + ItemIndex,1);
				PlayerPrefs.SetInt(car.name + "Rims", ItemIndex); // BUY AND APPLY
				Bank.text = PlayerPrefs.GetInt("Cash") + "$";
				Back();
			}
		}else{
			PlayerPrefs.SetInt(car.name + "Rims", ItemIndex); // APPLY
			Back();
		}	
	}

	public void NextRims(){
		// The highest reachable index is the front wheel's childCount minus 2. With 5 children the
		// indices run from 0 to 3.
		if(ItemIndex < car.GetComponent<CarController>().FrontWheel.transform.childCount-2){
			ItemIndex++;
			if(PlayerPrefs.GetInt(car.name + "Rims" + ItemIndex) != 1){
				rims_price.SetActive(true);
			}else{
				rims_price.SetActive(false);
			}
			car.GetComponent<CarController>().LoadRims(ItemIndex);
			Click1();
		}
	}

	public void PrevRims(){
		if(ItemIndex > 0){
			ItemIndex--;
			if(PlayerPrefs.GetInt(car.name + "Rims" + ItemIndex) != 1){
				rims_price.SetActive(true);
			}else{
				rims_price.SetActive(false);
			}
			car.GetComponent<CarController>().LoadRims(ItemIndex);
			Click1();
		}
	}
	public void GoSetup(){
		price = 0;
		SetupBool = true;
		MenuBool = false;
		LoadGearsRatio();
		Click1();
	}

	/// <summary>
	/// Fills up to six gear sliders, skipping any the car lacks. Each shows 400 / (ratio * 2.6), so
	/// a ratio of 3.0 appears as 400 / 7.8 = 51.282.
	/// </summary>
	public void LoadGearsRatio(){
		for(int i=0; i<6;i++){
			if(car.GetComponent<CarController>().Gears.Length >= i+1){
				Setup.transform.Find("gearbox").GetChild(i).GetComponent<UnityEngine.UI.Slider>().value = 400.0f / (car.GetComponent<CarController>().Gears[i] * 2.6f);
				Setup.transform.Find("gearbox").GetChild(i).transform.Find("value").transform.GetChild(1).GetComponent<UnityEngine.UI.Text>().text = (400.0f / (car.GetComponent<CarController>().Gears[i] * 2.6f)).ToString("F3");
			}
			Setup.transform.Find("MaxRPM").Find("value").transform.GetChild(1).GetComponent<UnityEngine.UI.Text>().text = car.GetComponent<CarController>().MaxRPM + " rpm";
			Setup.transform.Find("MaxRPM").GetComponent<UnityEngine.UI.Slider>().value = car.GetComponent<CarController>().MaxRPM;
		}
	}

	/// <summary>
	/// Saves the slider value as shown, in the same 400 / (ratio * 2.6) form LoadGearsRatio
	/// displays, under car.name + "Gear1Ratio". Set2Gear to Set6Gear do the same for their slots.
	/// </summary>
	public void Set1Gear(float value){
		Setup.transform.Find("gearbox").GetChild(0).transform.Find("value").transform.GetChild(1).GetComponent<UnityEngine.UI.Text>().text = value.ToString("F3");
		PlayerPrefs.SetFloat(car.name + "Gear1Ratio", value);
	}
	public void Set2Gear(float value){
		Setup.transform.Find("gearbox").GetChild(1).transform.Find("value").transform.GetChild(1).GetComponent<UnityEngine.UI.Text>().text = value.ToString("F3");
		PlayerPrefs.SetFloat(car.name + "Gear2Ratio", value);
	}
	public void Set3Gear(float value){
		Setup.transform.Find("gearbox").GetChild(2).transform.Find("value").transform.GetChild(1).GetComponent<UnityEngine.UI.Text>().text = value.ToString("F3");
		PlayerPrefs.SetFloat(car.name + "Gear3Ratio", value);
	}
	public void Set4Gear(float value){
		Setup.transform.Find("gearbox").GetChild(3).transform.Find("value").transform.GetChild(1).GetComponent<UnityEngine.UI.Text>().text = value.ToString("F3");
		PlayerPrefs.SetFloat(car.name + "Gear4Ratio", value);
	}
	public void Set5Gear(float value){
		Setup.transform.Find("gearbox").GetChild(4).transform.Find("value").transform.GetChild(1).GetComponent<UnityEngine.UI.Text>().text = value.ToString("F3");
		PlayerPrefs.SetFloat(car.name + "Gear5Ratio", value);
	}
	public void Set6Gear(float value){
		Setup.transform.Find("gearbox").GetChild(5).transform.Find("value").transform.GetChild(1).GetComponent<UnityEngine.UI.Text>().text = value.ToString("F3");
		PlayerPrefs.SetFloat(car.name + "Gear6Ratio", value);
	}
	/// <summary>
	/// The slider float is truncated to an int before saving. The label is then read back from
	/// PlayerPrefs.
	/// </summary>
	public void SetMaxRPM(float value){
		PlayerPrefs.SetInt(car.name + "MaxRPM", (int)value);
		Setup.transform.Find("MaxRPM").Find("value").transform.GetChild(1).GetComponent<UnityEngine.UI.Text>().text = PlayerPrefs.GetInt(car.name + "MaxRPM") + " rpm";
	}
	/// <summary>
	/// Decal editing always starts at decal 0 in move mode.
	/// </summary>
	public void GoDecals(){
		ItemIndex = 0;
		decal_mode = 0;
		DecalsMode = true;
		MenuBool = false;
		NewDecal();
		Click1();
	}
	public void SetDecalMode(int i){
		decal_mode = i;
		Click1();
	}
	/// <summary>
	/// Each decal costs a flat 150. Position, scale and rotation are already saved by FixedUpdate
	/// while editing, so buying only sets the ownership flag.
	/// </summary>
	public void BuyDecal(){
		if(PlayerPrefs.GetInt(car.name + "Decal" + ItemIndex) != 1 && PlayerPrefs.GetInt("Cash") >= 150){
			PlayerPrefs.SetInt("Cash", PlayerPrefs.GetInt("Cash") - 150);
			PlayerPrefs.SetInt(car.name + "Decal" + ItemIndex, 1);
			Bank.text = PlayerPrefs.GetInt("Cash") + "$";
			Back();
		}
	}
	/// <summary>
	/// Destroys the current decal and clears its ownership flag. Its saved transform keys are left
	/// as they are.
	/// </summary>
	public void RemoveDecal(){
		Destroy(car.transform.Find("decals").Find(ItemIndex.ToString()).gameObject);
		PlayerPrefs.SetInt(car.name + "Decal" + ItemIndex, 0);
		Click1();
		Back();
	}
	/// <summary>
	/// ResetDecals removes unbought previews before the next decal is created, so at most one
	/// unbought decal is on the car at a time.
	/// </summary>
	public void NextDecal(){
		if(ItemIndex < car.GetComponent<CarController>().decals.Length-1){
			ItemIndex++;
			ResetDecals();
			NewDecal();
			Click1();
		}
	}
	public void PrevDecal(){
		if(ItemIndex > 0){
			ItemIndex--;
			ResetDecals();
			NewDecal();
			Click1();
		}
	}
	/// <summary>
	/// Decal objects are named after their index, which is how Find and ResetDecals match them to
	/// their keys. A newly created decal overwrites its saved transform keys with the prefab's
	/// starting values. An existing child, such as an owned decal, is reused as it is.
	/// </summary>
	public void NewDecal(){
		if(car.transform.Find("decals").Find(ItemIndex.ToString()) == null){
			decal = Instantiate(car.GetComponent<CarController>().sticker_prefab, car.transform.position, Quaternion.identity) as GameObject;
			decal.GetComponent<SpriteRenderer>().sprite = car.GetComponent<CarController>().decals[ItemIndex];
			decal.transform.parent = car.transform.Find("decals");
			decal.name = ItemIndex.ToString();
			//reset pref
			PlayerPrefs.SetFloat(car.name + "Decal" + ItemIndex + "PosX", decal.transform.localPosition.x);
			PlayerPrefs.SetFloat(car.name + "Decal" + ItemIndex + "PosY", decal.transform.localPosition.y);
			PlayerPrefs.SetFloat(car.name + "Decal" + ItemIndex + "Scale", decal.transform.localScale.x);
			PlayerPrefs.SetFloat(car.name + "Decal" + ItemIndex + "Rotate", decal.transform.localEulerAngles.z);
		}else{
			decal = car.transform.Find("decals").Find(ItemIndex.ToString()).gameObject;
		}	
		//check decal status
		if(PlayerPrefs.GetInt(car.name + "Decal" + ItemIndex) == 1){
			DecalsTab.transform.Find("buy").gameObject.SetActive(false);
			DecalsTab.transform.Find("remove").gameObject.SetActive(true);
			decal_price.SetActive(false);
		}else{
			DecalsTab.transform.Find("buy").gameObject.SetActive(true);
			DecalsTab.transform.Find("remove").gameObject.SetActive(false);
			decal_price.SetActive(true);
		}
	}
	/// <summary>
	/// Keeps owned decals and destroys the others. Destroy takes effect at the end of the frame, so
	/// childCount and GetChild(i) stay stable while the loop runs.
	/// </summary>
	public void ResetDecals(){
		decal = null;
		for(int i=0;i<car.transform.Find("decals").childCount;i++){
			if(PlayerPrefs.GetInt(car.name + "Decal" + car.transform.Find("decals").GetChild(i).name) != 1){
				Destroy(car.transform.Find("decals").GetChild(i).gameObject);
			}
		}
	}
	/// <summary>
	/// Starts part selection at the saved variant. It hides the parts overlay, clears the four
	/// panel flags and switches to SelectMode. BodyBool being cleared stops FixedUpdate from
	/// picking again on later steps.
	/// </summary>
	public void SetTuningPart(string part){
		ItemIndex = PlayerPrefs.GetInt(car.name + part);
		car.transform.Find("parts").gameObject.SetActive(false);
		TuningPart = part;
		SetupBool = false;
		GarageBool = false;
		BodyBool = false;
		EngineBool = false;
		SelectMode = true;
		if(PlayerPrefs.GetInt(car.name + TuningPart + ItemIndex) != 1){
			part_price.SetActive(true);
		}else{
			part_price.SetActive(false);
		}
		Click1();
	}

	public void OpenMap(){
		MapMode = true;
		MenuBool = false;
		Tone1();
	}

	/// <summary>
	/// The prize is a random 50 to 100 scaled by (1 + car index / 2), then truncated. Car index 2
	/// with a roll of 80 gives 80 * 2 = 160. Network is set to 0 because this race is offline.
	/// </summary>
	public void Race(string area){
		PlayerPrefs.SetInt("Prize", (int)(Random.Range(50.0f, 100.0f) * (1 + PlayerPrefs.GetInt("Car") / 2.0f)));
		Click1();
		PlayerPrefs.SetInt("Network", 0);
		loadingScreen.SetActive(true);
		Application.LoadLevelAsync(area);
	}
	/// <summary>
	/// Each mode has its own independent if block, run in this order. Part selection reaches this
	/// method with the four panel flags cleared, so the first block is skipped. The SelectMode
	/// block then reopens Body without falling through to the menu.
	/// </summary>
	public void Back(){
		if(SetupBool || GarageBool || BodyBool || EngineBool){
			car.transform.Find("parts").gameObject.SetActive(false);
			// Leaving the garage discards the browsed car and respawns the saved one, so a car
			// that was not bought is never left on display.
			if(GarageBool){
				ItemIndex = PlayerPrefs.GetInt("Car");
				Destroy(car.GetComponent<CarController>().Shadow);
				Destroy(car);
				car = Instantiate(cars[ItemIndex], spawn.transform.position, spawn.transform.rotation) as GameObject;
				car.name = cars[ItemIndex].name;
				car.GetComponent<CarController>().Clutch = true;
				car.GetComponent<CarController>().LoadEnginePower();
				car_info.text = "CAR: " + car.name.ToUpper() + " - " + car.GetComponent<CarController>().HP + "HP";
				car_price.transform.GetChild(1).GetComponent<UnityEngine.UI.Text>().text = car.GetComponent<CarController>().price + "$";
			}
			TuningType = string.Empty;
			MenuBool = true;
			SetupBool = false;
			GarageBool = false;
			BodyBool = false;
			EngineBool = false;
		}
		// Stages return to the Engine panel rather than the menu.
		if(StagesMode){
			price = 0;
			EngineBool = true;
			StagesMode = false;
		}
		if(DecalsMode){
			MenuBool = true;
			DecalsMode = false;
			ResetDecals();
		}
		// Paint previews are undone by reapplying both saved colours.
		if(PaintMode){
			MenuBool = true;
			PaintMode = false;
			car.GetComponent<CarController>().SetBodyColor(new Color(PlayerPrefs.GetFloat(car.name + "BodyColorR"), PlayerPrefs.GetFloat(car.name + "BodyColorG"), PlayerPrefs.GetFloat(car.name + "BodyColorB")));
			car.GetComponent<CarController>().SetNeonColor(new Color(PlayerPrefs.GetFloat(car.name + "NeonColorR"), PlayerPrefs.GetFloat(car.name + "NeonColorG"), PlayerPrefs.GetFloat(car.name + "NeonColorB")));
		}
		if(LocalRaceMode){
			MenuBool = true;
			Network.Disconnect();
			LocalRaceMode = false;
		}
		if(RimsMode){ // set saved rims
			car.GetComponent<CarController>().LoadRims(PlayerPrefs.GetInt(car.name + "Rims"));
			MenuBool = true;
			RimsMode = false;
		}
		// ResetTuning puts back the saved parts in place of the previewed variant.
		if(SelectMode){ // set saved tunings and parts
			car.GetComponent<CarController>().ResetTuning();
			if(TuningType == "Body"){
				BodyBool = true;
				car.transform.Find("parts").gameObject.SetActive(true);
			}
			if(TuningType == "Engine"){
				EngineBool = true;
			}
			if(TuningType == "Garage"){
				GarageBool = true;
			}
			if(TuningType == "Setup"){
				SetupBool = true;
			}
			TuningPart = string.Empty;
			SelectMode = false;
		}
		if(MapMode){
			MenuBool = true;
			MapMode = false;
		}
		Tone1();
	}


	/// <summary>
	/// Click1, Click2 and Tone1 swap the shared source's clip and restart it.
	/// </summary>
	void Click1(){
		click_fx.clip = click1;
		click_fx.Play();
	}

	void Click2(){
		click_fx.clip = click2;
		click_fx.Play();
	}

	void Tone1(){
		click_fx.clip = tone1;
		click_fx.Play();
	}
	// Touch Part selection
	void FixedUpdate () {
		if(BodyBool){
			//find part in touch
			
			if(Input.touchCount > 0){
				// A raycast with a zero direction works as a point query at the touch position.
				// Only colliders tagged "part" select a part, and the collider's name becomes
				// TuningPart.
				RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position), Vector2.zero);
				if(hit){
					if(hit.collider.CompareTag("part")){
						SetTuningPart(hit.collider.name);
						SelectedPartName.text = hit.collider.name.ToUpper();
					}
				}
			}

			if(Input.GetMouseButton(0)){
				RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
				if(hit){
					if(hit.collider.CompareTag("part")){
						SetTuningPart(hit.collider.name);
						SelectedPartName.text = hit.collider.name.ToUpper();
					}
				}
			}
		}

		if(DecalsMode){
			// In the Windows editor, decals follow mouse axes while the button is held. On other
			// platforms they follow the first touch's delta.
			if(Application.platform == RuntimePlatform.WindowsEditor){
				if(Input.GetMouseButton(0)){
					if(decal_mode == 0 && decal != null){
						// Moving clamps the world position to x from -5 to 5 and y from -1.4 to
						// 1.4. It then saves the local position so the decal reloads relative to
						// the car.
						decal.transform.position = new Vector3(Mathf.Clamp(decal.transform.position.x + (Input.GetAxis("Mouse X")), -5 , 5), Mathf.Clamp(decal.transform.position.y + (Input.GetAxis("Mouse Y")), -1.4f , 1.4f),0);
						PlayerPrefs.SetFloat(car.name + "Decal" + ItemIndex + "PosX", decal.transform.localPosition.x);
						PlayerPrefs.SetFloat(car.name + "Decal" + ItemIndex + "PosY", decal.transform.localPosition.y);
					}
					if(decal_mode == 1 && decal != null){
						// Scale grows with vertical motion while it is at or below 1.6. Once it
						// passes 1.6 it snaps back to exactly 1.6.
						if(decal.transform.localScale.x <= 1.6f){
							decal.transform.localScale += new Vector3(Input.GetAxis("Mouse Y"), Input.GetAxis("Mouse Y"), 0);
						}else{
							decal.transform.localScale = new Vector3(1.6f, 1.6f, 1f);
						}
						PlayerPrefs.SetFloat(car.name + "Decal" + ItemIndex + "Scale", decal.transform.localScale.x);
					}
					if(decal_mode == 2 && decal != null){
						// Vertical motion times 10 rotates the decal around z, and the resulting
						// local z angle is saved.
						decal.transform.Rotate(0, 0, Input.GetAxis("Mouse Y")*10);
						PlayerPrefs.SetFloat(car.name + "Decal" + ItemIndex + "Rotate", decal.transform.localEulerAngles.z);
					}
				}
			}else{
				if(Input.touchCount > 0){
					if(decal_mode == 0 && decal != null){
						decal.transform.position = new Vector3(Mathf.Clamp(decal.transform.position.x + (Input.GetTouch(0).deltaPosition.x), -5 , 5), Mathf.Clamp(decal.transform.position.y + (Input.GetTouch(0).deltaPosition.y), -1.4f , 1.4f),0);
						PlayerPrefs.SetFloat(car.name + "Decal" + ItemIndex + "PosX", decal.transform.localPosition.x);
						PlayerPrefs.SetFloat(car.name + "Decal" + ItemIndex + "PosY", decal.transform.localPosition.y);
					}
					if(decal_mode == 1){
						if(decal.transform.localScale.x <= 1.6f){
							if(decal != null){
								decal.transform.localScale += new Vector3(Input.GetTouch(0).deltaPosition.y, Input.GetTouch(0).deltaPosition.y, 0);
								PlayerPrefs.SetFloat(car.name + "Decal" + ItemIndex + "Scale", decal.transform.localScale.x);
							}
						}else{
							decal.transform.localScale = new Vector3(1.6f, 1.6f, 1f);
							PlayerPrefs.SetFloat(car.name + "Decal" + ItemIndex + "Scale", decal.transform.localScale.x);
						}
					}
					if(decal_mode == 2 && decal != null){
						decal.transform.Rotate(0, 0, Input.GetTouch(0).deltaPosition.y*10);
						PlayerPrefs.SetFloat(car.name + "Decal" + ItemIndex + "Rotate", decal.transform.localEulerAngles.z);
					}
				}
			}
			
		}

		// The car info bar shows only on the menu, the garage and the stages panel.
		if(MenuBool || GarageBool || StagesMode){
			car_info.transform.parent.gameObject.SetActive(true);
		}else{
			car_info.transform.parent.gameObject.SetActive(false);
		}

		// Applies every mode flag to its panel each physics step. This is why the handlers above
		// change only flags.
		Body.SetActive(BodyBool);
		Garage.SetActive(GarageBool);
		Menu.SetActive(MenuBool);
		Setup.SetActive(SetupBool);
		DecalsTab.SetActive(DecalsMode);
		PaintTab.SetActive(PaintMode);
		RimsTab.SetActive(RimsMode);
		LocalRaceTab.SetActive(LocalRaceMode);
		Engine.SetActive(EngineBool);
		SelectTab.SetActive(SelectMode);
		Map.SetActive(MapMode);
		MapMenu.SetActive(MapMode);
		StagesTab.SetActive(StagesMode);
	}


	/// <summary>
	/// Restores the last IP and bet and clears Ready each time the lobby opens.
	/// </summary>
	public void GoLocalRace(){
		LocalRaceMode = true;
		MenuBool = false;
		ip_connect.text = PlayerPrefs.GetString("LastIP");
		Bet.text = PlayerPrefs.GetInt("Bet") + "$";
		Ready = false;
		Click1();
	}

	/// <summary>
	/// A bet above current cash is ignored and leaves the label unchanged. An accepted bet is
	/// truncated to whole dollars.
	/// </summary>
	public void SetBet(float bet){
		if(bet <= PlayerPrefs.GetInt("Cash")){
			PlayerPrefs.SetInt("Bet", (int)bet);
			Bet.text = bet.ToString("F0") + "$";
		}
	}

	// Set IP on InputField
	public void SetIP (string str){
		ip = str;
		PlayerPrefs.SetString("LastIP", str);
	}
	// Create server
	public void StartLobby (){
		// NAT punchthrough is used when the machine has no public address. The server allows 2
		// connections on port 25000. Success raises OnServerInitialized.
		bool useNat = !Network.HavePublicAddress();

		Network.InitializeServer(2,25000,useNat);
	}
	// Join Server
	public void JoinLobby (){
		// The only check on the address is a length above 4 characters. Success raises
		// OnConnectedToServer.
		if(ip.Length > 4){
			State.text = "Joining...";
			Network.Connect(ip, 25000);
		}else{
			State.text = "IP is invalid!";
		}
	}
	
	/// <summary>
	/// Legacy Network callback on the host. It drops the menu car and sets Network to 1 before
	/// loading race_1, the counterpart of the 0 written by Start and Race.
	/// </summary>
	void OnPlayerConnected(NetworkPlayer player){
		State.text = "Player Joined!";
		Destroy(car);
		PlayerPrefs.SetInt("Network", 1);
		loadingScreen.SetActive(true);
		Application.LoadLevelAsync("race_1");
	}
	
	void OnPlayerDisconnected(NetworkPlayer player){
		State.text = "Player Leaved!";
	}

	void OnDisconnectedFromServer(NetworkDisconnection info){
		LocalRaceLobby.SetActive(false);
	}

	/// <summary>
	/// Client-side join. It does the same as the host but loads race_1 synchronously.
	/// </summary>
	void OnConnectedToServer(){
		LocalRaceLobby.SetActive(true);
		State.text = "Joined!";
		YourIP.text = string.Empty;
		Destroy(car);
		PlayerPrefs.SetInt("Network", 1);
		loadingScreen.SetActive(true);
		Application.LoadLevel("race_1");
	}

	void OnServerInitialized(){
		PlayerPrefs.SetInt("Network", 1);
		loadingScreen.SetActive(true);
		Application.LoadLevelAsync("race_1");
	}

	/// <summary>
	/// Writes PlayerPrefs to disk before the application quits.
	/// </summary>
	public void ExitGame(){
		PlayerPrefs.Save();
		Application.Quit();
	}
}
