/*
 * Runs the gold chest reward sequence over the menu. OpenChest is called by OverGame.OpenGoldChest
 * or by the editor key. It blocks UI input and places the chest in front of the camera, and Update
 * then glides and scales the chest into view. The first click after that starts Rumble, which
 * plays the opening animation, shakes the camera and reveals the reward. Once rewardGot is set, a
 * mouse release starts GoAway, which pays GoldToGive, slides the reward aside and restores input;
 * putEverthingBack then resets the chest and deactivates this object. The flags gothere,
 * chestReady, rewardGot and moveSide, with the click counter numberRumble, carry state between
 * Update and these coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class OpenGoldChestAd : MonoBehaviour
{

    public bool notif;
    public int GoldToGive;
    public GameObject chest;
    public GameObject reward;
    /// <summary>
    /// Scale the chest eases toward in Update once OpenChest has run.
    /// </summary>
    public Vector3 Chestscale;
    public GameObject grad;
    /// <summary>
    /// Largest random offset, in world units, of the chest shake, which lasts duration seconds.
    /// </summary>
    private float magnitude = .15f;
    private float duration = 0.15f;
    private bool gothere;
    private bool chestReady;
    private bool rewardGot;
    private bool moveSide;
    private bool waiting;
    private Vector3 chestTarget;
    public GameObject eventSyst;
    private Camera cam;
    private MenuSounds menuSounds;
    private DataScript data;
    /// <summary>
    /// Clicks counted since OpenChest; only the value 1 takes the opening branch of Rumble, and
    /// putEverthingBack resets it to 0.
    /// </summary>
    private int numberRumble;
    private Animator animChest;
    private AdvertScript adScript;
    public CheckButtonNotif checkscript;
    private bool AllCharaWeaponAreBought;
    public int wait;
    private void Start()
    {
        // Every lookup here goes by tag, so each tagged object must exist in the scene when this
        // component starts.
        menuSounds = GameObject.FindGameObjectWithTag("MenuSounds").GetComponent<MenuSounds>();
        data = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();
        eventSyst = GameObject.FindGameObjectWithTag("EventSystem");
        cam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        animChest = chest.transform.GetChild(0).GetComponent<Animator>();
        adScript = GameObject.FindGameObjectWithTag("AdvertScript").GetComponent<AdvertScript>();
        // The coroutine never waits a frame, so it completes inside this StartCoroutine call.
        StartCoroutine(CheckAvailability());
    }

    public void WatchAdGoldChest()
    {
        // The same index 2 is the one OverGame.ShowAdButton reports when it shows this offer.
        adScript.PlayRewardedVideo(2);
    }


    public void OpenChest()
    {
        menuSounds.PlayHalo();
        menuSounds.PlayUnlockSound();
        // Hides the first child while the chest sequence plays.
        transform.GetChild(0).gameObject.SetActive(false);

        // The event system is looked up again if the reference from Start has been lost.
        if (eventSyst == null) { eventSyst = GameObject.FindGameObjectWithTag("EventSystem");}

        // Disabling it stops the UI from taking clicks during the sequence; GoAway turns it back
        // on.
        if ( eventSyst != null) { eventSyst.SetActive(false);  }

        // The chest is placed 50 units in front of the camera so it shows over the menu;
        // chestTarget sits one unit higher and is the target the chest glides to in Update.
        chest.transform.position = new Vector3(cam.transform.position.x, cam.transform.position.y, cam.transform.position.z + 50);
        chestTarget = new Vector3(cam.transform.position.x, cam.transform.position.y + 1, cam.transform.position.z + 50);
        grad.SetActive(true);
        
        chest.transform.GetChild(2).gameObject.SetActive(true);
        // A sorting order of 102 draws the chest sprite above sprites with lower orders.
        chest.transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder = 102;
        // gothere lets Update move the chest; chestReady lets clicks start Rumble.
        gothere = true;
        chestReady = true;
    }

    IEnumerator GoAway()
    {
        GiveGold(GoldToGive);
        PlayerScript.Instance.enabled = true;
        // Cleared first so that later mouse releases do not start GoAway a second time.
        rewardGot = false;
        moveSide = true;
        grad.GetComponent<OpacityUp>().Opa();
        // For these 0.3 s Update slides the reward right by 0.5 units per frame.
        yield return new WaitForSeconds(0.3f);
        moveSide = false;
        if(eventSyst!=null)
        {
            eventSyst.SetActive(true);
        }
        if (SelectCharacterLevel.Instance != null)
        {
            SelectCharacterLevel.Instance.enabled = true;
        }
        chest.SetActive(false);
        // One frame passes between hiding the chest and resetting its children.
        yield return null;
        putEverthingBack();
    }


    /// <summary>
    /// Returns the reward and chest to their closed state: reward x back to 0, children 1 and 2
    /// hidden, chest active, counter at 0. Deactivating this object stops Update until it is
    /// enabled again.
    /// </summary>
    public void putEverthingBack()
    {
        reward.SetActive(false);
        reward.transform.localPosition = new Vector3(0, reward.transform.localPosition.y, reward.transform.localPosition.z);
        chest.transform.GetChild(1).gameObject.SetActive(false);
        chest.transform.GetChild(2).gameObject.SetActive(false);
        chest.SetActive(true);
        numberRumble = 0;
        gameObject.SetActive(false);
    }



    /// <summary>
    /// Sets AllCharaWeaponAreBought only when the first 36 entries of both unlock arrays are true;
    /// the first locked entry ends it.
    /// </summary>
    IEnumerator CheckAvailability()
    {
        for (int i = 0; i < 36; i++)
        {
            if(data.CharactersUnlocked[i]==false || data.WeaponUnlocked[i]==false)
            {
                yield break;
            }
        }
        AllCharaWeaponAreBought = true;
    }

    void GiveGold(int gold)
    {
        Text goldText = GameObject.FindGameObjectWithTag("Gold").GetComponent<Text>();
        Animator anim = GameObject.FindGameObjectWithTag("Gold").transform.parent.GetComponent<Animator>();
        // The new total is shown, the gold display's parent animator pulses, and the data is saved
        // at once.
        data.EarnGold(gold);
        goldText.text = data.Gold.ToString();
        anim.SetTrigger("Pulse");
        data.Save();
        if(checkscript!=null)
        {
            checkscript.Check();
        }
    }


    void StartNotif(System.DateTime date)
    {
    }

    void Update()
    {
        // A developer's shortcut: in the editor only, so a player's keyboard cannot open the
        // chest without the advert or purchase that pays for it.
        if (Application.isEditor && Input.GetKeyDown("k"))
        {
            OpenChest();
        }

        // Reacts to the release, not the press, of the mouse button.
        if (Input.GetMouseButtonUp(0) && rewardGot)
        {
            StartCoroutine(GoAway());
        }

        // The chest eases 10% of the remaining distance toward chestTarget and Chestscale each
        // frame, so it slows as it nears the target.
        if (chest.transform.position != chestTarget && chest.transform.localScale != Chestscale && gothere)
        {
            chest.transform.localScale = Vector3.Lerp(chest.transform.localScale, Chestscale, 0.1f);
            chest.transform.position = Vector3.Lerp(chest.transform.position, chestTarget, 0.1f);
        }


        // The cap lets at most seven clicks per opening start Rumble, for counter values 1 to 7.
        if (Input.GetMouseButtonDown(0) && chestReady && numberRumble <= 6)
        {
            numberRumble++;
            StartCoroutine(Rumble());
        }

        if(moveSide)
        {
            // The target is always 5 units right of the current position, so a 0.1 lerp moves the
            // reward a steady 0.5 units each frame.
            reward.transform.position = Vector3.Lerp(reward.transform.position, reward.transform.position + Vector3.right*5, 0.1f);

        }
    }



    IEnumerator Rumble()
    {
        // The first click opens the chest: 0.5 s animation, then the camera shake, 0.1 s later the
        // reward, and rewardGot 0.3 s after that, 0.9 s in all.
        if (numberRumble == 1)
        {
            menuSounds.PlayOpenSound();
            menuSounds.StopLoop();
            animChest.SetTrigger("Open");
            yield return new WaitForSeconds(0.5f);
            chest.transform.GetChild(1).gameObject.SetActive(true);
            chest.transform.GetChild(2).gameObject.SetActive(false);
            
            // The shake goes through whichever of the two camera components is present.
            if (cam.GetComponent<MenuCamera>() !=null)
            {
                cam.GetComponent<MenuCamera>().StartScreenShake(0.1f,0.1f);
                
            }
            else
            {
                cam.GetComponent<CamFollow>().StartScreenShake(0.1f, 0.1f);
            }
            yield return new WaitForSeconds(0.1f);
            reward.SetActive(true);
            menuSounds.PlayRewardSound(2);
            yield return new WaitForSeconds(0.3f);
            rewardGot = true;
        }
        else if (numberRumble <= 1)
        {
            menuSounds.PlayTapSound();
            float elapsed = 0.0f;
            Vector3 shakeCentre = chestTarget;

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float percentComplete = elapsed / duration;
                // The damper stays 1 for the first 75% of duration and then falls linearly to 0;
                // at 87.5%, 4 × 0.875 − 3 = 0.5, so the offsets are halved.
                float damper = 1.0f - Mathf.Clamp(4.0f * percentComplete - 3.0f, 0.0f, 1.0f);
                float x = Random.value * 2.0f - 1.0f;
                float y = Random.value * 2.0f - 1.0f;
                x *= magnitude * damper;
                y *= magnitude * damper;
                chest.transform.position = new Vector3(shakeCentre.x + x, shakeCentre.y + y, shakeCentre.z);
                yield return null;
            }
            yield return new WaitForSeconds(0.3f);
            // The chest is put back exactly on chestTarget because the random offsets leave it
            // off-centre.
            chest.transform.position = chestTarget;
        }
    }

    


}
