using UnityEngine;

/// <summary>
/// Sounds of a crushing stone, played by StoneScript: the squish, the hit on a wall and the slide.
/// </summary>
public class PlayStoneSounds : MonoBehaviour
{
    public AudioSource audi01;
    public AudioClip Squish;
    public AudioClip hitWall;
    public AudioClip Move;
    public static float soundMultiplier;

    public void PlaySound(AudioSource source, AudioClip sound, float pitch, float volume)
    {
        source.clip = sound;
        source.pitch = pitch;
        source.volume = volume * soundMultiplier;
        source.Play();
    }

    void Start()
    {
        // Stored volume setting, 1 when unset, shared by every stone as a static multiplier.
        soundMultiplier = PlayerPrefs.GetInt("VolumeSound", 1);
    }
}
