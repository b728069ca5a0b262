/*
 * Spawns one randomly chosen car prefab at this object's position and rotation.
 */
using System;
using UnityEngine;

[Serializable]
public class BotSpawn : MonoBehaviour
{
	public GameObject[] Cars;

	public void Start()
	{
		Instantiate(Cars[UnityEngine.Random.Range(0, Cars.Length)], transform.position, transform.rotation);
	}

	public void Update()
	{
	}
}
