/*
 * Keeps one persistent upgrade object across scene loads and stores upgrade values in PlayerPrefs.
 * The first instance is marked DontDestroyOnLoad, and any later copy destroys itself in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

public class UpgradeScript : MonoBehaviour
{
    public List<GameObject> Characters, Swords, Shields, CharaUI, WeaponsUI;
    public List<int> ShieldSelect;
    public List<PlayerSounds> CharacterSounds, SwordSounds;
    private GameObject Player;
    private Rigidbody2D rb2D;
    private int lvl;
    private GameObject exit;
    private static UpgradeScript gear;
    private void Awake()
    {
        if (gear == null)
        {
            DontDestroyOnLoad(gameObject);
            gear = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }
    void Start()
    {
    }

    /// <summary>
    /// Overwrites SwordCount instead of adding to it.
    /// </summary>
    public void SetSword(int x)
    {
        PlayerPrefs.SetInt("SwordCount", x);
    }
    public void SetShield(int x)
    {
    }
    public void ResetHealth()
    {
        // A missing HealthStart reads as 0, so Health becomes 0.
        PlayerPrefs.SetInt("Health", PlayerPrefs.GetInt("HealthStart"));
    }
    /// <summary>
    /// Adds to the stored total, with a missing key counting as 0. For example, AttackUp(2) twice
    /// from nothing stores 4. SpeedUp and WeightUp add up the same way, with floats.
    /// </summary>
    public void AttackUp(int x)
    {
        PlayerPrefs.SetInt("AttackUp", (PlayerPrefs.GetInt("AttackUp") + x));
    }
    public void SpeedUp(float x)
    {
        PlayerPrefs.SetFloat("SpeedUp", (PlayerPrefs.GetFloat("SpeedUp") + x));
    }
    public void WeightUp(float x)
    {
        PlayerPrefs.SetFloat("WeightUp", (PlayerPrefs.GetFloat("WeightUp") + x));
    }



}
