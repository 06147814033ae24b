/*
 * Keeps background music playing. When only one clip is set, a single clip loops forever;
 * otherwise Update picks a new random clip each time the source falls silent. StopMusic halts this
 * until StartMusic picks again.
 */
using UnityEngine;

public class MusicPlayer : MonoBehaviour
{
    public bool playOnAwake = true;

    public AudioSource musicSource;

    public AudioClip[] musicClips;

    public bool allowSongRepeats;

    private bool onlyOneTrack;

    private int currentTrackIndex = -1;

    private bool stopped;

    private void Start()
    {
        if (playOnAwake)
        {
            AssignAndStartMusic();
        }
    }

    private void Update()
    {
        // The early return also keeps the no-repeat loop below from spinning forever when there is
        // only one clip to pick.
        if (onlyOneTrack || stopped)
        {
            return;
        }
        if (!musicSource.isPlaying)
        {
            int nextTrackIndex = Random.Range(0, musicClips.Length);
            if (!allowSongRepeats)
            {
                // Rerolls until the pick differs from the last one; with three clips, each roll
                // has a one-in-three chance of repeating.
                while (nextTrackIndex == currentTrackIndex)
                {
                    nextTrackIndex = Random.Range(0, musicClips.Length);
                }
            }
            currentTrackIndex = nextTrackIndex;
            musicSource.clip = musicClips[nextTrackIndex];
            musicSource.Play();
        }
    }

    private void AssignAndStartMusic()
    {
        stopped = false;
        // Assigns the clip; Update starts playback on the next frame because isPlaying is false.
        // Update skips a lone clip, so that one is started here.
        currentTrackIndex = Random.Range(0, musicClips.Length);
        musicSource.clip = musicClips[currentTrackIndex];
        if (musicClips.Length == 1)
        {
            onlyOneTrack = true;
            musicSource.loop = true;
            musicSource.Play();
        }
        else
        {
            musicSource.loop = false;
        }
    }

    public void StopMusic()
    {
        // Setting stopped first keeps Update from treating the silence as a finished track.
        stopped = true;
        musicSource.Stop();
    }

    public void StartMusic()
    {
        AssignAndStartMusic();
    }
}
