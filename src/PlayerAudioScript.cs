/*
 * Holds a player's sound clip lists and plays clips through whichever audio source the caller
 * passes in. When enabled, it reads the saved sound setting and the saved character and sword
 * indices, then copies the matching clip lists and pitch from the UpgradeScript on the object
 * tagged "UpgradeSheet".
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerAudioScript : MonoBehaviour
{
    public AudioSource soundAudioBounce;
    public AudioSource soundAudioLaunch;
    public AudioSource soundAudioAttack;
    public AudioSource soundAudioAttackParticle;
    public List<AudioClip> Attack;
    public List<AudioClip> AttackParticle;
    public List<AudioClip> GetHit;
    public AudioClip GetSquished;
    public List<AudioClip> LaunchLow;
    public List<AudioClip> LaunchMedium;
    public List<AudioClip> LaunchHigh;
    public List<AudioClip> LaunchBasic;
    public List<AudioClip> PrepLaunch;
    public List<AudioClip> Fall;
    public List<AudioClip> Bounce;
    public List<AudioClip> Death;
    public AudioClip Revive;
    public float pitchChara;
    float volumeStart;



    /// <summary>
    /// Static, so it is shared by every instance, and each OnEnable overwrites it.
    /// </summary>
    public static float soundMultiplier;


    public void PlaySound(AudioSource source, AudioClip sound, float pitch, float volume)
    {
        source.clip = sound;
        source.pitch = pitch;
        // With volume 1, volumeStart 0.5 and a saved setting of 1, this plays at 0.5; a saved 0
        // mutes it.
        source.volume = (volume)*(volumeStart)*(soundMultiplier);
        source.Play();
    }
    void OnEnable () {
        volumeStart = 0.5f;
        // Read as an integer that defaults to 1 when unset.
        soundMultiplier = PlayerPrefs.GetInt("VolumeSound", 1);

        pitchChara = 1;
        int CharaCount = PlayerPrefs.GetInt("CharaCount");
        // An unset index reads as 0, so the first entry is used.
        PlayerSounds CharaSounds = GameObject.FindGameObjectWithTag("UpgradeSheet").GetComponent<UpgradeScript>().CharacterSounds[CharaCount];
        LaunchLow = CharaSounds.LaunchLow;
        LaunchMedium = CharaSounds.LaunchMedium;
        LaunchHigh = CharaSounds.LaunchHigh;
        GetHit = CharaSounds.GetHit;
        Fall = CharaSounds.Fall;
        Death = CharaSounds.Death;
        Bounce = CharaSounds.Bounce;
        PrepLaunch = CharaSounds.PrepLaunch;
        
        // A pitch of 0 counts as unset and keeps the default of 1.
        if (CharaSounds.pitch != 0)
        {
            pitchChara = CharaSounds.pitch;
        }
        
        int SwordCount = PlayerPrefs.GetInt("SwordCount");
        PlayerSounds SwordSounds = GameObject.FindGameObjectWithTag("UpgradeSheet").GetComponent<UpgradeScript>().SwordSounds[SwordCount];
        Attack = SwordSounds.Weapon;
        AttackParticle = SwordSounds.WeaponParticle; 
        
   

    }
}
