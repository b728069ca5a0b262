/*
 * In-race HUD. On every fixed step it looks up the Player-tagged car, keeps the main camera on
 * only while that car's CamNow is 0, and draws the engine sound pitch as an RPM bar.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class HUD : MonoBehaviour
{
	public RectTransform RPM;
	public GameObject[] Cars;
	public GameObject Car;
	public GameObject Spawn;
	public GameObject MainCam;
    public GameObject CarMenu;
	public GameObject ChangeCarUI;
	
	public void Start()
	{
	}
	public void ChangeCar()
	{
		// Removes the driving controls by object name, together with the current car.
		Destroy(GameObject.Find("Gas"));
		Destroy(GameObject.Find("Brake"));
		Destroy(GameObject.Find("EBrake"));
		Destroy(this.Car);
	}
	public void SpawnCar(int car)
	{
		Instantiate(Cars[car], Spawn.transform.position, Spawn.transform.rotation);
	}

	public void CameraChange () 
	{
		if (this.Car.GetComponent<Car>().CamNow<this.Car.GetComponent<Car>().Cameras.Length) this.Car.GetComponent<Car>().CamNow++;
			else this.Car.GetComponent<Car>().CamNow = 0;
	}
	public void FixedUpdate ()
	{
		if (GameObject.FindGameObjectWithTag("Player") != null)
			this.Car = GameObject.FindGameObjectWithTag("Player");
		if (this.Car != null)
		{
		if (this.Car.GetComponent<Car>().CamNow != 0)
			MainCam.SetActive(false);
		else 
			MainCam.SetActive(true);
		Vector2 rpmSize = RPM.sizeDelta;
		// A pitch of 1 gives a bar 334 wide with red 0.8 and green 0.6; a higher pitch widens the
		// bar and shifts it toward red.
		rpmSize.x = this.Car.GetComponent<AudioSource>().pitch*334;
		RPM.sizeDelta = rpmSize;
		Color rpmColor = RPM.GetComponent<Image>().color;
		rpmColor.r = this.Car.GetComponent<AudioSource>().pitch-0.2f;
		rpmColor.g = 1-(this.Car.GetComponent<AudioSource>().pitch-0.6f);
		RPM.GetComponent<Image>().color = rpmColor;

		}
		else 
			MainCam.SetActive(true);
	}
}
