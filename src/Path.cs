using UnityEngine;

[System.Serializable]
public class Path : MonoBehaviour
{
	public GameObject Car;
    public GameObject[] Checks;

	public void  Start (){
		Car = GameObject.FindGameObjectWithTag("Player");
		Checks = GameObject.FindGameObjectsWithTag("Checkpoint");
	}
	
	public void  FixedUpdate (){
		int i;
		Color pathColor = GetComponent<MeshRenderer>().material.color;
		// The alpha is forced to half on every step.
		pathColor.a = 0.5f;
		GetComponent<MeshRenderer>().material.color = pathColor;
		// The car is looked up again while it is missing: it may spawn after this Start, or be
		// replaced through the HUD. With no car in the scene the colour stays as it is.
		if (Car == null)
			Car = GameObject.FindGameObjectWithTag("Player");
	for (i=0;Car != null && i<Checks.Length;i++)
		{
		// Only checkpoints within 70 units count. Later ones in the array override earlier ones.
		if (Vector3.Distance(Car.transform.position, Checks[i].transform.position) <= 70)
			{
			// At speed 150, red starts within 35 units and yellow within 50. Lerping by 0.1 per
			// step fades the colour gradually.
			if (15 + Vector3.Distance(Car.transform.position, Checks[i].transform.position) <= Car.GetComponent<Car>().Speed/3)
				GetComponent<MeshRenderer>().material.color = Color.Lerp(GetComponent<Renderer>().material.color, Color.red, 0.1f);
			else
			if (10 + Vector3.Distance(Car.transform.position, Checks[i].transform.position) <= Car.GetComponent<Car>().Speed/2.5f)
				GetComponent<MeshRenderer>().material.color = Color.Lerp(GetComponent<Renderer>().material.color, Color.yellow, 0.1f);
			else
				GetComponent<MeshRenderer>().material.color = Color.Lerp(GetComponent<Renderer>().material.color, Color.green, 0.1f);
			}
		}
	}
}
