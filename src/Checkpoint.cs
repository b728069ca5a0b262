/*
 * Numbered checkpoint trigger for lap progress. When a Player-tagged car enters, it sets that
 * car's checks entry for this checkpoint only if the previous entry is already set, so checkpoints
 * have to be taken in order; the first one counts with no condition. On a Finish checkpoint the
 * racer is told a lap ended and is given pos as its place, and pos rises once for each racer that
 * finishes, player or Bot.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class Checkpoint : MonoBehaviour
{
    public bool Finish;

    public  int pos;

    public void Start()
    {
    }
    	
    public  void FixedUpdate()
    {
    }
    		
    public  IEnumerator OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            // The checkpoint number is read from the object's name, from character index 10 to the
            // end. A tail of "3" gives number 3, which needs checks[1] set before checks[2] is
            // marked.
            if ((int.Parse(gameObject.name.Substring(10, gameObject.name.Length - 10)) - 1) > 0)
            {
                if (!other.GetComponent<Car>().checks[(int.Parse(gameObject.name.Substring(10, gameObject.name.Length - 10)) - 1)] && other.GetComponent<Car>().checks[(int.Parse(gameObject.name.Substring(10, gameObject.name.Length - 10)) - 2)] == true)
                {
                    print("Checkpoint!");
                    other.GetComponent<Car>().checks[(int.Parse(gameObject.name.Substring(10, gameObject.name.Length - 10)) - 1)] = true;
                    other.GetComponent<Car>().check = int.Parse(gameObject.name.Substring(10, gameObject.name.Length - 10));
                }
            }
            else
            {
                print("Checkpoint!");
                other.GetComponent<Car>().check = int.Parse(gameObject.name.Substring(10, gameObject.name.Length - 10));
                other.GetComponent<Car>().checks[(int.Parse(gameObject.name.Substring(10, gameObject.name.Length - 10)) - 1)] = true;
            }


            if (Finish)
            {
                other.GetComponent<Car>().NewLap(pos);
                if (other.GetComponent<Car>().finish)
                {
                    pos++;
                    yield return new WaitForSeconds(3);
                    Application.LoadLevel(0);
                }
            }
        }
            if ((Finish && (other.tag == "Bot")))
            {
                print("Bot Checkpoint!");
                other.GetComponent<Bot>().NewLap();
                if (other.GetComponent<Bot>().finish)
                    pos++;
            }
    }
}
