/*
 * Picks one of Songs at random on start and plays it.
 */
using UnityEngine;

public class random_song : MonoBehaviour {

    public AudioClip[] Songs;

	void Start () {

        GetComponent<AudioSource>().clip = Songs[Random.Range(0, Songs.Length)];
        GetComponent<AudioSource>().Play();
    }
	
	void FixedUpdate () {
	
	}
}
