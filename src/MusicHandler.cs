using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MusicHandler : MonoBehaviour
{
    public AudioSource musicPlayer;
    private float delay =180;
    private float whenMusicEnded;
    // Start is called before the first frame update
    void Start()
    {
        // kick-off the music after a delay
        StartCoroutine(PlayMusic());
    }

    private IEnumerator PlayMusic() {
        // The first play starts five seconds after Start.
        yield return new WaitForSeconds(5);

        while (true) {
            musicPlayer.Play();
            // Waits until the clip finishes, then waits out the delay. isPlaying is also false
            // while paused, so pausing would restart this cycle.
            yield return new WaitUntil(() => !musicPlayer.isPlaying);
            whenMusicEnded = Time.time;
            // delay is in seconds, so there are 180 seconds of silence between plays.
            yield return new WaitUntil(() => Time.time > whenMusicEnded + delay);
        }
    }
}
