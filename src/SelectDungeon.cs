/*
 * Drives a two-option dungeon selector whose choice is stored in PlayerPrefs under
 * DungeonSelected, 0 or 1. Awake reads the stored value and sets up the visuals: it shows the
 * matching child, greys the unselected icon and, for option 1, places the indicator. SwitchDungeon
 * flips the stored value and swaps the icon tints. It then starts two coroutines: Moveswitch
 * slides the indicator, and ResetScene calls into the reset script after a short delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SelectDungeon : MonoBehaviour
{
    public reset resetScript;
    public GameObject indicator;
    public GameObject chestIcon, medalIcon;
    private bool resetting;

    /// <summary>
    /// The 0.7 grey marks the option that is not selected; the medal's two children are shown only
    /// while option 1 is chosen.
    /// </summary>
    private void Awake()
    {
        if(PlayerPrefs.GetInt("DungeonSelected", 0) == 0)
        {
            transform.GetChild(0).gameObject.SetActive(true);
            medalIcon.GetComponent<SpriteRenderer>().color = new Color(0.7f, 0.7f, 0.7f) ;
        }
        else
        {
            transform.GetChild(1).gameObject.SetActive(true);
            // Option 1 sits 0.78 local units to the right of the indicator's starting spot.
            indicator.transform.localPosition += new Vector3(0.78f, 0, 0);
            chestIcon.GetComponent<SpriteRenderer>().color = new Color(0.7f, 0.7f, 0.7f);
            chestIcon.transform.GetChild(0).GetComponent<SpriteRenderer>().color = new Color(0.7f, 0.7f, 0.7f);
            medalIcon.transform.GetChild(0).gameObject.SetActive(true);
            medalIcon.transform.GetChild(1).gameObject.SetActive(true);

        }
    }

    public void OnApplicationPause(bool paused)
    {
    }

    public void SwitchDungeon()
    {
        // Nothing in this class clears resetting, so only the first call on this instance takes
        // effect.
        if (resetting)
            return;
        resetting = true; 
        if (PlayerPrefs.GetInt("DungeonSelected", 0) == 0)
        {
            // The new value is written before either coroutine starts, so anything that reads
            // DungeonSelected after the 0.2 s delay in ResetScene already sees it.
            PlayerPrefs.SetInt("DungeonSelected", 1);
            medalIcon.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1);
            chestIcon.GetComponent<SpriteRenderer>().color = new Color(0.7f, 0.7f, 0.7f);
            chestIcon.transform.GetChild(0).GetComponent<SpriteRenderer>().color = new Color(0.7f, 0.7f, 0.7f);
            medalIcon.transform.GetChild(0).gameObject.SetActive(true);
            medalIcon.transform.GetChild(1).gameObject.SetActive(true);
            StartCoroutine(Moveswitch(0.39f));
        }
        else
        {
            PlayerPrefs.SetInt("DungeonSelected", 0);
            medalIcon.GetComponent<SpriteRenderer>().color = new Color(0.7f, 0.7f, 0.7f);
            chestIcon.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f);
            chestIcon.transform.GetChild(0).GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f);
            medalIcon.transform.GetChild(0).gameObject.SetActive(false);
            medalIcon.transform.GetChild(1).gameObject.SetActive(false);
            StartCoroutine(Moveswitch(-0.39f));
        }
        StartCoroutine(ResetScene());
    }

    IEnumerator ResetScene()
    {
        yield return new WaitForSeconds(0.2f);
        resetScript.DontShowInter = true;
        resetScript.BackToBottom();
    }

    /// <summary>
    /// Each fixed step moves the indicator's world x halfway to the target, and y and z stay as
    /// they are. The loop uses Unity's approximate Vector3 equality, so a 0.39 gap shrinks below
    /// its tolerance after about 16 steps and the loop ends.
    /// </summary>
    IEnumerator Moveswitch(float x)
    {
        while(indicator.transform.position != new Vector3(x, indicator.transform.position.y, indicator.transform.position.z))
        {
            yield return new WaitForFixedUpdate();
            indicator.transform.position = Vector3.Lerp(indicator.transform.position, new Vector3(x, indicator.transform.position.y, indicator.transform.position.z), 0.5f); 
        }
    }


}
