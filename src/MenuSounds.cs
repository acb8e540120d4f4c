/*
 * Plays menu sound effects through three AudioSources. The one on this object handles taps and
 * buttons, child 0 handles side scrolls and rewards, and child 1 handles the scroll loop, halo and
 * fill-up. Every volume is multiplied by soundMultiplier, and each play replaces the clip already
 * on its source.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MenuSounds : MonoBehaviour {

	AudioSource audi01;
	AudioSource audi02;
    AudioSource audi03;

    public AudioClip Select;
    public AudioClip Select02;
    public AudioClip Board;
    public AudioClip Unlock;
	public AudioClip Cancel;
	public AudioClip Tap;
	public AudioClip Open;
	public AudioClip turn;
    public List<AudioClip> reward;

    public AudioClip scrollSide;
    public AudioClip scrollLoop;
    public AudioClip Halo;
    public AudioClip Fillup;

    public AudioClip PauseSound;
    public AudioClip UnPauseSound;

    public float soundMultiplier;
	
	// Use this for initialization
	void Start () 
	{
		audi01 = GetComponent<AudioSource>();
		audi02 = transform.GetChild(0).GetComponent<AudioSource>();
        audi03 = transform.GetChild(1).GetComponent<AudioSource>();

		// Read as an int with a default of 1; a stored 0 silences every sound.
		soundMultiplier = PlayerPrefs.GetInt("VolumeSound", 1);
	}

    public void PlayPauseSound()
    {
        PlaySound(audi01, PauseSound, 1f, 0.3f);
    }
    public void PlayUnPauseSound()
    {
        PlaySound(audi01, UnPauseSound, 1f, 0.3f);
    }
    public void PlayScrollSideSound()
    {
        PlaySound(audi02, scrollSide, 1f, 0.2f);
    }
    public void PlayScrollSideLowSound()
    {
        PlaySound(audi02, scrollSide, 0.7f, 0.1f);
    }
    /// <summary>
    /// Starts only if the source is idle, so MenuCamera can call this on every drag frame without
    /// restarting the loop.
    /// </summary>
    public void PlayScrollLoop()
    {
        if(!audi03.isPlaying)
        {
            audi03.volume = 0.1f * soundMultiplier;
            audi03.clip = scrollLoop;
            audi03.Play();
        }
        
    }
    /// <summary>
    /// Unlike the loop and the fill-up, this restarts the shared source even if something is
    /// playing.
    /// </summary>
    public void PlayHalo()
    {
        audi03.volume = 0.35f * soundMultiplier;
        audi03.clip = Halo;
        audi03.Play();
    }
    public void PlayFillup()
    {
        if(!audi03.isPlaying)
        {
            audi03.volume = 0.35f * soundMultiplier;
            audi03.clip = Fillup;
            audi03.Play();
        }
        
    }
    /// <summary>
    /// Stops the shared source whatever it holds, including the halo or fill-up.
    /// </summary>
    public void StopLoop()
    {
        audi03.Stop();
    }

    public void PlayRewardSound(int charaweapongem)
    {
        StartCoroutine(CoReward(charaweapongem));   
    }

    /// <summary>
    /// Plays the turn clip, waits for audi02 to finish, then plays reward[charaweapongem]. The
    /// index must lie inside the list.
    /// </summary>
    IEnumerator CoReward(int charaweapongem)
    {
        PlaySound(audi02, turn, 1, 0.2f);

        while(audi02.isPlaying)
        {
            yield return null;
        }
        PlaySound(audi02, reward[charaweapongem], 1f, 0.25f);

    }

    public void PlayOpenSound()
    {
        PlaySound(audi01, Open, 1, 0.3f);
    }
	public void PlayTapSound()
	{
		PlaySound(audi01, Tap, 1, 0.3f);
	}
    public void PlayButtonSound()
	{
		PlaySound(audi01, Select, 1, 0.15f);
	}

    public void PlayButton02Sound()
    {
        PlaySound(audi01, Select02, 0.7f, 0.2f);
    }
    public void PlayWrongButtonSound()
    {
        PlaySound(audi01, Select, 0.5f, 0.2f);
    }

    public void PlayBoardSound()
	{
        StartCoroutine(CoPlayBoardSound());
		
	}

    /// <summary>
    /// The 0.1-second delay also applies to both unlock variants below.
    /// </summary>
    IEnumerator CoPlayBoardSound()
    {
        yield return new WaitForSeconds(0.1f);
        PlaySound(audi01, Board, 1, 0.2f);
    }

    public void PlayUnlockSound()
	{
        StartCoroutine(CoPlayUnlockSound());
        
    }

    IEnumerator CoPlayUnlockSound()
    {
        yield return new WaitForSeconds(0.1f);
        PlaySound(audi01, Unlock, 1, 0.25f);
    }

    public void PlayUnlockLowSound()
    {
        StartCoroutine(CoPlayUnlockLowSound());
    }

    IEnumerator CoPlayUnlockLowSound()
    {
        yield return new WaitForSeconds(0.1f);
        PlaySound(audi01, Unlock, 0.7f, 0.25f);
    }

    public void PlayUnlockHighSound(int charaweapongem)
    {
        StartCoroutine(CoPlayUnlockHighSound(charaweapongem));
    }

    /// <summary>
    /// The unlock at pitch 1.2 and the reward 0.1 seconds later use different sources, so the two
    /// overlap.
    /// </summary>
    IEnumerator CoPlayUnlockHighSound(int charaweapongem)
    {
        yield return new WaitForSeconds(0.1f);
        PlaySound(audi01, Unlock, 1.2f, 0.25f);

        yield return new WaitForSeconds(0.1f);
        PlaySound(audi02, reward[charaweapongem], 1, 0.25f);

    }

    public void PlayCancelSound()
    {
        PlaySound(audi01, Cancel, 1, 0.2f);
    }

    /// <summary>
    /// Assigning the clip and calling Play cuts off whatever the source was playing.
    /// </summary>
    void PlaySound(AudioSource source, AudioClip sound, float pitch, float volume)
    {
        source.clip = sound;
        source.volume = volume * soundMultiplier;
        source.pitch = pitch;
        source.Play();
    }
}
