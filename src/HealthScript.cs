/*
 * Builds a grid of heart icons for whichever of enemy, player or cactus is assigned, checked in
 * that order, and shows or hides them to match current health. The object itself acts as a layout
 * cursor: each heart is created at the cursor and the cursor then steps, so heart positions depend
 * on call order. Start lays out full hearts, then the player's temp hearts, then calls
 * TakingDamage to sync. TakingDamage has to be called again after every health change.
 */
using System.Collections.Generic;
using UnityEngine;

public class HealthScript : MonoBehaviour
{
    int health;
    public EnemyScript enemy;
    public PlayerScript player;
    public Cactus kaktus;

    public GameObject heart;
    public GameObject heartBroken;
    public GameObject heartTemp;
    public List<GameObject> AllHearts = new List<GameObject>();
    public List<GameObject> AllHeartsTemp;

    public float dist;

    int numbOfTempHeart;

    void Start()
    {
        if (enemy != null)
            health = enemy.health;
        else if (player != null)
            health = player.healthStart;
        else if (kaktus != null)
            health = kaktus.health;


        for (int i = 0; i < health; i++)
        {
            GameObject newHeart = Instantiate(heart, transform.position, Quaternion.identity, transform.parent);
            // Each full heart gets a broken heart one unit behind it (z + 1). The broken ones are
            // never toggled, so a broken heart stays where a full heart is hidden.
            Instantiate(heartBroken, transform.position + new Vector3(0, 0, 1), Quaternion.identity, transform.parent);

            // Layout cursor, in rows of 5: at i = 4, 9, 14… it moves back 4 columns and down one
            // row, otherwise one column right.
            if (i % 5 == 4)
                transform.localPosition = new Vector3(transform.localPosition.x - (4 * dist), transform.localPosition.y - dist, transform.localPosition.z);
            else
                transform.localPosition = new Vector3(transform.localPosition.x + dist, transform.localPosition.y, transform.localPosition.z);

            AllHearts.Add(newHeart);
        }
        if (player != null)
            AddTempHeart(player.healthTemp);
        TakingDamage();
    }

    public void AddTempHeart(int number)
    {
        // Recounted from the active temp hearts on every call.
        numbOfTempHeart = 0;
        for(int i = 0; i < AllHeartsTemp.Count; i++)
        {
            if(AllHeartsTemp[i].activeSelf == true)
            {
                numbOfTempHeart++;
            }
        }

        // Only the shortfall over the active temp hearts is created; a number at or below that
        // count creates none.
        number -= numbOfTempHeart;
        for (int i = 0; i < number; i++)
        {
            GameObject newHeart = Instantiate(heartTemp, transform.position, Quaternion.identity, transform.parent);
            // The offset by the hearts already placed keeps the row wrap on the same grid. With
            // healthStart 3 and no active temps, i = 1 gives 4, so the cursor wraps after the
            // fifth icon.
            if ((i + player.healthStart + numbOfTempHeart) % 5 == 4)
                transform.localPosition = new Vector3(transform.localPosition.x - (4 * dist), transform.localPosition.y - dist, transform.localPosition.z);
            else
                transform.localPosition = new Vector3(transform.localPosition.x + dist, transform.localPosition.y, transform.localPosition.z);
            AllHeartsTemp.Add(newHeart);
        }
    }

    public void ResetHearts()
    {
        for (int i = 0; i < AllHearts.Count; i++)
        {
            AllHearts[i].SetActive(true);
        }
    }
    public void RestoreHearts(int restore)
    {
        // health comes from the last TakingDamage call. Going past the full count shows every
        // heart and sets saved Health to healthStart. Otherwise the first health + restore hearts
        // are shown; for example health 2 and restore 1 show hearts 0 to 2.
        if (health + restore > AllHearts.Count)
        {
            ResetHearts();
            PlayerPrefs.SetInt("Health", player.healthStart);
        }
        else
        {
            for (int i = 0; i < health + restore; i++)
            {
                AllHearts[i].SetActive(true);
            }
            PlayerPrefs.SetInt("Health", PlayerPrefs.GetInt("Health") + restore);
        }
    }

    public void TakingDamage()
    {
        if (enemy != null)
            health = enemy.health;
        else if (player != null)
        {
            health = player.health;

            for (int i = 0; i < AllHeartsTemp.Count; i++)
            {
                // Temp hearts at or beyond healthTemp are hidden; this method never shows one
                // again.
                if (i > player.healthTemp - 1)
                {
                    AllHeartsTemp[i].SetActive(false);
                }
            }
        }
        else if (kaktus != null)
            health = kaktus.health;

        for (int i = 0; i < AllHearts.Count; i++)
        {
            // Hides every full heart at an index of health or above; hearts below that are left as
            // they are.
            if (i > health - 1)
            {
                AllHearts[i].SetActive(false);
            }

        }

        if(player != null)
        {
            // Moves the cursor to the slot just after all full and temp hearts so that later
            // AddTempHeart calls continue the grid. A total of 7 gives x = first + 2 × dist and y
            // = first − 1 × dist.
            if (player.healthTemp + player.healthStart < 5)
                transform.localPosition = new Vector3(AllHearts[0].transform.localPosition.x + (player.healthTemp + player.healthStart) * dist, AllHearts[0].transform.localPosition.y, transform.localPosition.z);
            else
                transform.localPosition = new Vector3(AllHearts[0].transform.localPosition.x + (((player.healthTemp + player.healthStart) % 5) * dist), AllHearts[0].transform.localPosition.y - ((player.healthTemp + player.healthStart)/5) * dist, transform.localPosition.z);
        }
    }
}
