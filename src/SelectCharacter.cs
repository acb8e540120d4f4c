/*
 * Runs a menu where the player picks a character and a weapon from grids of buttons, or a random
 * option for each, and buys locked entries with gold. After a short delay, CoStart reads unlock
 * flags from the DataScript object and the saved choices in PlayerPrefs ("CharaCount",
 * "SwordCount", "CharaRandom", "WeaponRandom"), darkens locked entries and gives the current
 * choice a pressed look with the selection border over it. Picking an unlocked entry passes it to
 * ChangeGear and moves that pressed look, while picking a locked one opens a purchase board once
 * SetPrice has supplied a nonzero price. While the board is open, Update hit-tests clicks with a
 * 2D raycast, and UnlockButton spends gold, flips the unlock flag, saves and sends analytics
 * events. Most recolouring is computed from each object's StartingColor base colour shifted in
 * HSV, so repeated calls set a look rather than stacking shifts.
 */
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class SelectCharacter : MonoBehaviour
{
    /// <summary>
    /// Scratch outputs for Color.RGBToHSV, shared by every recolouring method and overwritten on
    /// each call.
    /// </summary>
    public float hue;  //hsv colors in a script
    public float sat;
    public float value;
    /// <summary>
    /// Zero means no price has been supplied yet: SetPriceAndActivateBoard waits while it is zero,
    /// and CloseBoard resets it to zero.
    /// </summary>
    public int Price;
    public Text PriceText;
    public List<GameObject> Characters;
    public GameObject randomCharaBtn;
    public List<GameObject> Weapons;
    public GameObject randomWeaponBtn;
    public GameObject board;
    public GameObject button;
    public GameObject stars;
    public Sprite sprtbutton;
    public Sprite sprtbutton_pressed;
    /// <summary>
    /// True only while a press that began on a Button-tagged hit is held, so a release counts only
    /// if the press also started on the button.
    /// </summary>
    bool pressed;
    public LayerMask uiMask;

    DataScript data;
    ChangeGear Gear;
    Camera cam;
    MenuCamera menucam;
    GameObject EventSyst;

    /// <summary>
    /// Together with UnlockNumber, remembers which entry the open board is selling, so Update can
    /// pass both to UnlockButton.
    /// </summary>
    public int charaWeaponNumber; //0 for chara 1 for weapon
    public int UnlockNumber;

    /// <summary>
    /// Index 0 is the border for the character grid and index 1 the border for the weapon grid; it
    /// is moved onto whichever button is currently chosen.
    /// </summary>
    public List<GameObject> selectionBorder;

    /// <summary>
    /// Overwritten by ChangeCharaColor whenever it recolours an object that has a Flash component.
    /// </summary>
    public List<GameObject> SpriteList;

    MenuSounds menuSounds;

    // Start is called before the first frame update
    void Start()
    {
        // Every lookup here is by tag, so each tagged object must exist in the scene when Start
        // runs.
        menuSounds = GameObject.FindGameObjectWithTag("MenuSounds").GetComponent<MenuSounds>();
        cam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        menucam = cam.GetComponent<MenuCamera>();
        EventSyst = GameObject.FindGameObjectWithTag("EventSystem");

        StartCoroutine(CoStart());
    }

    /// <summary>
    /// Places a newly shown entry in a three-column grid by counting the active entries in the
    /// list, including the entry itself, which the caller activates first. For example, with 4
    /// active: column 4 % 3 = 1 gives x = -2.1 + 2.1 = 0, and row floor(4 / 3) = 1 gives y = -2 +
    /// 1.2 = -0.8.
    /// </summary>
    void GetSecretButtonPos(List<GameObject> list, GameObject button)
    {
        float numberUnlocked = 0;
        foreach (GameObject obj in list)
        {
            if (obj.activeSelf)
            {
                numberUnlocked++;
            }
        }

        button.transform.localPosition = new Vector3(-2.1f + numberUnlocked%3 * 2.1f, -Mathf.Floor(numberUnlocked/3) * 2f + 1.2f, 1);
        print(numberUnlocked % 3);
    }

    IEnumerator CoStart()
    {
        // Gear and data stay null until this delay ends, so a button handler that fires earlier
        // would find them unset.
        yield return new WaitForSeconds(0.1f);
        Gear = GetComponent<ChangeGear>();
        data = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();
        // Refreshes the lists of unlocked indices that the random preview coroutines loop through.
        data.GetNumbChara();
        for (int i = 0; i < Characters.Count; i++)
        {
            // CharactersUnlocked is indexed in the same order as Characters, so the two lists must
            // line up and be at least as long.
            if (!data.CharactersUnlocked[i])
            {
                // Locked entries get a dimmed button and a much darker figure, and the figure's
                // animation is frozen; UnlockCharaWeapon reverses all three.
                ChangeButtonColor(Characters[i].GetComponent<Image>(), -0.2f, -0.8f);
                ChangeCharaColor(Characters[i], -2f, -2f);
                Characters[i].transform.GetChild(0).GetChild(0).GetComponent<Animator>().enabled = false;
            }
            else if(data.CharactersUnlocked[i] && Characters[i].activeSelf == false)
            {
                // Entries that start hidden in the scene appear only once unlocked, and they are
                // slotted after the entries already visible.
                Characters[i].SetActive(true);
                GetSecretButtonPos(Characters, Characters[i]);
            }
        }

        // A saved random choice takes priority over CharaCount. The random button gets the pressed
        // look (not interactable, saturation +0.1, value -0.3) and starts the preview cycle.
        if(PlayerPrefs.GetInt("CharaRandom") > 0)
        {
            randomCharaBtn.GetComponent<Button>().interactable = false;
            ChangeButtonColor(randomCharaBtn.GetComponent<Image>(), 0.1f, -0.3f);
            ChangeCharaColor(randomCharaBtn, 0f, 0f);
            StartCoroutine("ShowRandoChara");
            selectionBorder[0].transform.position = randomCharaBtn.transform.position;
        }
        else
        {
            // Otherwise the saved index gets the same pressed look; CharaCount must be a valid
            // index into Characters.
            Characters[PlayerPrefs.GetInt("CharaCount")].GetComponent<Button>().interactable = false;
            ChangeButtonColor(Characters[PlayerPrefs.GetInt("CharaCount")].GetComponent<Image>(), 0.1f, -0.3f);
            ChangeCharaColor(Characters[PlayerPrefs.GetInt("CharaCount")], 0f, 0f);
            selectionBorder[0].transform.position = Characters[PlayerPrefs.GetInt("CharaCount")].transform.position;
        }

        for (int i = 0; i < Weapons.Count; i++)
        {
            if (data.WeaponUnlocked[i] == false)
            {
                ChangeButtonColor(Weapons[i].GetComponent<Image>(), -0.2f, -0.8f);
                GameObject weaponObj = Weapons[i].transform.GetChild(0).gameObject;
                // Locked weapons are blacked out directly rather than through an HSV shift.
                weaponObj.GetComponent<SpriteRenderer>().color = new Color(0, 0, 0);
                weaponObj.GetComponent<Animator>().enabled = false;
            }
            else if (data.WeaponUnlocked[i] && Weapons[i].activeSelf == false)
            {
                Weapons[i].SetActive(true);
                GetSecretButtonPos(Weapons, Weapons[i]);
            }
        }

        if (PlayerPrefs.GetInt("WeaponRandom") > 0)
        {
            randomWeaponBtn.GetComponent<Button>().interactable = false;
            ChangeButtonColor(randomWeaponBtn.GetComponent<Image>(), 0.1f, -0.3f);
            ChangeCharaColor(randomWeaponBtn, 0f, 0f);
            StartCoroutine("ShowRandoWeapon");
            selectionBorder[1].transform.position = randomWeaponBtn.transform.position;
        }
        else
        {
            Weapons[PlayerPrefs.GetInt("SwordCount")].GetComponent<Button>().interactable = false;
            ChangeButtonColor(Weapons[PlayerPrefs.GetInt("SwordCount")].GetComponent<Image>(), 0.1f, -0.3f);
            // Restores the selected weapon's icon to full colour in case it was blacked out above.
            Weapons[PlayerPrefs.GetInt("SwordCount")].transform.GetChild(0).GetComponent<SpriteRenderer>().color = new Color(1, 1, 1);
            selectionBorder[1].transform.position = Weapons[PlayerPrefs.GetInt("SwordCount")].transform.position;
        }
    }

    /// <summary>
    /// Recolours the sprite tree three levels below the given button (child 0, then child 0, then
    /// child 0). If that root has a Flash component, only the sprites in its list are recoloured.
    /// Otherwise the root, each direct child that has a SpriteRenderer, and every grandchild are
    /// recoloured. Grandchildren are not null-checked, so each must carry both StartingColor and
    /// SpriteRenderer.
    /// </summary>
    public void ChangeCharaColor(GameObject chara, float satChange, float valueChange)
    {
        chara = chara.transform.GetChild(0).GetChild(0).GetChild(0).gameObject;

        if (chara.GetComponent<Flash>() != null)
        {
            SpriteList = chara.GetComponent<Flash>().Sprites;

            for (int i = 0; i < SpriteList.Count; i++)
            {
                Color.RGBToHSV(SpriteList[i].GetComponent<StartingColor>().baseColor, out hue, out sat, out value);
                SpriteList[i].GetComponent<SpriteRenderer>().color = Color.HSVToRGB(hue, sat + satChange, value + valueChange);
                // HSVToRGB always returns an opaque colour, so the alpha is copied back from the
                // base colour; the same two-step write appears in every recolour below.
                SpriteList[i].GetComponent<SpriteRenderer>().color = new Color(SpriteList[i].GetComponent<SpriteRenderer>().color.r, SpriteList[i].GetComponent<SpriteRenderer>().color.g, SpriteList[i].GetComponent<SpriteRenderer>().color.b, SpriteList[i].GetComponent<StartingColor>().baseColor.a);
            }
        }
        else
        {
            Color.RGBToHSV(chara.GetComponent<StartingColor>().baseColor, out hue, out sat, out value);
            chara.GetComponent<SpriteRenderer>().color = Color.HSVToRGB(hue, sat + satChange, value + valueChange);
            chara.GetComponent<SpriteRenderer>().color = new Color(chara.GetComponent<SpriteRenderer>().color.r, chara.GetComponent<SpriteRenderer>().color.g, chara.GetComponent<SpriteRenderer>().color.b, chara.GetComponent<StartingColor>().baseColor.a);

            

            for (int i = 0; i < chara.transform.childCount; i++)
            {
                if (chara.transform.GetChild(i).GetComponent<SpriteRenderer>() != null)
                {
                    Color.RGBToHSV(chara.transform.GetChild(i).GetComponent<StartingColor>().baseColor, out hue, out sat, out value);
                    chara.transform.GetChild(i).GetComponent<SpriteRenderer>().color = Color.HSVToRGB(hue, sat + satChange, value + valueChange);
                    chara.transform.GetChild(i).GetComponent<SpriteRenderer>().color = new Color(chara.transform.GetChild(i).GetComponent<SpriteRenderer>().color.r, chara.transform.GetChild(i).GetComponent<SpriteRenderer>().color.g, chara.transform.GetChild(i).GetComponent<SpriteRenderer>().color.b, chara.transform.GetChild(i).GetComponent<StartingColor>().baseColor.a);
                }

                for (int p = 0; p < chara.transform.GetChild(i).childCount; p++)
                {
                    Color.RGBToHSV(chara.transform.GetChild(i).GetChild(p).GetComponent<StartingColor>().baseColor, out hue, out sat, out value);
                    chara.transform.GetChild(i).GetChild(p).GetComponent<SpriteRenderer>().color = Color.HSVToRGB(hue, sat + satChange, value + valueChange);
                    chara.transform.GetChild(i).GetChild(p).GetComponent<SpriteRenderer>().color = new Color(chara.transform.GetChild(i).GetChild(p).GetComponent<SpriteRenderer>().color.r, chara.transform.GetChild(i).GetChild(p).GetComponent<SpriteRenderer>().color.g, chara.transform.GetChild(i).GetChild(p).GetComponent<SpriteRenderer>().color.b, chara.transform.GetChild(i).GetChild(p).GetComponent<StartingColor>().baseColor.a);
                }
            }
        }
    }

    /// <summary>
    /// For example, a base colour of (0.5, 0.5, 0.5) has hue 0, saturation 0 and value 0.5. The
    /// pressed shift (+0.1, -0.3) turns this into saturation 0.1 and value 0.2, which gives RGB
    /// (0.2, 0.18, 0.18), while (0, 0) restores the base colour.
    /// </summary>
    void ChangeButtonColor(Image buttonImage, float satChange, float valueChange)
    {
        Color.RGBToHSV(buttonImage.GetComponent<StartingColor>().baseColor, out hue, out sat, out value);
        buttonImage.GetComponent<Image>().color = Color.HSVToRGB(hue, sat + satChange, value + valueChange);
        buttonImage.GetComponent<Image>().color = new Color(buttonImage.GetComponent<Image>().color.r, buttonImage.GetComponent<Image>().color.g, buttonImage.GetComponent<Image>().color.b, buttonImage.GetComponent<StartingColor>().baseColor.a);
    }

    /// <summary>
    /// charaWeapon is 0 for characters, 1 for weapons. The previous selection is restored before
    /// the random button takes the pressed look.
    /// </summary>
    public void RandomCharaWeapon(int charaWeapon)
    {
        if(charaWeapon == 0)
        {
            // The flag is written first, so a reload through CoStart also shows the random choice.
            PlayerPrefs.SetInt("CharaRandom", 1);
            // Restores the previously chosen button to its normal look and makes it clickable
            // again before the random button takes over.
            Characters[PlayerPrefs.GetInt("CharaCount")].GetComponent<Button>().interactable = true;
            ChangeButtonColor(Characters[PlayerPrefs.GetInt("CharaCount")].GetComponent<Image>(), 0f, 0f);
            ChangeCharaColor(Characters[PlayerPrefs.GetInt("CharaCount")], 0f, 0f);
            randomCharaBtn.GetComponent<Button>().interactable = false;
            ChangeButtonColor(randomCharaBtn.GetComponent<Image>(), 0.1f, -0.3f);
            ChangeCharaColor(randomCharaBtn, 0f, 0f);
            StartCoroutine("ShowRandoChara");
            selectionBorder[0].transform.position = randomCharaBtn.transform.position;
        }
        else if (charaWeapon == 1)
        {
            PlayerPrefs.SetInt("WeaponRandom", 1);
            Weapons[PlayerPrefs.GetInt("SwordCount")].GetComponent<Button>().interactable = true;
            ChangeButtonColor(Weapons[PlayerPrefs.GetInt("SwordCount")].GetComponent<Image>(), 0f, 0f);
            // Weapon icons are reset by writing plain white, not through an HSV shift.
            Weapons[PlayerPrefs.GetInt("SwordCount")].transform.GetChild(0).GetComponent<SpriteRenderer>().color = Color.white;
            randomWeaponBtn.GetComponent<Button>().interactable = false;
            ChangeButtonColor(randomWeaponBtn.GetComponent<Image>(), 0.1f, -0.3f);
            ChangeCharaColor(randomWeaponBtn, 0f, 0f);
            StartCoroutine("ShowRandoWeapon");
            selectionBorder[1].transform.position = randomWeaponBtn.transform.position;
        }
    }

    /// <summary>
    /// Stopping by name works here because the preview coroutines are always started by their
    /// string name.
    /// </summary>
    public void StopShowRandoChara()
    {
        StopCoroutine("ShowRandoChara");
    }

    public void StopShowRandoWeapon()
    {
        StopCoroutine("ShowRandoWeapon");
    }

    /// <summary>
    /// Shows each unlocked character on the preview for one second in turn, then starts itself
    /// again by name. It therefore loops until StopCoroutine is called with this name, as
    /// CharacterButton and StopShowRandoChara do.
    /// </summary>
    IEnumerator ShowRandoChara()
    {
        for (int i = 0; i < data.NumbCharaUnlocked.Count; i++)
        {
            Gear.SetChara(data.NumbCharaUnlocked[i]);
            yield return new WaitForSeconds(1);
        }
        StartCoroutine("ShowRandoChara");
    }

    /// <summary>
    /// Cycles the weapon preview in the same way, over NumbWeaponUnlocked.
    /// </summary>
    IEnumerator ShowRandoWeapon()
    {
        for (int i = 0; i < data.NumbWeaponUnlocked.Count; i++)
        {
            Gear.SetSword(data.NumbWeaponUnlocked[i]);
            yield return new WaitForSeconds(1);
        }
        StartCoroutine("ShowRandoWeapon");
    }

    public void SetPrice(int priceNow)
    {
        Price = priceNow;
    }

    /// <summary>
    /// For an unlocked character, x becomes the new choice; for a locked one, x is remembered and
    /// the purchase board is requested.
    /// </summary>
    public void CharacterButton(int x)
    {
        if(data.CharactersUnlocked[x])
        {
            // Clears random mode and stops the preview cycle, so it no longer overrides the chosen
            // character.
            PlayerPrefs.SetInt("CharaRandom", 0);
            SendCharacterSelected(x);
            StopCoroutine("ShowRandoChara");
            randomCharaBtn.GetComponent<Button>().interactable = true;
            ChangeButtonColor(randomCharaBtn.GetComponent<Image>(), 0, 0);
            // These lines read CharaCount before Gear.SetChara, so they restore whichever entry
            // was chosen up to now.
            Characters[PlayerPrefs.GetInt("CharaCount")].GetComponent<Button>().interactable = true;
            ChangeButtonColor(Characters[PlayerPrefs.GetInt("CharaCount")].GetComponent<Image>(), 0, 0);
            ChangeCharaColor(Characters[PlayerPrefs.GetInt("CharaCount")], 0f, 0f);
            Gear.SetChara(x);
            // CharaCount is read again after Gear.SetChara(x), so the pressed look and border land
            // on whatever entry that key holds once SetChara returns.
            Characters[PlayerPrefs.GetInt("CharaCount")].GetComponent<Button>().interactable = false;
            Characters[PlayerPrefs.GetInt("CharaCount")].GetComponent<Image>().color = new Color(0.7f, 0.7f, 0.7f);
            // This recolour starts from StartingColor, so the grey written on the line above does
            // not survive.
            ChangeButtonColor(Characters[PlayerPrefs.GetInt("CharaCount")].GetComponent<Image>(), 0.1f, -0.3f);
            ChangeCharaColor(Characters[PlayerPrefs.GetInt("CharaCount")], 0f, 0f);
            selectionBorder[0].transform.position = Characters[PlayerPrefs.GetInt("CharaCount")].transform.position;
        }
        else
        {
            charaWeaponNumber = 0;
            UnlockNumber = x;
            // This early text may show a stale or zero price; the coroutine writes it again once
            // Price is nonzero.
            PriceText.text = Price.ToString();
            StartCoroutine(SetPriceAndActivateBoard());
        }
    }

    public void WeaponButton(int x)
    {
        if(data.WeaponUnlocked[x])
        {
            PlayerPrefs.SetInt("WeaponRandom", 0);
            SendWeaponSelected(x);
            // Mirrors CharacterButton using SwordCount and Gear.SetSword, and it also recolours
            // the random weapon button's figure back to normal.
            StopCoroutine("ShowRandoWeapon");
            randomWeaponBtn.GetComponent<Button>().interactable = true;
            ChangeButtonColor(randomWeaponBtn.GetComponent<Image>(), 0, 0);
            ChangeCharaColor(randomWeaponBtn, 0f, 0f);
            Weapons[PlayerPrefs.GetInt("SwordCount")].GetComponent<Button>().interactable = true;
            ChangeButtonColor(Weapons[PlayerPrefs.GetInt("SwordCount")].GetComponent<Image>(), 0, 0);
            Weapons[PlayerPrefs.GetInt("SwordCount")].transform.GetChild(0).GetComponent<SpriteRenderer>().color = Color.white;
            Gear.SetSword(x);
            Weapons[PlayerPrefs.GetInt("SwordCount")].GetComponent<Button>().interactable = false;
            Weapons[PlayerPrefs.GetInt("SwordCount")].GetComponent<Image>().color = new Color(0.7f, 0.7f, 0.7f);
            ChangeButtonColor(Weapons[PlayerPrefs.GetInt("SwordCount")].GetComponent<Image>(), 0.1f, -0.3f);
            Weapons[PlayerPrefs.GetInt("SwordCount")].transform.GetChild(0).GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f);
            selectionBorder[1].transform.position = Weapons[PlayerPrefs.GetInt("SwordCount")].transform.position;
        }
        else
        {
            charaWeaponNumber = 1;
            UnlockNumber = x;
            StartCoroutine(SetPriceAndActivateBoard());
        }
    }

    /// <summary>
    /// Waits one fixed step and then checks every frame until Price is nonzero. If no nonzero price
    /// is ever supplied, the board never opens.
    /// </summary>
    IEnumerator SetPriceAndActivateBoard()
    {
        yield return new WaitForFixedUpdate();
        while(Price == 0)
        {
            yield return null;
        }
        PriceText.text = Price.ToString();
        ActivateBoard();
    }

    /// <summary>
    /// Turning off the EventSystem and the menu camera stops the menu from reacting to input while
    /// the board is open. From then on, clicks are handled only by the raycasts in Update.
    /// </summary>
    public void ActivateBoard()
    {
        menuSounds.PlayBoardSound();

        board.SetActive(true);
        EventSyst.SetActive(false);
        menucam.enabled = false;

        // The price is shown in red when it cannot be afforded; UnlockButton checks the same
        // comparison.
        if (data.Gold < Price)
            PriceText.color = Color.red;
        else
            PriceText.color = Color.white;
    }

    /// <summary>
    /// Resets Price before the first yield, so the next locked pick waits for a fresh SetPrice
    /// call. Menu input comes back 0.17 s after the call, once the board has been hidden.
    /// </summary>
    IEnumerator CloseBoard()
    {
        Price = 0;
        menuSounds.PlayCancelSound();
        yield return new WaitForSeconds(0.07f);
        board.SetActive(false);

        yield return new WaitForSeconds(0.1f);

        EventSyst.SetActive(true);
        menucam.enabled = true;
    }

    /// <summary>
    /// Sends the event to Unity Analytics every time, and to the Facebook SDK only when it is
    /// initialised, with no value to sum. The three send methods below follow the same pattern.
    /// </summary>
    void SendCharacterUnlockEvent(int character, int price)
    {
        var eventName = "Character_unlocked";
        var eventParams = new Dictionary<string, object>() {
            { "Character", character },
            { "Price", price }
        };
        Analytics.CustomEvent(eventName, eventParams);

        if(FB.IsInitialized)
            FB.LogAppEvent(
            eventName,
            null,
            eventParams
            );
    }

    void SendWeaponUnlockEvent(int weapon, int price)
    {
        var eventName = "Weapon_unlocked";
        var eventParams = new Dictionary<string, object>() {
            { "Weapon", weapon },
            { "Price", price }
        };
        Analytics.CustomEvent(eventName, eventParams);

        if (FB.IsInitialized)
            FB.LogAppEvent(
            eventName,
            null,
            eventParams
            );
    }

    void SendCharacterSelected(int character)
    {
        var eventName = "Character_selected";
        var eventParams = new Dictionary<string, object>() {
            { "Character", character }
        };
        Analytics.CustomEvent(eventName, eventParams);

        if (FB.IsInitialized)
            FB.LogAppEvent(
            eventName,
            null,
            eventParams
            );
    }

    void SendWeaponSelected(int weapon)
    {
        var eventName = "Weapon_selected";
        var eventParams = new Dictionary<string, object>() {
            { "Weapon", weapon }
        };
        Analytics.CustomEvent(eventName, eventParams);

        if (FB.IsInitialized)
            FB.LogAppEvent(
            eventName,
            null,
            eventParams
            );
    }

    /// <summary>
    /// Performs the unlock without checking gold: it flips the saved flag, restores the entry's
    /// normal colours and animation, refreshes the unlocked-index lists and saves. UnlockButton
    /// handles the payment.
    /// </summary>
    public void UnlockCharaWeapon(int charaWeapon, int numberInList)
    {
        if (charaWeapon == 0) //chara
        {
            data.CharactersUnlocked[numberInList] = true;
            Characters[numberInList].GetComponent<Button>().interactable = true;
            ChangeButtonColor(Characters[numberInList].GetComponent<Image>(), 0f, 0f);
            ChangeCharaColor(Characters[numberInList], 0f, 0f);
            Characters[numberInList].transform.GetChild(0).GetChild(0).GetComponent<Animator>().enabled = true;
            data.GetNumbChara();
        }
        else if (charaWeapon == 1) //weapon
        {
            data.WeaponUnlocked[numberInList] = true;
            Weapons[numberInList].GetComponent<Button>().interactable = true;
            ChangeButtonColor(Weapons[numberInList].GetComponent<Image>(), 0f, 0f);
            Weapons[numberInList].transform.GetChild(0).GetComponent<SpriteRenderer>().color = Color.white;
            Weapons[numberInList].transform.GetChild(0).GetComponent<Animator>().enabled = true;
        }
        data.GetNumbChara();
        data.Save();
    }

    void UnlockButton(int charaWeapon, int numberInList) //charaWeapon: 0 for chara 1 for weapon
    {
        if (data.Gold >= Price)
        {
            // The gold label is found by tag, and its parent must carry the Animator that has a
            // "Pulse" trigger.
            Text goldText = GameObject.FindGameObjectWithTag("Gold").GetComponent<Text>();
            Animator goldAnimator = GameObject.FindGameObjectWithTag("Gold").transform.parent.GetComponent<Animator>();

            data.SpendGold(Price);
            goldText.text = data.Gold.ToString();
            goldAnimator.SetTrigger("Pulse");

            menuSounds.PlayUnlockSound();

            // The unlock event must be sent before StartCoroutine(CloseBoard()), because
            // CloseBoard sets Price to zero as soon as it starts.
            UnlockCharaWeapon(charaWeapon, numberInList);
            if (charaWeapon == 0)
                SendCharacterUnlockEvent(numberInList, Price);
            else
                SendWeaponUnlockEvent(numberInList, Price);
            // Turning the stars object off and on again re-enables it even if it is already
            // active.
            stars.SetActive(false);
            stars.SetActive(true);
            StartCoroutine(CloseBoard());            
        }
        else
        {
            // When gold is short, the board stays open and only an error sound plays.
            menuSounds.PlayWrongButtonSound();
        }
        
    }

    /// <summary>
    /// Handles input on the purchase board only while the board is active, because the EventSystem
    /// is off during that time.
    /// </summary>
    void Update()
    {
        if (board.activeSelf)
        {
            if (Input.GetMouseButtonDown(0))
            {
                // Casts a short ray from the cursor's world position against uiMask. Missing every
                // collider counts as a tap outside the board and closes it.
                RaycastHit2D hit = Physics2D.Raycast(cam.ScreenToWorldPoint(Input.mousePosition), Vector2.right, 0.1f, uiMask);
                if (!hit)
                {
                    StartCoroutine(CloseBoard());
                }
                else if (hit.transform.tag == "Button")
                {
                    button.transform.GetComponent<SpriteRenderer>().sprite = sprtbutton_pressed;
                    pressed = true;
                }
            }
            else if (Input.GetMouseButtonUp(0))
            {
                RaycastHit2D hit = Physics2D.Raycast(cam.ScreenToWorldPoint(Input.mousePosition), Vector2.right, 0.1f, uiMask);
                // An unlock happens only when the press started on a Button-tagged hit and the
                // release also lands on one.
                if (hit && pressed)
                    if (hit.transform.tag == "Button")
                        UnlockButton(charaWeaponNumber, UnlockNumber);
                // The button sprite and the pressed flag are reset on every release, whether or
                // not the unlock happened.
                button.transform.GetComponent<SpriteRenderer>().sprite = sprtbutton;
                pressed = false;
            }
            // Escape closes the board as well, the same way a tap outside it does.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                StartCoroutine(CloseBoard());
            }
        }
    }
}
