/*
 * Drives the race HUD: a startup coroutine runs a three-light countdown with beeps, and each
 * physics step reads the Player-tagged car to fill the lap, gear, speed, checkpoint and result
 * texts. On a first-place finish it adds the prize to the stored money once.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
[System.Serializable]
public class RaceHud : MonoBehaviour {
public GameObject Player;
 public float rpm;
 public RectTransform RPMbar;
 public Text RPMText;
 public Text Gear;
 public Text Speed;
 public Text Laps;
 public Text Finish;
 public Text Checks;
 public GameObject[] StartLights;
 /// <summary>
 /// Set after the prize is paid, so later steps after the finish don't add the money again.
 /// </summary>
 public bool Prized;
 public virtual void loadlevel( string level  )
{
Application.LoadLevel(level);
}
 public virtual void Restart( )
{
Application.LoadLevel(Application.loadedLevel);
}
 public virtual IEnumerator Start( )
{
yield return new WaitForSeconds(1);
Laps.transform.parent.GetComponent<AudioSource>().Play();StartLights[0].SetActive(true);
yield return new WaitForSeconds(1);
Laps.transform.parent.GetComponent<AudioSource>().Play();StartLights[1].SetActive(true);
yield return new WaitForSeconds(1);
// Raises the pitch so the third beep sounds higher.
Laps.transform.parent.GetComponent<AudioSource>().pitch=1.5f;
Laps.transform.parent.GetComponent<AudioSource>().Play();StartLights[2].SetActive(true);
yield return new WaitForSeconds(2);
StartLights[0].SetActive(false);StartLights[1].SetActive(false);StartLights[2].SetActive(false);
}
 public virtual void FixedUpdate( )
{
// If no tagged object is found, Player keeps its last reference.
if(GameObject.FindGameObjectWithTag("Player"))
{
Player=GameObject.FindGameObjectWithTag("Player");
}
if(Player)
{
// Engine audio pitch stands in for rpm and drives the bar and the RPM text.
rpm=Player.GetComponent<AudioSource>().pitch;
Laps.text= "LAP "+Player.GetComponent<Car>().lap+"/"+Player.GetComponent<Car>().laps;
if(!Player.GetComponent<Car>().Clutch)
{
// CurrentGear counts from zero, so gear 0 shows "1".
Gear.text= ((Player.GetComponent<Car>().CurrentGear+1)).ToString();
}
else
{
Gear.text="N";
}
Speed.text= Player.GetComponent<Car>().Speed.ToString("F0")+" KM/H";
if(Player.GetComponent<Car>().finish)
{
Finish.gameObject.SetActive(true);
if(Player.GetComponent<Car>().pos==0)
{
Finish.text="YOU WIN!";
if(!Prized){
PlayerPrefs.SetInt("Money",PlayerPrefs.GetInt("Money")+PlayerPrefs.GetInt("Prize"));
PlayerPrefs.SetString("Win","Congratulations! You Won the race! Take your Prize!");
PlayerPrefs.SetString("RaceState","Win");
PlayerPrefs.SetInt(PlayerPrefs.GetString("CurrentRace"),1);
Prized=true;
}
}
else
{
Finish.text="YOU LOSE!";
// Unlike the win branch, this has no guard and rewrites these keys every step.
PlayerPrefs.SetString("Lose","Sorry! You Lose the race! You can try again!");
PlayerPrefs.SetString("RaceState","Lose");
}
}
Checks.text= "checkpoint: "+Player.GetComponent<Car>().check.ToString("F0")+"/"+Player.GetComponent<Car>().checks.Length;
}
Vector2 barSize=RPMbar.sizeDelta;
// Pitch 0.5 gives a 92-unit bar and a reading near 4500, jittered by -5 to 4.
barSize.x=rpm*184;
RPMbar.sizeDelta=barSize;
RPMText.text= ((rpm*9000)+Random.Range(-5,5)).ToString("F0");
}
}
