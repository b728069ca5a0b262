/*
 * Spawns the saved car choice at this object's transform when the scene starts, names the clone
 * after its prefab and flags the car on Android.
 */
using UnityEngine;

[System.Serializable]
public class SPAWN :  MonoBehaviour
{
    public GameObject[] Cars;
    
    public int car;

    public void Start()
    {
        car = PlayerPrefs.GetInt("Car");
        var Veh = Instantiate(Cars[car], transform.position, transform.rotation);
        Veh.name = Cars[car].name;
        if (Application.platform == RuntimePlatform.Android)
            Veh.GetComponent<Car>().Android = true;
    }
	public void Update ()
	{
	}
}
