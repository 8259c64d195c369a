/*
 * Sets up a drag race from the "Network" and "Car" player preferences. Offline (Network 0), it
 * spawns the chosen car and a randomly picked bot. The bot's power, rev limit, mass, grip and
 * nitro are jittered around the player's car, and the countdown starts at once. Online, the lobby
 * is shown and FixedUpdate spawns each side's networked car. The server's start button calls
 * StartRaceCount, which fires the SyncStart RPC so both peers run the same StartRace countdown.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class race1 : MonoBehaviour {

    public NetworkView netview;
    public GameObject[] cars;
    public GameObject car,bot;
    public Transform bot_spawn;
    public race_hud hud;

    #region lobby
    public GameObject lobby;
    public GameObject start_bt;
    public Text YourIP, State;
    #endregion

    void Start()
    {
        if (PlayerPrefs.GetInt("Network") == 0)
        {
            lobby.SetActive(false);

            // The Car preference is used directly as an index into cars, so it must be within the
            // array.
            car = Instantiate(cars[PlayerPrefs.GetInt("Car")],transform.position, transform.rotation) as GameObject;
            car.name = cars[PlayerPrefs.GetInt("Car")].name;
            car.GetComponent<CarController>().Clutch = true;
            car.GetComponent<CarController>().LoadEnginePower();

            int botIndex = Random.Range(0, cars.Length);
            bot = Instantiate(cars[botIndex], bot_spawn.transform.position, bot_spawn.transform.rotation) as GameObject;
            bot.name = cars[botIndex].name + "_bot";
            bot.GetComponent<CarController>().Bot = true;
            
            // Float range: bot power is 92% to 102% of the player's, so 300 HP becomes 276 to 306.
            bot.GetComponent<CarController>().HP = car.GetComponent<CarController>().HP * Random.Range(0.92f, 1.02f);
            // Integer Random.Range excludes the upper bound, so this adds -500 to 499 RPM; the
            // mass and nitro offsets below likewise run from -5 to 4.
            bot.GetComponent<CarController>().MaxRPM = car.GetComponent<CarController>().MaxRPM + Random.Range(-500, 500);
            bot.GetComponent<CarController>().Clutch = true;
            bot.GetComponent<Rigidbody2D>().mass = car.GetComponent<Rigidbody2D>().mass + Random.Range(-5, 5);
            bot.transform.position += new Vector3(0, 0, 2);
            // New materials are assigned instead of editing sharedMaterial, so other colliders
            // sharing the wheel material keep their friction; each bot wheel gets its base
            // friction plus -2 to +1.
            PhysicsMaterial2D f = new PhysicsMaterial2D(), r = new PhysicsMaterial2D();

            f.friction = bot.GetComponent<CarController>().FrontWheel.GetComponent<CircleCollider2D>().sharedMaterial.friction + Random.Range(-2f, 1f);
            r.friction = bot.GetComponent<CarController>().RearWheel.GetComponent<CircleCollider2D>().sharedMaterial.friction + Random.Range(-2f, 1f);
            bot.GetComponent<CarController>().FrontWheel.GetComponent<CircleCollider2D>().sharedMaterial = f;
            bot.GetComponent<CarController>().RearWheel.GetComponent<CircleCollider2D>().sharedMaterial = r;

            bot.GetComponent<CarController>().ShiftTime = car.GetComponent<CarController>().ShiftTime;
            bot.GetComponent<CarController>().nitroPower = car.GetComponent<CarController>().nitroPower + Random.Range(-5, 5);
            StartCoroutine(StartRace());
        }
        else
        {
            if (Network.isServer)
            {
                lobby.SetActive(true);
                YourIP.text = "Your IP: " + Network.player.ipAddress.ToString();
            }
            else
            {
                lobby.SetActive(true);
                State.text = "Waiting for Player 1...";
                YourIP.text = string.Empty;
            }
            
        }
    }
    /// <summary>
    /// A four-second countdown, then the HUD timer is enabled and the clutch released. When no bot
    /// was spawned (network mode), player_launch gives the opposing car a short forward push in
    /// FixedUpdate.
    /// </summary>
    public IEnumerator StartRace()
    {
        yield return new WaitForSeconds(4f);
        hud.Started = true;
        car.GetComponent<CarController>().Clutch = false;

        if (bot!=null)
        {
            bot.GetComponent<CarController>().Clutch = false;
        }
        else
        {
            player_launch = 0.9f;
        }
    }
    public void StartRaceCount()
    {
        // Starts only on the server, and only once an object tagged "bot" exists, meaning the
        // second car has appeared.
        if (Network.isServer && GameObject.FindGameObjectWithTag("bot") != null)
        {
            start_bt.SetActive(false);
            lobby.SetActive(false);
            netview.RPC("SyncStart", RPCMode.Others);
            StartCoroutine(StartRace());
        }
    }
	void OnPlayerConnected(NetworkPlayer player)
    {
        State.text = "Player 2 Joined!";
        start_bt.SetActive(true);
    }

    /// <summary>
    /// Remaining launch distance: FixedUpdate moves the "bot"-tagged object 0.05 units per step
    /// until this drops to zero, so 0.9 gives about 18 steps, roughly 0.9 units in all.
    /// </summary>
    float player_launch;
    void FixedUpdate()
    {
        if (player_launch > 0)
        {
            player_launch -= 0.05f;
            GameObject.FindGameObjectWithTag("bot").transform.Translate(0.05f, 0, 0);
        }

        if (PlayerPrefs.GetInt("Network") == 1)
        {
            if (!Network.isServer)
            {
                // The client spawns its car only after the other side's car is present, and the
                // car == null check makes this happen once.
                if (GameObject.FindGameObjectWithTag("bot") != null && car == null)
                {
                    car = Network.Instantiate(cars[PlayerPrefs.GetInt("Car")], transform.position, transform.rotation, 0) as GameObject;
                    car.name = cars[PlayerPrefs.GetInt("Car")].name;
                    car.GetComponent<CarController>().Clutch = true;
                    car.GetComponent<CarController>().LoadEnginePower();
                }
            }
            else
            {
                // The server spawns its networked car on the first fixed step, without waiting for
                // the client.
                if (car == null)
                {
                    car = Network.Instantiate(cars[PlayerPrefs.GetInt("Car")], transform.position, transform.rotation, 0) as GameObject;
                    car.name = cars[PlayerPrefs.GetInt("Car")].name;
                    car.GetComponent<CarController>().Clutch = true;
                    car.GetComponent<CarController>().LoadEnginePower();
                }
            }
        }
    }
    /// <summary>
    /// Run on the client by StartRaceCount, so its countdown starts together with the server's.
    /// </summary>
    [RPC]
    public void SyncStart()
    {
        lobby.SetActive(false);
        StartCoroutine(StartRace());
    }
}
