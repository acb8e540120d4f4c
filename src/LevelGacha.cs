/*
 * Runs a gold-priced reward chest. A tap on the board's button spends gold, rolls a character or
 * weapon id by rarity, and saves it as unlocked before any animation plays. Update drives the
 * whole flow by polling mouse input and 2D raycasts, and it moves through shared flags in order:
 * the idle board, then chestReady once paid, then rewardGot once the chest has opened and shown
 * the reward. Taps on the ready chest start Rumble, whose first run plays the opening and sets
 * rewardGot. The next tap then rolls again while MultiplierReward is above one, equips the reward
 * through PlayerPrefs, or closes the board. CloseBoard resets the flags and the chest transform so
 * the next opening starts idle, and it re-enables the EventSystem that OnEnable turned off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine; 

using TMPro;
using UnityEngine.Analytics;
using Facebook.Unity;
using UnityEngine.UI;

/// <summary>
/// Public fields are serialized by Unity and set in the inspector. The rarity pools hold ids that
/// index data.CharactersUnlocked and data.WeaponUnlocked.
/// </summary>
public class LevelGacha : MonoBehaviour
{
    public Color CommonColor;
    public Color EpicColor;
    public Color LegendaryColor;
    /// <summary>
    /// Scratch pool that NoDuplicateFCT rebuilds on each call. The roll reads its Count to decide
    /// whether to fall back to the next pool, and draws allNum from it.
    /// </summary>
    public List<int> Noduplicate;
    public List<int> CharactersCommon;
	public List<int> CharactersEpic;
	public List<int> CharactersLegendary;

	public List<int> WeaponsCommon;
	public List<int> WeaponsEpic;
	public List<int> WeaponsLegendary;

	/// <summary>
	/// Cumulative thresholds compared against one Random.value: below chanceCommon is common, below
	/// chanceEpic is epic, and anything else is legendary. With 0.6 and 0.9 the odds are 60%, 30%
	/// and 10%. Epic only occurs when chanceEpic is larger than chanceCommon.
	/// </summary>
	public float chanceCommon;
	public float chanceEpic;

	int rdm;
	/// <summary>
	/// The id chosen by the last roll. It is marked unlocked in data and, on the equip tap, written
	/// to PlayerPrefs.
	/// </summary>
	public int allNum;

	public Purchaser purchaseScript;
     
    /// <summary>
    /// 0 for a character and 1 for a weapon, the code that UnlockCharaWeaponInData expects.
    /// </summary>
    public int charaWeaponNumber;

	public List<GameObject> Chests;
	public List<GameObject> BoardInfo;

	public List<GameObject> GemChestButton;
	/// <summary>
	/// Set when a press lands on the buy button, so OpenChest runs only when the release also lands
	/// on it.
	/// </summary>
	private bool pressed;

	private GameObject EventSyst;

	private GameObject LoadingPurchase;

	private Camera cam;

	public LayerMask uiMask;

    /// <summary>
    /// gothere enables the per-frame move toward chestTarget. chestReady marks a paid chest waiting
    /// for taps and blocks Escape and the board's own click handling. rewardGot lets the reveal
    /// taps through.
    /// </summary>
    bool gothere;
    bool rewardGot;
    bool chestReady;
    /// <summary>
    /// Taps on the ready chest. Update stops counting at 7, and Rumble acts only when the count is
    /// 1.
    /// </summary>
    int numberRumble;
    /// <summary>
    /// Holds a raw Random.value at the start of a roll, then is forced to exactly 1 (character) or
    /// 0 (weapon). The equip code compares it with == 1.
    /// </summary>
    float CharaOrWeapon;
	Vector3 chestTarget;

    public int Price;
    /// <summary>
    /// OpenChest only charges and opens when this is 0. Rumble also checks for 1 and 2 to pick the
    /// reward sound.
    /// </summary>
    public int PriceType;

    public GameObject board;
    public GameObject GradientChestOpening;
    public GameObject button;
    public Sprite sprtbutton;
    public Sprite sprtbutton_pressed;
    public GameObject chest;
    public GameObject reward;
    /// <summary>
    /// Number of rolls for one opening. Each reveal tap while it is above 1 rolls one more reward
    /// and decrements it.
    /// </summary>
    public int MultiplierReward;
    public int RewardType;
    public int RewardQuantity;
    public Vector3 Chestscale;
    private Animator animChest;

    private DataScript data;
    private MenuSounds menuSounds;

    public List<Text> DiamondText;

    public GameObject gradientTuto;
    public GameObject TriangleTuto;

    public List<Button> buttonTuto;

	public GameObject CharaNotif;

	public List<GameObject> AdsTokens;

	public GameObject gradientAchievement;

	public GameObject EquipButton;
	bool achievement;

	void Start()
	{
		// Looks up shared scene objects by tag. If a tag has no object, FindGameObjectWithTag
		// returns null and the GetComponent call throws.
		menuSounds = GameObject.FindGameObjectWithTag("MenuSounds").GetComponent<MenuSounds>();

        data = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();
		cam = GameObject.FindGameObjectWithTag ("MainCamera").GetComponent<Camera> ();
        // Child 0 of the chest holds the Animator that Rumble triggers with "Open".
        animChest = chest.transform.GetChild(0).GetComponent<Animator>();
	}


	// Use this for initialization
	void OnEnable()
	{
        // Disables the scene's EventSystem while the board is shown, so uGUI gets no pointer
        // events and the raycasts in Update handle every click. CloseBoard turns it back on.
        EventSyst = GameObject.FindGameObjectWithTag("EventSystem");
        EventSyst.SetActive(false);
	}

	void Update()
	{
        // Escape closes the board only before payment. Once chestReady is set, the chest can only
        // be dismissed through taps.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (!chestReady)
            {
                StartCoroutine(CloseBoard());
            }
        }
        if (board.activeSelf)
		{
			// Board clicks are handled only before payment. After OpenChest sets chestReady,
			// presses go to the rumble and reward code below.
			if (Input.GetMouseButtonDown(0) && !chestReady)
			{

				// A 0.1-unit ray from the tap's world point works as a point test against
				// colliders on uiMask. No hit means the tap fell outside the board, so the board
				// closes.
				RaycastHit2D hit = Physics2D.Raycast(cam.ScreenToWorldPoint(Input.mousePosition), Vector2.right, .1f, uiMask);
				if (!hit)
                {
                    StartCoroutine(CloseBoard());
                }else
				{
					if (hit.transform.tag == "Button")
					{
						button.transform.GetComponent<SpriteRenderer>().sprite = sprtbutton_pressed;
						pressed = true;
					}

				}
			}
			else if (Input.GetMouseButtonUp(0))
			{
				// The release is tested again, so dragging off the button before letting go buys
				// nothing.
				RaycastHit2D hit = Physics2D.Raycast (cam.ScreenToWorldPoint(Input.mousePosition), Vector2.right, .1f, uiMask);
                if (hit)
				{
					if (hit.transform.tag == "Button" && pressed == true)
					{
						OpenChest();
					}
				}

				// Any release restores the idle sprite and clears pressed, wherever it lands.
				button.transform.GetComponent<SpriteRenderer>().sprite = sprtbutton;
				pressed = false;
			}
		}



        // shows the reward
		if (Input.GetMouseButtonDown(0) && rewardGot)
		{
            RaycastHit2D hit = Physics2D.Raycast(cam.ScreenToWorldPoint(Input.mousePosition), Vector2.right, .1f, uiMask);
            // While extra rolls remain, each tap rolls and unlocks another reward. Child 2 and
            // reward are disabled and re-enabled to replay them.
            if (MultiplierReward > 1) {
                UnlockCharaWeapon();
                chest.transform.GetChild(2).gameObject.SetActive(false);
                chest.transform.GetChild(2).gameObject.SetActive(true);
                reward.SetActive(false);
                reward.SetActive(true);
                MultiplierReward--;
                // Only PriceType 0 plays a sound here: 0 for a character and 1 for a weapon, taken
                // from the fresh roll.
                if(PriceType == 0) {
                    if (CharaOrWeapon > 0.5f)
                    {
                        menuSounds.PlayRewardSound(0);
                    }
                    else
                    {
                        menuSounds.PlayRewardSound(1);
                    }
                }
            }
            else{
                // On the last reward, a tap outside the UI or on anything but a Button closes the
                // board. A tap on a Button only shows its pressed sprite; the equip happens on
                // release.
                if (!hit) {
                    if(GameObject.FindGameObjectWithTag("GetAPrize") != null)
                        GameObject.FindGameObjectWithTag("GetAPrize").SetActive(false);
                    // While data.FirstCharaChest is false, closing hands control back to the
                    // game-over tutorial buttons.
                    if(!data.FirstCharaChest)
                    {
                        GameObject.FindGameObjectWithTag("GameOver").GetComponent<OverGame>().TutorialShowButtons();
                    }
                    StartCoroutine(CloseBoard());
                }
                else if (hit)
                {
                    if (hit.transform.tag != "Button")
                    {
                        if (GameObject.FindGameObjectWithTag("GetAPrize") != null)
                            GameObject.FindGameObjectWithTag("GetAPrize").SetActive(false);
                        if (!data.FirstCharaChest)
                        {
                            GameObject.FindGameObjectWithTag("GameOver").GetComponent<OverGame>().TutorialShowButtons();
                        }
                        StartCoroutine(CloseBoard());
                    }
                    else
                    {
                        hit.transform.GetComponent<SpriteRenderer>().sprite = sprtbutton_pressed;
                    }
                }
            }
		}else if (Input.GetMouseButtonUp(0) && rewardGot)
		{
			// This release branch always closes the board. Only a release on a Button equips the
			// reward first.
			RaycastHit2D hit = Physics2D.Raycast(cam.ScreenToWorldPoint(Input.mousePosition), Vector2.right, .1f, uiMask);
			if (hit)
			{
                if (hit.transform.tag == "Button")
				{
                    // After UnlockCharaWeapon, CharaOrWeapon is exactly 1 or 0, so the exact
                    // compare works. The equipped id goes to PlayerPrefs and the matching Random
                    // key is set to 0.
                    if(CharaOrWeapon == 1)
					{
						PlayerPrefs.SetInt("CharaRandom", 0);
						PlayerPrefs.SetInt("CharaCount", allNum);
						SendCharacterSelected(allNum);
					}else
					{
						PlayerPrefs.SetInt("WeaponRandom", 0);
						PlayerPrefs.SetInt("SwordCount", allNum);
                        SendWeaponSelected(allNum); 
                    }
					hit.transform.GetComponent<SpriteRenderer>().sprite = sprtbutton;


				}
			}
            // Runs on every release while rewardGot is set, whether or not the ray hit.
            EquipButton.SetActive(false);
            if(GameObject.FindGameObjectWithTag("GetAPrize") != null)
				GameObject.FindGameObjectWithTag("GetAPrize").SetActive(false);
            // On close, the game-over screen shows its tutorial buttons until data.FirstCharaChest
            // is set, and its ad button after that.
            if (!data.FirstCharaChest)
            {
                GameObject.FindGameObjectWithTag("GameOver").GetComponent<OverGame>().TutorialShowButtons();
            }
            else
            {
                GameObject.FindGameObjectWithTag("GameOver").GetComponent<OverGame>().ShowAdButton();
            }
            StartCoroutine(CloseBoard());
        } 


        //le fond de coffre monte
		if (chest.transform.position != chestTarget && transform.localScale != Chestscale && gothere == true)
        {
            // Each frame moves the chest 10% of the remaining distance and scale, so it slows as
            // it nears the target. After 10 frames about 65% of the gap is covered (1 - 0.9^10).
            // The step is per frame, so the speed follows the frame rate.
            chest.transform.localScale = Vector3.Lerp(chest.transform.localScale, Chestscale, .1f);
            chest.transform.position = Vector3.Lerp(chest.transform.position, chestTarget, .1f);
        }



        //shake the chest by clicking on it
        if (Input.GetMouseButtonDown(0) && chestReady && numberRumble <= 6)
        {
            // The count is raised before Rumble starts, so Rumble's first run sees 1.
            numberRumble += 1;
            StartCoroutine(Rumble());
        }
    }

    public void SetShield(int x)
    {
    }

    // quand clique sur bouton, ouvre le coffre puis appelle les fonctions
    private void OpenChest()
	{

        // Only PriceType 0 is handled. Other types, or a balance below Price, do nothing and leave
        // the board open.
        if (PriceType == 0)
        {
            //CHARACTER

            if (data.Gold >= Price)
            {
                GradientChestOpening.SetActive(true);
                menuSounds.PlayUnlockLowSound();
                menuSounds.PlayHalo();
                Text gold = GameObject.FindGameObjectWithTag("Gold").GetComponent<Text>();
                Animator goldAnim = GameObject.FindGameObjectWithTag("Gold").transform.parent.GetComponent<Animator>();
                // Gold is spent, shown and saved before the roll, and UnlockCharaWeapon saves
                // again with the unlocked id. Both the payment and the reward are saved before the
                // chest animation starts.
                data.SpendGold(Price);
                gold.text = data.Gold.ToString();
                goldAnim.SetTrigger("Pulse");
                data.Save();
                UnlockCharaWeapon();

                //close the button
                board.transform.GetChild(0).gameObject.SetActive(false);
                //open the chest
                chest.transform.GetChild(1).gameObject.SetActive(true);

                // The target sits 50 units along z from the camera. Update lerps the chest there
                // while gothere is set, and chestReady routes taps to Rumble.
                chestTarget = new Vector3(cam.transform.position.x, cam.transform.position.y, cam.transform.position.z + 50f);
                gothere = true;
                chestReady = true;
            }
        }
	}

    /// <summary>
    /// Rolls one reward into allNum and CharaOrWeapon. It sets the frame color that encodes the
    /// rarity, pays gold for a duplicate, and records the id as unlocked. Every branch ends with
    /// allNum drawn either from Noduplicate or from a whole rarity pool.
    /// </summary>
    private void UnlockCharaWeapon() {
        CharaOrWeapon = Random.value;
        // Until data.FirstCharaChest is set, the roll is forced to a character.
        if (!data.FirstCharaChest)
        {
            CharaOrWeapon = 1;
        }
        // chanceSelect is kept for the whole method: the duplicate gold further down is chosen
        // from it as well.
        float chanceSelect = Random.value;

        if (CharaOrWeapon > 0.5f)
        {
            CharaOrWeapon = 1;
            //character
            if (chanceSelect < chanceCommon)
            {
                // The no-duplicate path runs for the first 15 chests (numberOfChestsOpened 0 to
                // 14), or when a common duplicate has been paid since this counter was last
                // cleared. It clears the counter. Otherwise any common character can come, owned
                // or not.
                if(PlayerPrefs.GetInt("CommonDuplicate") >= 1 || data.numberOfChestsOpened < 15)
                {
                    PlayerPrefs.SetInt("CommonDuplicate", 0);
					NoDuplicateFCT(CharactersCommon, data.NumbCharaUnlocked);
					CharaOrWeapon = 1;
					chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = CommonColor;
					//when it has unlocked all common characters..
					if (Noduplicate.Count == 0)
					{
						NoDuplicateFCT(WeaponsCommon, data.NumbWeaponUnlocked);
						CharaOrWeapon = 0;
						chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = CommonColor;
					}

					// If no common character or weapon is left, any common character is drawn as a
					// duplicate.
					if (Noduplicate.Count == 0)
					{
						CharaOrWeapon = 1;
						rdm = Random.Range(0, CharactersCommon.Count);
						allNum = CharactersCommon[rdm];
						chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = CommonColor;

					}
					else
					{
						rdm = Random.Range(0, Noduplicate.Count);
						allNum = Noduplicate[rdm];
					}
				} else {
                    rdm = Random.Range(0, CharactersCommon.Count);
                    allNum = CharactersCommon[rdm];
                    chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = CommonColor;
                }
            }
            else if (chanceSelect < chanceEpic)
            {
                // Same rule with the epic counter. Fallbacks go epic characters, epic weapons,
                // common characters, common weapons, and finally any epic character.
                if(PlayerPrefs.GetInt("EpicDuplicate") >= 1 || data.numberOfChestsOpened < 15)
                {
                    PlayerPrefs.SetInt("EpicDuplicate", 0);
                    NoDuplicateFCT(CharactersEpic, data.NumbCharaUnlocked);
					CharaOrWeapon = 1;
					chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = EpicColor;

					if (Noduplicate.Count == 0)
					{
						NoDuplicateFCT(WeaponsEpic, data.NumbWeaponUnlocked);
						CharaOrWeapon = 0;
						chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = EpicColor;
					}

					//when it has unlocked all epic characters..
					if (Noduplicate.Count == 0)
					{
						NoDuplicateFCT(CharactersCommon, data.NumbCharaUnlocked);
						CharaOrWeapon = 1;
						chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = CommonColor;
					}

					if (Noduplicate.Count == 0)
					{
						NoDuplicateFCT(WeaponsCommon, data.NumbWeaponUnlocked);
						CharaOrWeapon = 0;
						chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = CommonColor;
					}

					if (Noduplicate.Count == 0)
					{
						CharaOrWeapon = 1;
						rdm = Random.Range(0, CharactersEpic.Count);
						allNum = CharactersEpic[rdm];
						chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = EpicColor;

					}
					else
					{
						rdm = Random.Range(0, Noduplicate.Count);
						allNum = Noduplicate[rdm];
					}
				}
                else
                {
                    rdm = Random.Range(0, CharactersEpic.Count);
                    allNum = CharactersEpic[rdm];
                    chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = EpicColor;
                }
            }
            else
            {
                // The legendary branch avoids duplicates while any pool has a locked id. It walks
                // down the pools until one still has a locked id: legendary, then the other
                // legendary kind, then epic, then common.
                NoDuplicateFCT(CharactersLegendary, data.NumbCharaUnlocked);
				chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = LegendaryColor;

				//looking for non unlocked weapons of the same rarity
				if (Noduplicate.Count == 0)
				{
					NoDuplicateFCT(WeaponsLegendary, data.NumbWeaponUnlocked);
					CharaOrWeapon = 0;
					chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = LegendaryColor;
				}

				//when it has unlocked all legendary characters..
				if (Noduplicate.Count == 0)
				{
					NoDuplicateFCT(CharactersEpic, data.NumbCharaUnlocked);
					CharaOrWeapon = 1;
					chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = EpicColor;
				}

				if (Noduplicate.Count == 0)
				{
					NoDuplicateFCT(WeaponsEpic, data.NumbWeaponUnlocked);
					CharaOrWeapon = 0;
					chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = EpicColor;
				}

				if (Noduplicate.Count == 0)
				{
					NoDuplicateFCT(CharactersCommon, data.NumbCharaUnlocked);
					CharaOrWeapon = 1;
					chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = CommonColor;
				}

				if (Noduplicate.Count == 0)
				{
					NoDuplicateFCT(WeaponsCommon, data.NumbWeaponUnlocked);
					CharaOrWeapon = 0;
					chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = CommonColor;
				}

				//when everything is unlocked, a legendary character comes again as a duplicate
				if (Noduplicate.Count == 0)
				{
					// An empty remove list makes every legendary character eligible again.
					NoDuplicateFCT(CharactersLegendary, new List<int>());
					CharaOrWeapon = 1;
					chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = LegendaryColor;
				}

				// Noduplicate is non-empty here unless CharactersLegendary itself is empty,
				// because the last fallback copies it whole.
				rdm = Random.Range(0, Noduplicate.Count);
				allNum = Noduplicate[rdm];
			}
        }
        else
        {
            // Weapon rolls mirror the character ones with the kinds swapped. Common goes common
            // weapons, then common characters, then any common weapon.
            CharaOrWeapon = 0;
            //weapon
            if (chanceSelect < chanceCommon)
            {
                if (PlayerPrefs.GetInt("CommonDuplicate") >= 1 || data.numberOfChestsOpened < 15)
                {
                    PlayerPrefs.SetInt("CommonDuplicate", 0);
                    
					NoDuplicateFCT(WeaponsCommon, data.NumbWeaponUnlocked);
					CharaOrWeapon = 0;
					chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = CommonColor;

					//when it has unlocked all common weapons..
					if (Noduplicate.Count == 0)
					{
						NoDuplicateFCT(CharactersCommon, data.NumbCharaUnlocked);
						CharaOrWeapon = 1;
						chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = CommonColor;
					}

					if (Noduplicate.Count == 0)
					{
						CharaOrWeapon = 0;
						rdm = Random.Range(0, WeaponsCommon.Count);
						allNum = WeaponsCommon[rdm];
						chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = CommonColor;

					}
					else
					{
						rdm = Random.Range(0, Noduplicate.Count);
						allNum = Noduplicate[rdm];
					}
				} else {
                    rdm = Random.Range(0, WeaponsCommon.Count);
                    allNum = WeaponsCommon[rdm];
                    chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = CommonColor;
                }

            }
            else if (chanceSelect < chanceEpic)
            {
                // Epic weapon order: epic weapons, epic characters, common weapons, common
                // characters, then any epic weapon.
                if(PlayerPrefs.GetInt("EpicDuplicate") >= 1 || data.numberOfChestsOpened < 15)
                {
                    PlayerPrefs.SetInt("EpicDuplicate", 0);
                    NoDuplicateFCT(WeaponsEpic, data.NumbWeaponUnlocked);
					CharaOrWeapon = 0;
					chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = EpicColor;

					if (Noduplicate.Count == 0)
					{
						NoDuplicateFCT(CharactersEpic, data.NumbCharaUnlocked);
						CharaOrWeapon = 1;
						chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = EpicColor;
					}
					//when it has unlocked all epic weapons..
					if (Noduplicate.Count == 0)
					{
						NoDuplicateFCT(WeaponsCommon, data.NumbWeaponUnlocked);
						CharaOrWeapon = 0;
						chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = CommonColor;
					}

					if (Noduplicate.Count == 0)
					{
						NoDuplicateFCT(CharactersCommon, data.NumbCharaUnlocked);
						CharaOrWeapon = 1;
						chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = CommonColor;
					}

					if (Noduplicate.Count == 0)
					{
						CharaOrWeapon = 0;
						rdm = Random.Range(0, WeaponsEpic.Count);
						allNum = WeaponsEpic[rdm];
						chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = EpicColor;

					}
					else
					{
						rdm = Random.Range(0, Noduplicate.Count);
						allNum = Noduplicate[rdm];
					}
				} else {
                    rdm = Random.Range(0, WeaponsEpic.Count);
                    allNum = WeaponsEpic[rdm];
                    chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = EpicColor;
                }
            }
            else
            {
                // Legendary weapon order: legendary weapons, legendary characters, epic weapons,
                // epic characters, common weapons, common characters, then every legendary weapon.
                NoDuplicateFCT(WeaponsLegendary, data.NumbWeaponUnlocked);
				chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = LegendaryColor;

				//looking for non unlocked characters of the same rarity
				if (Noduplicate.Count == 0)
				{
					NoDuplicateFCT(CharactersLegendary, data.NumbCharaUnlocked);
					CharaOrWeapon = 1;
					chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = LegendaryColor;
				}

				//when it has unlocked all legendary weapons and characters..
				if (Noduplicate.Count == 0)
				{
					NoDuplicateFCT(WeaponsEpic, data.NumbWeaponUnlocked);
					CharaOrWeapon = 0;
					chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = EpicColor;
				}

				if (Noduplicate.Count == 0)
				{
					NoDuplicateFCT(CharactersEpic, data.NumbCharaUnlocked);
					CharaOrWeapon = 1;
					chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = EpicColor;
				}

				if (Noduplicate.Count == 0)
				{
					NoDuplicateFCT(WeaponsCommon, data.NumbWeaponUnlocked);
					CharaOrWeapon = 0;
					chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = CommonColor;
				}

				if (Noduplicate.Count == 0)
				{
					NoDuplicateFCT(CharactersCommon, data.NumbCharaUnlocked);
					CharaOrWeapon = 1;
					chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = CommonColor;
				}

				//when everything is unlocked, a legendary weapon comes again as a duplicate
				if (Noduplicate.Count == 0)
				{
					NoDuplicateFCT(WeaponsLegendary, new List<int>());
					CharaOrWeapon = 0;
					chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = LegendaryColor;
				}

				rdm = Random.Range(0, Noduplicate.Count);
				allNum = Noduplicate[rdm];
			}

            charaWeaponNumber = 1;
        }

        // The id is checked against data before UnlockCharaWeaponInData marks it, so this is where
        // a new item is told apart from a duplicate.
        if (CharaOrWeapon > 0.5f)
        {
            //is a chara
            if (!data.CharactersUnlocked[allNum])
            {
                chest.transform.GetChild(0).GetChild(1).GetChild(0).GetChild(0).GetChild(1).gameObject.SetActive(false);
                chest.transform.GetChild(0).GetChild(1).GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(true);
                Color color = chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color;
                TextMeshProUGUI text = chest.transform.GetChild(0).GetChild(1).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>();
                // The rarity label is read back from the frame color set during the roll. It names
                // the pool the id actually came from, which can be lower than the rolled rarity
                // after a fallback.
                if (color == CommonColor)
                {
                    text.text = Language.Get("COMMON");
                    text.color = CommonColor;
                }
                else if (color == EpicColor)
                {
                    text.text = Language.Get("EPIC");
                    text.color = EpicColor;
                }
                else if (color == LegendaryColor)
                {
                    text.text = Language.Get("LEGENDARY");
                    text.color = LegendaryColor;
                }
            }
            else
            {
                chest.transform.GetChild(0).GetChild(1).GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(false);
                chest.transform.GetChild(0).GetChild(1).GetChild(0).GetChild(0).GetChild(1).gameObject.SetActive(true);
                int moneyGain;
                // Duplicate gold follows the rolled rarity in chanceSelect, not the pool the id
                // came from. A common roll pays 250 and raises CommonDuplicate; epic and legendary
                // rolls pay 500 and raise EpicDuplicate. A raised counter sends the next roll of
                // that rarity through the no-duplicate path.
                if(chanceSelect < chanceCommon)
                {
                    moneyGain = 250;
                    PlayerPrefs.SetInt("CommonDuplicate", PlayerPrefs.GetInt("CommonDuplicate") + 1);
                } else
                {
                    moneyGain = 500;
                    PlayerPrefs.SetInt("EpicDuplicate", PlayerPrefs.GetInt("EpicDuplicate") + 1);
                }
                // Gold is added now, but DuplicateMoney refreshes the header text only after the
                // board closes.
                data.EarnGold(moneyGain);
                chest.transform.GetChild(0).GetChild(1).GetChild(0).GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().text = "x" + moneyGain.ToString();
                StartCoroutine(DuplicateMoney());
            }

        }
        else
        {
            //isn't a chara
            if (!data.WeaponUnlocked[allNum])
            {
                chest.transform.GetChild(0).GetChild(1).GetChild(0).GetChild(0).GetChild(1).gameObject.SetActive(false);
                chest.transform.GetChild(0).GetChild(1).GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(true);
                Color color = chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color;
                TextMeshProUGUI text = chest.transform.GetChild(0).GetChild(1).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>();
                if (color == CommonColor)
                {
                    text.text = Language.Get("COMMON");
                    text.color = CommonColor;
                }
                else if (color == EpicColor)
                {
                    text.text = Language.Get("EPIC");
                    text.color = EpicColor;
                }
                else if (color == LegendaryColor)
                {
                    text.text = Language.Get("LEGENDARY");
                    text.color = LegendaryColor;
                }
            }
            else
            {
                // Same duplicate payout and counters as for characters.
                chest.transform.GetChild(0).GetChild(1).GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(false);
                chest.transform.GetChild(0).GetChild(1).GetChild(0).GetChild(0).GetChild(1).gameObject.SetActive(true);
                int moneyGain;
                if (chanceSelect < chanceCommon)
                {
                    moneyGain = 250;
                    PlayerPrefs.SetInt("CommonDuplicate", PlayerPrefs.GetInt("CommonDuplicate") + 1);
                }
                else
                {
                    moneyGain = 500;
                    PlayerPrefs.SetInt("EpicDuplicate", PlayerPrefs.GetInt("EpicDuplicate") + 1);
                }
                data.EarnGold(moneyGain);
                chest.transform.GetChild(0).GetChild(1).GetChild(0).GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().text = "x" + moneyGain.ToString();
                StartCoroutine(DuplicateMoney());
            }
        }

        // Maps the 1/0 flag to the 0/1 code UnlockCharaWeaponInData uses, where 0 means character.
        if (CharaOrWeapon > 0.5f)
        {
            charaWeaponNumber = 0;
        } else {
            charaWeaponNumber = 1;
        }
            // The id is marked unlocked even when it was a duplicate. The chest count feeds the
            // 15-chest rule above.
            UnlockCharaWeaponInData(charaWeaponNumber, allNum);
        data.numberOfChestsOpened += 1;
        data.Save();
    }

    /// <summary>
    /// Logs an equip to Unity Analytics and, only once the Facebook SDK is initialized, to Facebook
    /// app events with the same name and payload.
    /// </summary>
    private void SendCharacterSelected(int character)
    {
		// Analytics
        Analytics.CustomEvent("Character_equip", new Dictionary<string, object>
        {
            { "Character", character }
        });

        // Facebook Events
        if (FB.IsInitialized)
        {
            FB.LogAppEvent("Character_equip",null, new Dictionary<string, object>() { { "Character", character } });
        }
    }

    /// <summary>
    /// Same as SendCharacterSelected, for a weapon id.
    /// </summary>
    private void SendWeaponSelected(int weapon)
    {
        // Analytics
        Analytics.CustomEvent("Weapon_equip", new Dictionary<string, object>
        {
            { "Weapon", weapon }
        });

        // Facebook Events
        if (FB.IsInitialized)
        {
            FB.LogAppEvent("Weapon_equip", null, new Dictionary<string, object>() { { "Weapon", weapon } });
        }
    }

    /// <summary>
    /// Logged on unlock rather than on equip, under a separate event name from the equip events.
    /// </summary>
    private void SendCharacterUnlockEvent(int character)
    {
        // Analytics
        Analytics.CustomEvent("Character_gacha_level", new Dictionary<string, object>
            {
                { "Character", character }
            });

        // Facebook Events
        if (FB.IsInitialized)
        {
            FB.LogAppEvent("Character_gacha_level",null, new Dictionary<string, object>() { { "Character", character } });
        }
    }

    private void SendWeaponUnlockEvent(int weapon)
    {
        // Analytics
        Analytics.CustomEvent("Weapon_gacha_level", new Dictionary<string, object>
        {
            { "Weapon", weapon }
        });

        // Facebook Events
        if (FB.IsInitialized)
        {
            FB.LogAppEvent("Weapon_gacha_level", null, new Dictionary<string, object>() { { "Weapon", weapon } });
        }
    }


    /// <summary>
    /// 0 marks a character and 1 a weapon. Any other value changes no flag but still calls
    /// GetNumbChara and saves. numberInList must be a valid index into the matching array.
    /// </summary>
    public void UnlockCharaWeaponInData(int charaWeapon, int numberInList)
    {
        if (charaWeapon == 0)
        {
            data.CharactersUnlocked[numberInList] = true;
            SendCharacterUnlockEvent(numberInList);
            data.GetNumbChara();
        }
        else if(charaWeapon == 1)
        {
            data.WeaponUnlocked[numberInList] = true;
            SendWeaponUnlockEvent(numberInList);
            data.GetNumbChara();
        }

        data.GetNumbChara();
        data.Save();
    }

	/// <summary>
	/// Fills Noduplicate with list minus the ids in remove. List.Remove drops only the first match,
	/// so list {3, 5, 5, 7} with remove {5} gives {3, 5, 7}. Clearing first matters, because each
	/// fallback checks the Count left by the latest call.
	/// </summary>
	private void NoDuplicateFCT(List<int> list, List<int> remove)
	{
		Noduplicate.Clear();
		for (int i = 0; i < list.Count; i++)
		{
			Noduplicate.Add(list[i]);
		}

		for(int i = 0; i < remove.Count; i++)
		{
			Noduplicate.Remove(remove[i]);
		}
	}

    /// <summary>
    /// Waits one frame at a time until the board is hidden. It then shows the balance that EarnGold
    /// already raised and pulses the Animator on the gold text's parent.
    /// </summary>
    IEnumerator DuplicateMoney()
    {
        while (board.activeSelf)
        {
            yield return null;
        }
        Text goldText = GameObject.FindGameObjectWithTag("Gold").GetComponent<Text>();
        Animator goldTextAnim = GameObject.FindGameObjectWithTag("Gold").transform.parent.GetComponent<Animator> ();
        goldText.text = data.Gold.ToString();
        goldTextAnim.SetTrigger("Pulse");
    }


    private float magnitude = 0.15f;
	private float duration = 0.15f;
    /// <summary>
    /// The first run (numberRumble 1) plays the opening: Open trigger, 0.5 s, child 1 swapped for
    /// child 2, camera shake, 0.1 s, reward shown with its sound, then 0.3 s before rewardGot lets
    /// reveal taps through. That is about 0.9 s after the tap. Later runs stop at once.
    /// </summary>
    IEnumerator Rumble()
    {
        if(numberRumble == 1)
        {
            
            // The equip button is shown only for PriceType 0, reset to its idle sprite.
            if (PriceType == 0)
            {
                EquipButton.SetActive(true);
                EquipButton.GetComponent<SpriteRenderer>().sprite = sprtbutton;
            }

            menuSounds.PlayOpenSound();
            menuSounds.StopLoop();
            animChest.SetTrigger("Open");
            yield return new WaitForSeconds(0.5f);
            chest.transform.GetChild(1).gameObject.SetActive(false);
            chest.transform.GetChild(2).gameObject.SetActive(true);
            cam.GetComponent<CamFollow>().StartScreenShake(0.1f, 0.1f);
            yield return new WaitForSeconds(0.1f);
            reward.SetActive(true);
            

            if (PriceType == 1 || PriceType == 2)
            {
                // Sound 2 plays for PriceType 1 or 2. Otherwise 0 is played for a character and 1
                // for a weapon.
                menuSounds.PlayRewardSound(2);
            }
            else if (PriceType == 0)
            {
                if (CharaOrWeapon > 0.5f)
                {
                    menuSounds.PlayRewardSound(0);
                }
                else
                {
                    menuSounds.PlayRewardSound(1);
                }
            }

            yield return new WaitForSeconds(0.3f);
            rewardGot = true;
            yield break;
        } else if(numberRumble > 1)
        {
            yield break;
        }

        menuSounds.PlayTapSound();
        chestTarget = new Vector3(cam.transform.position.x, cam.transform.position.y, cam.transform.position.z + 50f);
        chest.transform.localScale = Chestscale;
        float elapsed = 0.0f;
        Vector3 shakeCentre = chestTarget;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float percentComplete = elapsed / duration;
            float damper = 1.0f - Mathf.Clamp(4.0f * percentComplete - 3.0f, 0.0f, 1.0f);
            float x = Random.value * 2.0f - 1.0f;
            float y = Random.value * 2.0f - 1.0f;
            x *= magnitude * damper;
            y *= magnitude * damper;
            chest.transform.position = new Vector3(shakeCentre.x + x, shakeCentre.y + y, shakeCentre.z);
            yield return null;
        }
        yield return new WaitForSeconds(0.3f);
        chest.transform.position = chestTarget;
    }

    IEnumerator CloseBoard()
    {
        //play sound here
        menuSounds.PlayCancelSound();
        // The board stays up for 0.1 s after the cancel sound. Then the flags go back to idle, the
        // chest returns to a fixed scale and position, and the buy button child is shown again for
        // the next purchase.
        yield return new WaitForSeconds(0.1f);
        GradientChestOpening.SetActive(false);
        gothere = false;
        chestReady = false;
        rewardGot = false;
        // Resetting the tap count makes the first tap on the next paid chest open it.
        numberRumble = 0;
        chest.transform.localScale = new Vector3(0.428f, 0.428f, 1f);
        chest.transform.localPosition = new Vector3(0f, 0.425f, 1f);
        chest.transform.GetChild(0).GetComponent<SpriteRenderer>().color = Color.white;
        chest.transform.GetChild(2).gameObject.SetActive(false);

        board.transform.GetChild(0).gameObject.SetActive(true);
        reward.SetActive(false);
        board.SetActive(false);
        // Restores the EventSystem that OnEnable disabled.
        EventSyst.SetActive(true);
        if (achievement)
        {
            chest.transform.localScale = new Vector3(0.21f, 0.21f, 1f);
            chest.transform.localPosition = new Vector3(0f, 0f, 1f);
            chest.transform.GetChild(0).gameObject.GetComponent<SpriteRenderer>().sortingOrder = -1;
            chest.transform.GetChild(0).gameObject.GetComponent<SpriteRenderer>().sortingLayerName = "Default";
            chest.transform.parent.parent.parent.parent.GetChild(0).gameObject.SetActive(false);
            chest.SetActive(false);
            chest.SetActive(true);
            achievement = false;
        }
    }
}
