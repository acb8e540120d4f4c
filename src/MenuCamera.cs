/*
 * Moves the menu camera between the screens in ScreenPosList and scrolls the current screen's
 * content. A horizontal swipe drags the camera and, on release, may step screenIndex left or
 * right. A vertical drag moves the active Select object; flicks then coast with decaying speed,
 * and positions out of range ease back. Each screen change swaps Select and its upper limit
 * selectYMax. Opening settings parks the camera, and settingsActive halts easing and touch
 * handling; MenuButtonScale reads destination and settingsActive to grey out the current tab.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MenuCamera : MonoBehaviour {

    /// <summary>
    /// Half of this value is the lowest y the Select object eases back to after a drag.
    /// </summary>
    public float IphoneXFix;
    private bool shake;

    private bool moving;
	public GameObject SelectChara;
    public GameObject CharaNotif;
	public GameObject SelectShop;
	public GameObject Select;
	/// <summary>
	/// Select's position when the touch began; drag offsets are added to this, not to its current
	/// position.
	/// </summary>
	Vector3 SelectStart;
    public GameObject SelectAchiev;
    public GameObject SelectLeader;
    private bool achievBool;

    public GameObject settingsScreen;
    public GameObject achievScreen;

	/// <summary>
	/// Upper y limit for the current Select, copied from the matching Ymax field on each screen
	/// change.
	/// </summary>
	public float selectYMax;
	public float YmaxCharaScreen;
	public float YmaxShop;
    public float YmaxAchiev;
    public float YmaxLeader;

    public GameObject eventSystem;

    public GameObject ScreenLeftpos;
	public GameObject ScreenRightpos;
    public GameObject ScreenCenterpos;
    /// <summary>
    /// The branches treat index 0 as characters, 1 as shop, 2 as achievements and 3 as
    /// leaderboards.
    /// </summary>
    public List<GameObject> ScreenPosList;
    private int screenIndex;
	/// <summary>
	/// The point the camera eases toward. Swipes offset the camera from it, and after release the
	/// camera eases back.
	/// </summary>
	public Vector3 destination;
    /// <summary>
    /// Overwritten in Start from the device DPI, so 3 only applies until then, or on a device that
    /// reports no DPI (0).
    /// </summary>
    private float DPImultiplier = 3f;

    /// <summary>
    /// Touch start time and position, compared at release to tell a quick flick from a slow drag.
    /// </summary>
    float timestart;
	float posStartX;
	float posStartY;
	float pos;
	float posEnd;
    /// <summary>
    /// Once either flag is set it stays set until the finger lifts, so a gesture cannot switch axis
    /// partway through.
    /// </summary>
    public bool scrolling;
    public bool swiping;

	/// <summary>
	/// Flick momentum applied to Select after release: goUp moves it down and goDown moves it up.
	/// </summary>
	float speed;
	bool goUp;
	bool goDown;

    public bool settingsActive;

    public GameObject tutoGradient;
    public GameObject tutoTriangle;

    public ShopScript shopScript;

    private MenuSounds menuSounds;

    private DataScript data;
    // Use this for initialization
    void Start ()
    {
        // Example: 450 dpi gives 1.5, so the 3-pixel gesture threshold becomes 4.5 pixels and drag
        // offsets are divided by 1.5.
        if (Screen.dpi > 0)
            DPImultiplier = Screen.dpi / 300f;

        print("DPI IS " + Screen.dpi);

        print("DPImultiplier =" + DPImultiplier);

        menuSounds = GameObject.FindGameObjectWithTag("MenuSounds").GetComponent<MenuSounds>();

        destination = ScreenLeftpos.transform.position;

        selectYMax = YmaxCharaScreen;

		Select = SelectChara;

        data = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();

        // A value of 100 opens the shop with its first chest. If FirstCharaChest is still false,
        // the tutorial overlay appears and this component is disabled, so no touch is handled. Any
        // other positive value is used directly as a screen index.
        if(data.goToShop > 0)
        {
            if (data.goToShop == 100)
            {
                SetDestination(1);
                transform.position = ScreenPosList[1].transform.position;

                shopScript.OpenBoardFirstChest();
                if (!data.FirstCharaChest)
                {
                    tutoTriangle.SetActive(true);
                    tutoGradient.SetActive(true);
                    this.enabled = false;

                }
            }
            else
            {
                SetDestination(data.goToShop);
                transform.position = ScreenPosList[data.goToShop].transform.position;
            }

            // Cleared so the jump happens only once per request.
            data.goToShop = 0;
            

        }

	}

    /// <summary>
    /// Toggles settings. Opening parks the camera at (50, 0, -100), and settingsActive stops easing
    /// and touch handling; closing returns the camera straight to destination.
    /// </summary>
    public void SetSettings()
    {
        if (!settingsScreen.activeSelf)
        {
            settingsScreen.SetActive(true);
            settingsActive = true;
            transform.position = new Vector3(50, 0, -100);
        }
        else
        {
            settingsActive = false;
            transform.position = destination;
            settingsScreen.SetActive(false);
        }
    }
    /// <summary>
    /// Points the camera at screen dest and closes settings if they are open. An index inside the
    /// list but outside 0 to 3 moves the camera and leaves Select unchanged. An index outside the
    /// list throws ArgumentOutOfRangeException.
    /// </summary>
    public void SetDestination(int dest)
    {
        destination = ScreenPosList[dest].transform.position;
        screenIndex = dest;
		settingsActive = false;
        if (settingsScreen.activeSelf)
        {
            transform.position = destination;
            settingsScreen.SetActive(false);
        }

        menuSounds.PlayScrollSideSound();

		if (screenIndex == 1)//SHOP
        {
            selectYMax = YmaxShop;
			Select = SelectShop;
        }
        else if(screenIndex == 0)//CHARACTER
        {
            if(CharaNotif.activeSelf)
            {
                CharaNotif.SetActive(false);
            }

            selectYMax = YmaxCharaScreen;


			Select = SelectChara;


        }
        else if(screenIndex == 2)//ACHIEVMENTS
        {
            selectYMax = YmaxAchiev;
            Select = SelectAchiev;
        }
        else if(screenIndex == 3)//LEADERBOARDS
        {
            selectYMax = YmaxLeader;
            Select = SelectLeader;
        }
    }

    /// <summary>
    /// Steps one screen right, clamped at the last screen; the sound plays even when already at the
    /// edge.
    /// </summary>
    private void MOVERight()
    {
        menuSounds.PlayScrollSideSound();
        screenIndex++;

        if (screenIndex > ScreenPosList.Count - 1)
        {
            screenIndex = ScreenPosList.Count-1;
        }
        destination = ScreenPosList[screenIndex].transform.position;

        if (screenIndex == 0)//CHARACTER
        {
            selectYMax = YmaxCharaScreen;


            Select = SelectChara;


        }
        else if(screenIndex == 1)//SHOP
        {

            selectYMax = YmaxShop;
            Select = SelectShop;

        }
        else if(screenIndex == 2)//ACHIEVMENTS
        {

            selectYMax = YmaxAchiev;
            Select = SelectAchiev;

        }
        else if(screenIndex == 3)//LEADER BOARDS
        {

            selectYMax = YmaxLeader;
            Select = SelectLeader;

        }
    }

    /// <summary>
    /// Steps one screen left, clamped at 0. Arriving at the character screen hides its
    /// notification, as SetDestination does.
    /// </summary>
    private void MOVELeft()
    {
        menuSounds.PlayScrollSideSound();
        screenIndex--;

        if (screenIndex < 0)
        {
            screenIndex = 0;
        }
        destination = ScreenPosList[screenIndex].transform.position;

        if (screenIndex == 0)
        {
            if (CharaNotif.activeSelf)
            {
                CharaNotif.SetActive(false);
            }

            selectYMax = YmaxCharaScreen;


            Select = SelectChara;


        }
        else if(screenIndex == 1)
        {
            selectYMax = YmaxShop;
            Select = SelectShop;

        }
        else if(screenIndex == 2)
        {

            selectYMax = YmaxAchiev;
            Select = SelectAchiev;

        }

        else if(screenIndex == 3)
        {

            selectYMax = YmaxLeader;

            Select = SelectLeader;

        }
    }

    // Update is called once per frame
    void Update ()
    {
		// Eases 10 percent of the remaining distance each frame. Unity's Vector3 inequality has a
		// small tolerance, and that tolerance is what ends the easing.
		if (!moving && transform.position != destination && !settingsActive) 
		{
			transform.position = Vector3.Lerp (transform.position, destination, 0.1f);
		}

        // Back only closes settings; it does nothing on other screens.
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            if (settingsScreen.activeSelf)
            {
                SetSettings();
            }
        }

		if (Input.touchCount > 0 && !settingsActive) 
		{
			Touch touch = Input.GetTouch (0);
			
			if (touch.phase == TouchPhase.Began) 
			{
				moving = true;
				timestart = Time.time;
                posStartX = touch.position.x;
				posStartY = touch.position.y;
				SelectStart = Select.transform.position;
			} 

			if (touch.phase == TouchPhase.Moved) 
			{
				// Because && binds tighter than ||, an active scroll keeps this branch whatever
				// the direction. Otherwise there must be no swipe, and vertical travel must exceed
				// both horizontal travel and 3 * DPImultiplier pixels.
				if (!swiping && Mathf.Abs (touch.position.y - posStartY) > Mathf.Abs (touch.position.x - posStartX) && Mathf.Abs (touch.position.y - posStartY) > 3f * DPImultiplier || scrolling) 
				{
                    menuSounds.PlayScrollLoop();

                    scrolling = true;
					if (transform.position != destination) 
					{
						// Holds the camera at its target, so a half-finished ease does not
						// continue while scrolling.
						transform.position = destination;
					}
					// Example: 210 pixels up gives pos 3, and at multiplier 1.5 Select rises 2
					// units from SelectStart.
					pos = (Input.mousePosition.y - posStartY) / 70;

                    // Once a drag passes 0.5, the EventSystem is switched off so UI buttons ignore
                    // the touch; release switches it back on.
                    if (Mathf.Abs(pos) > 0.5f)
                    {
                        eventSystem.SetActive(false);

                    }

                    // A move that would put Select outside (-1, selectYMax + 1) is ignored,
                    // leaving Select at its last accepted position.
                    if ((SelectStart + new Vector3 (0, pos/ DPImultiplier, 0)).y > -1f ) 
					{
						if ((SelectStart + new Vector3 (0, pos/ DPImultiplier, 0)).y < selectYMax +1f) 
						{
							Select.transform.position = SelectStart + new Vector3 (0, pos/ DPImultiplier, 0);
						}
					}
				} 
				else if (!scrolling && !achievBool && Mathf.Abs (Input.mousePosition.y - posStartY) < Mathf.Abs (Input.mousePosition.x - posStartX) && Mathf.Abs (Input.mousePosition.y - posStartY) > 3f * DPImultiplier || swiping) 
				{
					swiping = true;
					// Example: the finger moving 150 pixels right gives pos -1.5, which places the
					// camera 1.5 / DPImultiplier units left of destination, at z -100.
					pos = -((touch.position.x - posStartX) / 100f);

                    if (Mathf.Abs(pos) > 0.5f)
                    {
                        eventSystem.SetActive(false);

                    }
                    transform.position = destination + new Vector3 (pos/ DPImultiplier, 0, -100);
				}
			}

			// A touch the system cancels ends the gesture as a lifted finger does.
			if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) 
			{
                menuSounds.StopLoop();

                if (swiping) 
				{
					posEnd = touch.position.x;

					// Thresholds are raw pixels: a leftward drag over 300, or over 50 within 0.7
					// seconds, moves right. A 120-pixel drag in 0.4 seconds counts; the same drag
					// over 1 second does not, and the camera eases back.
					if ( posStartX-posEnd > 300 || (posStartX-posEnd > 50 && Time.time - timestart < 0.7f)) 
					{
						MOVERight ();

					} 
					else if (posStartX-posEnd < -300 || (posStartX-posEnd < -50 && Time.time - timestart < 0.7f)) 
					{
						MOVELeft ();

					}

				} 
                else if(scrolling)
				{
					posEnd = touch.position.y;
					// A downward flick over 50 pixels within 0.2 seconds sets momentum. Example:
					// 200 pixels at multiplier 1 gives speed 0.4.
					if (posStartY-posEnd > 50 && Time.time - timestart < 0.2f) 
					{
						speed = (posStartY - posEnd)/DPImultiplier / 500;
						goUp = true;

                        menuSounds.PlayScrollSideLowSound();

                    } 
					else if (posStartY-posEnd < -50 && Time.time - timestart < 0.2f) 
					{
						speed = Mathf.Abs((posStartY - posEnd)/DPImultiplier / 500);
						goDown = true;

                        menuSounds.PlayScrollSideLowSound();

                    }
				}
				// Reset on every release, so the next touch chooses its gesture afresh.
				moving = false;
                eventSystem.SetActive(true);

                swiping = false;
                scrolling = false;


			}


		}

		// While no finger is down, Select eases back 10 percent per frame: toward IphoneXFix / 2
		// if below it, or toward selectYMax if above.
		if (!moving) 
		{
            
			if (Select.transform.position.y < IphoneXFix / 2) 
			{
				Select.transform.position = Vector3.Lerp (Select.transform.position, new Vector3 (Select.transform.position.x, IphoneXFix / 2, Select.transform.position.z), 0.1f);
			} 
			else if(Select.transform.position.y > selectYMax)
			{
				Select.transform.position = Vector3.Lerp (Select.transform.position, new Vector3 (Select.transform.position.x, selectYMax, Select.transform.position.z), 0.1f);
			}

		}

		// Speed loses a tenth each frame. From 0.4 it drops below 0.05 after 20 frames, and then
		// the flags clear.
		if (!moving && speed > 0.05f && goUp) 
		{
			Select.transform.position = Select.transform.position - new Vector3(0, speed, 0);
			speed = speed - speed / 10f;
		}
        
		else if(!moving && speed > 0.05f && goDown)
		{
			Select.transform.position = Select.transform.position + new Vector3(0, speed, 0);
			speed = speed - speed / 10f;
		}
		else if(speed < 0.05f)
		{
			if(goDown || goUp)
			{
				speed = 0;
				goUp = false;
				goDown = false;
			}
		}
	}

    public void StartScreenShake(float duration, float magnitude)
    {
        StartCoroutine(ScreenShake(duration, magnitude));
    }
    public IEnumerator ScreenShake(float duration, float magnitude)
    {

        // A shake requested while one is running, or within 0.3 seconds after it ends, is dropped.
        if (!shake)
        {
            shake = true;
            GameObject MainCamera = this.gameObject;
            float elapsed = 0.0f;

            Vector3 originalCamPos = MainCamera.transform.localPosition;

            while (elapsed < duration)
            {

                elapsed += Time.deltaTime;

                float percentComplete = elapsed / duration;
                // The shake runs at full strength for the first 75 percent, then falls linearly to
                // zero. At 87.5 percent, 4 * 0.875 - 3 = 0.5, so the damper is 0.5.
                float damper = 1.0f - Mathf.Clamp(4.0f * percentComplete - 3.0f, 0.0f, 1.0f);

                // map value to [-1, 1]
                float x = Random.value * 2.0f - 1.0f;
                float y = Random.value * 2.0f - 1.0f;
                x *= magnitude * damper;
                y *= magnitude * damper;

                // Offsets are taken from the local position captured at the start, with z fixed at
                // -100.
                MainCamera.transform.localPosition = new Vector3(originalCamPos.x + x, originalCamPos.y + y, -100);

                yield return null;
            }

            yield return new WaitForSeconds(0.3f);
            shake = false;
        }
    }
}
