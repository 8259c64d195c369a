/*
 * Drives the race HUD by finding the player car (tag "Player") and the opponent (tag "bot"). It
 * detects the finish line, times the run, settles cash in PlayerPrefs, and turns the car's engine
 * and turbo state into needle angles and button visibility. The on-screen buttons call SetGas,
 * ShiftUp and ShotNitrous, which forward to the player's CarController. race1 sets Started after
 * its countdown, which begins the timers. Finish then locks in the result, and Rewarded makes the
 * payout happen once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class race_hud : MonoBehaviour
{
    public Transform finish;
    public GameObject car;
    public GameObject bot;
    public RectTransform rpm_pointer, speed_pointer, boost_pointer,rpmMask;
    IEnumerator Start()
    {
        // Waits a moment before looking up the "Player"-tagged car, giving other Start methods
        // time to spawn it.
        yield return new WaitForSeconds(0.01f);
        if (GameObject.FindGameObjectWithTag("Player")!=null && car == null)
        {
            car = GameObject.FindGameObjectWithTag("Player");
        }
        if (car!=null)
        {
            // Rotates the rev-limit mask by one degree per 46 RPM of MaxRPM above 7000, so MaxRPM
            // 9300 gives -50 degrees.
            rpmMask.transform.localEulerAngles = new Vector3(0, 0, -(car.GetComponent<CarController>().MaxRPM-7000)/46);
        }
        Application.targetFrameRate = 60;
    }
    public void BackToGarage()
    {
        Network.Disconnect();
        Application.LoadLevel("garage");
    }
    public void NextRace()
    {

        if (PlayerPrefs.GetInt("Network") == 0)
        {
            // The prize is a 50 to 100 roll scaled by 1 + Car/2, so higher car indices pay more:
            // car 2 with a roll of 80 gives 160.
            PlayerPrefs.SetInt("Prize", (int)(UnityEngine.Random.Range(50f, 100f)*(1+PlayerPrefs.GetInt("Car")/2f)));
            Application.LoadLevel(Application.loadedLevel);
        }

        // Only the server restarts a network race: it tells the client to reload, removes both
        // networked cars, then reloads itself.
        if (PlayerPrefs.GetInt("Network") == 1 && Network.isServer)
        {

            GetComponent<NetworkView>().RPC("Restart", RPCMode.Others);
            Network.Destroy(car.GetComponent<NetworkView>().viewID);
            Network.Destroy(bot.GetComponent<NetworkView>().viewID);
            Application.LoadLevel(Application.loadedLevel);
        }
 
    }
    public void SetGas(bool value)
    {
        car.GetComponent<CarController>().Gas = value;
    }
    public void ShiftUp()
    {
        StartCoroutine(car.GetComponent<CarController>().ShiftUp());
    }
    public void ShotNitrous(int value)
    {
        // Nitro can be switched on only while nitroPower is above zero; otherwise it is forced
        // off.
        if (car.GetComponent<CarController>().nitroPower>0)
        {
            car.GetComponent<CarController>().nitroActive = value;
        }
        else
        {
            car.GetComponent<CarController>().nitroActive = 0;
        }
    }
    public float rpm, speed,boost;

    public bool Finish, Started, Win;
    public float timer;
    public GameObject FinishTab;
    public bool Rewarded;
    public Text Racetime, Time100;
    public float timer100;
    public Image LightFX;
    public GameObject GasButton, ShiftButton, NitroButton;
    public RectTransform NitroAmount;
    void FixedUpdate()
    {
        if (Finish == false) 
        {
            if (car != null && bot != null)
            {
                // The race ends when the player's car comes within 2 units of the finish x. The
                // player wins if the bot is behind on x at that moment.
                if (car.transform.position.x > finish.transform.position.x - 2)
                {
                    if (bot.transform.position.x < car.transform.position.x)
                    {
                        Win = true;
                    }
                    else
                    {
                        Win = false;
                    }
                    LightFX.color = Color.white;
                    Finish = true;
                    // Both cars brake with the gas cut once the line is reached.
                    car.GetComponent<CarController>().Brake = true;
                    car.GetComponent<CarController>().Gas = false;
                    bot.GetComponent<CarController>().Brake = true;
                    bot.GetComponent<CarController>().Gas = false;
                }
                if (Started)
                {
                    // Each step adds 0.02, which matches elapsed seconds only at a 0.02 s fixed
                    // timestep.
                    timer += 0.02f; Racetime.text = "1/4 mile: " + timer.ToString("F3") + " sec";
                    // The 0-100 timer stops counting once Speed reaches 100.
                    if (car.GetComponent<CarController>().Speed < 100) { timer100 += 0.02f; Time100.text = "0-100km: " + timer100.ToString("F3") + " sec"; }
                }
            }
        }
        else
        {
            // Fades the light overlay toward transparent white by 15% of the remaining gap each
            // step.
            LightFX.color = Color.Lerp(LightFX.color,new Color(1,1,1,0),0.15f);
            // Rewarded makes the result screen and cash change happen only once per race.
            if (Rewarded == false)
            {
                FinishTab.SetActive(true);
                // Offline, a win pays the Prize stored by NextRace; online, the Bet is added on a
                // win and subtracted on a loss.
                if (PlayerPrefs.GetInt("Network") == 0)
                {
                    if (Win)
                    {
                        FinishTab.transform.Find("Dialog/state").GetComponent<Text>().text = "YOU WIN!";
                        FinishTab.transform.Find("Dialog/prize").GetComponent<Text>().text = PlayerPrefs.GetInt("Prize").ToString() + "$";
                        PlayerPrefs.SetInt("Cash", PlayerPrefs.GetInt("Cash") + PlayerPrefs.GetInt("Prize"));
                    }
                    else
                    {
                        FinishTab.transform.Find("Dialog/state").GetComponent<Text>().text = "YOU LOSE.";
                        FinishTab.transform.Find("Dialog/prize").GetComponent<Text>().text = "0$";
                    }
                }
                else
                {
                    if (Win)
                    {
                        FinishTab.transform.Find("Dialog/state").GetComponent<Text>().text = "YOU WIN!";
                        FinishTab.transform.Find("Dialog/prize").GetComponent<Text>().text = PlayerPrefs.GetInt("Bet").ToString() + "$";
                        PlayerPrefs.SetInt("Cash", PlayerPrefs.GetInt("Cash") + PlayerPrefs.GetInt("Bet"));
                    }
                    else
                    {
                        FinishTab.transform.Find("Dialog/state").GetComponent<Text>().text = "YOU LOSE.";
                        FinishTab.transform.Find("Dialog/prize").GetComponent<Text>().text = "-" + PlayerPrefs.GetInt("Bet").ToString() + "$";
                        PlayerPrefs.SetInt("Cash", PlayerPrefs.GetInt("Cash") - PlayerPrefs.GetInt("Bet"));
                    }
                }
                FinishTab.transform.Find("Dialog/time").GetComponent<Text>().text = "Your Time: " + timer.ToString("F3") + " sec";
                Rewarded = true;
            }
        }
        if (GameObject.FindGameObjectWithTag("Player") != null && car == null)
        {
            car = GameObject.FindGameObjectWithTag("Player");
        }
        if (GameObject.FindGameObjectWithTag("bot") != null && bot == null)
        {
            bot = GameObject.FindGameObjectWithTag("bot");
        }
        if (car != null)
        {
            // The rpm gauge follows the engine sound pitch, smoothed by 30% per step.
            rpm = Mathf.Lerp(rpm,car.GetComponent<CarController>().EngineSound.pitch, 0.3f);
            speed = car.GetComponent<CarController>().Speed;
            boost = (car.GetComponent<CarController>().Turbo.pitch / 3) * car.GetComponent<CarController>().bar;

            // Needles start at 114 degrees and turn clockwise as values grow: pitch 1 gives -46
            // degrees, and speed 130 gives 14.
            rpm_pointer.localEulerAngles = new Vector3(0, 0, 114 - rpm * 160);
            speed_pointer.localEulerAngles = new Vector3(0, 0, 114 - speed / 1.3f);
            boost_pointer.localEulerAngles = new Vector3(0, 0, 114 - boost * 120);


            // While the clutch is engaged and the car is nearly still, only the gas button shows.
            // After release, shift shows, and nitro shows only with nitroPower above zero, with
            // its bar 50 units tall per unit of nitroAmount.
            if (car.GetComponent<CarController>().Clutch)
            {
                if (car.GetComponent<CarController>().Speed<5)
                {
                    GasButton.SetActive(true);
                    ShiftButton.SetActive(false);
                    NitroButton.SetActive(false);
                }
            }
            else
            {
                GasButton.SetActive(false);
                ShiftButton.SetActive(true);
                if (car.GetComponent<CarController>().nitroPower > 0)
                {
                    NitroAmount.sizeDelta = new Vector2(NitroAmount.sizeDelta.x, car.GetComponent<CarController>().nitroAmount*50);
                    NitroButton.SetActive(true);
                }
                else
                {
                    NitroButton.SetActive(false);
                }
            }
        }
    }
    /// <summary>
    /// Sent by the server's NextRace so the client reloads the race scene too.
    /// </summary>
    [RPC]
    public void Restart()
    {
        Application.LoadLevel(Application.loadedLevel);
    }

    /// <summary>
    /// If the other player leaves or the server connection drops, the race is abandoned and the
    /// garage scene loads.
    /// </summary>
    void OnPlayerDisconnected(NetworkPlayer player)
    {
        Network.Disconnect();
        Application.LoadLevel("garage");
    }

    void OnDisconnectedFromServer(NetworkDisconnection info)
    {
        Application.LoadLevel("garage");
    }
}
