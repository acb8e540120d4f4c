/*
 * Spawns the ghost prefab at this position only if the local clock reads exactly midnight when the
 * scene starts and character slot 36 is still locked. When the player touches an object with this
 * script and an Animator, it plays the death animation, unlocks slot 36, saves, and writes two
 * PlayerPrefs values.
 */
using System;
using UnityEngine;

public class GhostScript : MonoBehaviour
{
    public GameObject ghost;
    public Animator anim;

    private DataScript data;

    // Use this for initialization
    void Start ()
    {
        data = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();

        if (ghost != null)
        {
            DateTime time = System.DateTime.Now;
            // Both Hour and Minute must be zero, so only a scene started between 00:00 and 00:01
            // gets a ghost.
            if (time.Hour == 00)
            {
                if (time.Minute == 00)
                {
                    if (data.CharactersUnlocked[36] == false)
                        Instantiate(ghost, transform.position, Quaternion.identity);
                }
            }
        }
    }

    void OnTriggerEnter2D(Collider2D coll)
    {
        if (coll.tag == "Player")
        {
            // Instances with no Animator ignore the player, so the unlock happens only on an
            // object that can play Dead.
            if (anim != null)
            {
                anim.SetBool("Dead", true);

                data.CharactersUnlocked[36] = true;
                data.Save();
                PlayerPrefs.SetInt("CharaRandom", 0);
                // CharaCount is set to 36, the same index that was just unlocked.
                PlayerPrefs.SetInt("CharaCount", 36);
            }
        }
    }
}
