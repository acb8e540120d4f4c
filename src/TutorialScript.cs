/*
 * Runs the first-play tutorial on top of the normal game scene. Start plays the ambient audio and
 * hides the menu, banner and settings. It also stops the pit by zeroing the clock's pitSpeed and
 * disabling MovingPIT, flags OverGame as in tutorial mode and spawns the tutorial blocks. Update
 * hides the hint while the player presses. After each release, a coroutine waits one second and
 * shows the hint again, picking its variant from the player's height. The first time the player
 * climbs above y 25, the big arrow's animation stops and the music starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TutorialScript : MonoBehaviour
{
    public GameObject tutoBlocks, menuButtons, settings;
    public GameObject bannerStart;
    private GameObject tuto;
    public GameObject bigArrow;
    private Animator anim;
    private bool done;
    // Start is called before the first frame update
    void Start()
    {
        GameObject.FindGameObjectWithTag("AudioAmbiance").GetComponent<AudioSource>().Play();
        menuButtons.SetActive(false);
        bannerStart.SetActive(false);
        settings.SetActive(false);
        GameObject.FindGameObjectWithTag("Clock").GetComponent<ClockScript>().pitSpeed = 0;
        GameObject.FindGameObjectWithTag("Pit").GetComponent<MovingPIT>().enabled = false;
        GameObject.FindGameObjectWithTag("GameOver").GetComponent<OverGame>().tuto = true;
        tuto = GameObject.FindGameObjectWithTag("Tutorial").transform.GetChild(0).gameObject;
        anim = tuto.GetComponent<Animator>();
        tuto.SetActive(true);
        GameObject blocks = Instantiate(tutoBlocks);
        // The first child of the spawned blocks is given to OverGame, so tutoBlocks must have at
        // least one child.
        GameObject.FindGameObjectWithTag("GameOver").GetComponent<OverGame>().tutoArrowObj = blocks.transform.GetChild(0).gameObject;
        bigArrow.SetActive(true);

        float h = Screen.height;
        float w = Screen.width;
        // Screens no taller than 1.601 times their width get the arrow lowered to y -908. For
        // example, 1280x800 gives 1.6 and moves the arrow, while 1920x1080 gives about 1.78 and
        // leaves it.
        if (h / w <= 1.601f)
        {
            bigArrow.transform.localPosition = new Vector3(bigArrow.transform.localPosition.x, -908, bigArrow.transform.localPosition.z);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            tuto.SetActive(false);
        }
        if (Input.GetMouseButtonUp(0))
        {
            // Every release starts its own coroutine, so quick taps can leave several waits
            // running at once.
            StartCoroutine(WaitAndActivate());
        }

        // done makes this run only once, however long the player stays above 25.
        if (PlayerScript._PlayerInstance.transform.position.y > 25 && !done)
        {
            bigArrow.transform.GetChild(0).GetComponent<Animator>().SetBool("Stop", true);
            done = true;
            GameObject.FindGameObjectWithTag("AudioAmbiance").GetComponent<AudioAmbiance>().StartMusicNow();
        }
    }

    /// <summary>
    /// Below y 2, the hint shows with Side false. From 2 up to 3.9 it shows with Side true. Higher
    /// up, or while the player is falling, it stays hidden.
    /// </summary>
    IEnumerator WaitAndActivate()
    {
        yield return new WaitForSeconds(1f);
        if (PlayerScript._PlayerInstance.transform.position.y < 2 && PlayerScript._PlayerInstance.GetComponent<PlayerScript>().fall == false)
        {
            tuto.SetActive(true);
            anim.SetBool("Side", false);
        }
        else if (PlayerScript._PlayerInstance.transform.position.y < 3.9f && PlayerScript._PlayerInstance.GetComponent<PlayerScript>().fall == false)
        {
            tuto.SetActive(true);
            anim.SetBool("Side", true);
        }
    }
}
