using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sound set of one character or one weapon, listed on UpgradeScript. Characters fill the launch,
/// hit, fall, death, bounce and aim lists; weapons fill Weapon and WeaponParticle. Each list that
/// is played must hold at least one clip, since a random entry is picked. A pitch of 0 keeps the
/// default pitch of 1.
/// </summary>
[Serializable]
public class PlayerSounds
{
    public List<AudioClip> LaunchLow;
    public List<AudioClip> LaunchMedium;
    public List<AudioClip> LaunchHigh;
    public List<AudioClip> GetHit;
    public List<AudioClip> Fall;
    public List<AudioClip> Death;
    public List<AudioClip> Bounce;
    public List<AudioClip> PrepLaunch;
    public List<AudioClip> Weapon;
    public List<AudioClip> WeaponParticle;
    public float pitch;
}
