/*
 * Runs the character and weapon pickers of the menu, storing the current picks in PlayerPrefs
 * under "CharaCount", "SwordCount", "CharaRandom" and "WeaponRandom". Start finds shared scene
 * objects by tag, then CoStart dims locked entries and marks the current pick, while OnEnable
 * refreshes the "affordable" badges and restarts the random cycling. Each entry button either
 * selects an unlocked item through ChangeGear, buys it with gold, unlocks a quest item whose badge
 * is lit, or opens a quest board. Update slides the shared panel toward `destination` and turns
 * horizontal touch drags into page steps through MoveSide.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Analytics;

/// <summary>
/// Entry children are addressed by index: for a character, child 0/0 holds the animated figure,
/// child 1 the badge and child 2 an overlay hidden once unlocked; for a weapon, child 0 holds the
/// sprite and animator, child 2 the badge and child 3 the overlay; each random button's child 1
/// shows while random mode is on.
/// </summary>
public class SelectCharacterLevel : MonoBehaviour
{
    public List<CheckQuest> checkQuestScripts;
    /// <summary>
    /// Indexed like Characters: a positive price is paid in gold, a negative one marks a quest
    /// unlock, and zero makes a locked entry play only the wrong-button sound.
    /// </summary>
    public List<int> characterPrice;
    /// <summary>
    /// Indexed like Weapons, with the same sign rules as characterPrice.
    /// </summary>
    public List<int> weaponPrice;

    public GameObject boardPrefab;
    public GameObject notifChara;
    public GameObject notifWeapon;
    public GameObject unlockExplosion;
    public RuntimeAnimatorController unlockAnimator;
    /// <summary>
    /// The quest board is created on first use and then only toggled, so one instance is reused.
    /// </summary>
    GameObject board;

    public GameObject panelToMove;
    /// <summary>
    /// Target local position of the panel; x moves in steps of 4.7 and z stays at 1000.
    /// </summary>
    Vector3 destination = new Vector3(0, 0, 1000);
    /// <summary>
    /// Second stored position, swapped with `destination` by SwitchDestination.
    /// </summary>
    Vector3 switchDest = new Vector3(0, 0, 1000);

    /// <summary>
    /// Scales the drag dead zone up and the drag offset down on denser screens.
    /// </summary>
    float DPImultiplier = 1.5f;
    /// <summary>
    /// True while a finger is down, which stops Update easing the panel so it can follow the
    /// finger.
    /// </summary>
    bool moving;
    /// <summary>
    /// Touch scratch values: start point, drag offset, release x and start time of the current
    /// touch.
    /// </summary>
    float posStartX, posStartY, pos, posEnd, timestart;

    /// <summary>
    /// Scratch outputs of Color.RGBToHSV, overwritten by every recolor call.
    /// </summary>
    public float hue, sat, value;

    public List<GameObject> Characters;
    public GameObject randomCharaBtn;

    public List<GameObject> Weapons;
    public GameObject randomWeaponBtn;

    public Sprite sprtbutton;
    public Sprite sprtbutton_pressed;
    bool pressed = false;
    public LayerMask uiMask;

    DataScript data;
    ChangeGear Gear;
    Camera cam;
    MenuCamera menucam;
    GameObject EventSyst;
    public int charaWeaponNumber, UnlockNumber;
    /// <summary>
    /// Index 0 is the character border and index 1 the weapon border; each is hidden while its
    /// random mode is on.
    /// </summary>
    public List<GameObject> selectionBorder;
    public List<GameObject> SpriteList;
    MenuSounds menuSounds;
    /// <summary>
    /// `first` makes checkForNotif hide transform child 2 only once; UnlockSoundIsPlaying tells the
    /// select handlers to skip the click sound because an unlock sound is already playing.
    /// </summary>
    bool first, UnlockSoundIsPlaying;
    /// <summary>
    /// Canvases given the main camera as worldCamera in CoStart.
    /// </summary>
    public List<Canvas> setCam;

    /// <summary>
    /// Assigned in Start, so it stays null until this component has started.
    /// </summary>
    public static SelectCharacterLevel Instance;

    private void Start()
    {
        Instance = this;
        // Screens are scaled against 150 dpi. For example, a 300 dpi screen gives a multiplier of
        // 2, which doubles the drag dead zone and halves the drag offset. A device that reports no
        // dpi (0) keeps 1.5.
        if (Screen.dpi > 0)
            DPImultiplier = Screen.dpi / 150;
        // Each of these tags must exist in the scene, or GetComponent is called on null and
        // throws.
        menuSounds = GameObject.FindGameObjectWithTag("MenuSounds").GetComponent<MenuSounds>();

        cam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        menucam = cam.GetComponent<MenuCamera>();
        EventSyst = GameObject.FindGameObjectWithTag("EventSystem");

        // The rest of the setup runs a short moment later in CoStart.
        StartCoroutine(CoStart());
    }
    /// <summary>
    /// Snaps the panel home only when the target is right of home, which MoveSide allows only at x
    /// = 4.7; other targets are left to the easing in Update.
    /// </summary>
    public void ResetPos()
    {
        if (destination.x > 0)
        {
            destination = new Vector3(0, 0, 1000);
            panelToMove.transform.localPosition = destination;
        }
    }
    void OnEnable()
    {
        // OnEnable runs before Start, so `data` is fetched here; CoStart then relies on it.
        if (data == null)
        {
            data = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();
        }

        ActivateNotif();

        // Restarts the one-second cycling when random mode was left on, so the preview keeps
        // changing after the menu is reopened.
        if (PlayerPrefs.GetInt("WeaponRandom") > 0)
        {
            // Stopping by name first keeps a single chain, since each chain restarts itself and
            // only coroutines started by name can be stopped by name.
            StopCoroutine("ShowRandoWeapon");
            StartCoroutine("ShowRandoWeapon");
        }
        if (PlayerPrefs.GetInt("CharaRandom") > 0)
        {
            StopCoroutine("ShowRandoChara");
            StartCoroutine("ShowRandoChara");
        }
    }
    /// <summary>
    /// Lights a badge on each gold-priced entry that is still locked and affordable and clears it
    /// on the other gold-priced ones. Quest entries (price zero or below) keep their badge as it
    /// is. Example: with 120 gold, a locked character priced 100 gets its badge and one priced 150
    /// loses it.
    /// </summary>
    void ActivateNotif()
    {
        for (int i = 0; i < Characters.Count; i++) // turn on notif for characters
        {
            if (characterPrice[i] > 0 && characterPrice[i] <= data.Gold && !data.CharactersUnlocked[i])
            {
                Characters[i].transform.GetChild(1).gameObject.SetActive(true);
            }
            else if (characterPrice[i] > 0)
            {
                Characters[i].transform.GetChild(1).gameObject.SetActive(false);
            }
        }
        for (int i = 0; i < Weapons.Count; i++) // turn on notif for weapons
        {
            if (weaponPrice[i] > 0 && weaponPrice[i] <= data.Gold && !data.WeaponUnlocked[i])
            {
                Weapons[i].transform.GetChild(2).gameObject.SetActive(true);
            }
            else if (weaponPrice[i] > 0)
            {
                Weapons[i].transform.GetChild(2).gameObject.SetActive(false);
            }
        }
        // The summary badges are read from the entry badges in the following coroutine.
        StartCoroutine(checkForNotif());
    }
    IEnumerator checkForNotif()
    {
        // Reads the badges one physics step later, after the SetActive calls above have been made.
        yield return new WaitForFixedUpdate();
        notifChara.SetActive(CheckLocalNotif(Characters, 1));
        notifWeapon.SetActive(CheckLocalNotif(Weapons, 2));
        // Runs only on the first call after this component is created.
        if (!first)
        {
            transform.GetChild(2).gameObject.SetActive(false);
            first = true;
        }
    }
    /// <summary>
    /// Returns true as soon as any entry in the list has its child at index `child` active; an
    /// empty list gives false.
    /// </summary>
    bool CheckLocalNotif(List<GameObject> list, int child)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].transform.GetChild(child).gameObject.activeSelf)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Places `button` on the next free slot of a three-column grid laid out after the active
    /// entries. Example: with 4 active entries, x = -2.1 + 1 * 2.1 = 0 and y = -1 * 2 + 1.2 = -0.8,
    /// the second slot of the second row.
    /// </summary>
    void GetSecretButtonPos(List<GameObject> list, GameObject button)
    {
        float amountActive = 0;
        foreach (var item in list)
        {
            if (item.activeSelf)
            {
                amountActive++;
            }
        }
        button.transform.localPosition = new Vector3(-2.1f + amountActive % 3 * 2.1f, -Mathf.Floor(amountActive / 3) * 2 + 1.2f, 1); 
        print(amountActive % 3);
    }

    /// <summary>
    /// Runs 0.07 s after Start and needs `data` from OnEnable and both saved indices to be inside
    /// the entry lists.
    /// </summary>
    IEnumerator CoStart()
    {
        yield return new WaitForSeconds(0.07f);
        // Each canvas in setCam renders through the main camera.
        for (int i = 0; i < setCam.Count; i++)
        {
            setCam[i].worldCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        }
        // Fetched here, 0.07 s in, before the first Gear call of the cycling coroutines, which
        // comes only after their one-second lead-in.
        Gear = GetComponent<ChangeGear>();
        data.GetNumbChara();

        // Locked entries are dimmed (button saturation -0.2 and value -0.8, figure -2 and -2) with
        // their animation stopped; unlocked ones get their overlay hidden.
        for (int i = 0; i < Characters.Count; i++)
        {
            if (!data.CharactersUnlocked[i])
            {
                ChangeButtonColor(Characters[i].GetComponent<Image>(), -0.2f, -0.8f);
                ChangeCharaColor(Characters[i], -2, -2);
                Characters[i].transform.GetChild(0).GetChild(0).GetComponent<Animator>().enabled = false;
            }
            else
            {
                Characters[i].transform.GetChild(2).gameObject.SetActive(false);
            }
        }
        // With random mode on, the random button carries the pressed style and the border is
        // hidden; otherwise the saved pick is styled as pressed and the border is moved onto it.
        if (PlayerPrefs.GetInt("CharaRandom") > 0)
        {
            randomCharaBtn.GetComponent<Button>().interactable = false;
            ChangeButtonColor(randomCharaBtn.GetComponent<Image>(), 0.1f, -0.3f);
            ChangeCharaColor(randomCharaBtn, 0, 0);
            selectionBorder[0].SetActive(false);
            randomCharaBtn.transform.GetChild(1).gameObject.SetActive(true);
        }
        else
        {
            // Pressed style: not interactable, button saturation +0.1 and value -0.3, figure at
            // its base colors.
            Characters[PlayerPrefs.GetInt("CharaCount")].GetComponent<Button>().interactable = false;
            ChangeButtonColor(Characters[PlayerPrefs.GetInt("CharaCount")].GetComponent<Image>(), 0.1f, -0.3f);
            ChangeCharaColor(Characters[PlayerPrefs.GetInt("CharaCount")], 0, 0);
            selectionBorder[0].transform.position = Characters[PlayerPrefs.GetInt("CharaCount")].transform.position;
        }

        // Same pass for weapons, whose figure is a single sprite on child 0.
        for (int i = 0; i < Weapons.Count; i++) // start for weapon
        {
            if (!data.WeaponUnlocked[i])
            {
                ChangeButtonColor(Weapons[i].GetComponent<Image>(), -0.2f, -0.8f);
                GameObject weaponObj = Weapons[i].transform.GetChild(0).gameObject;

                // A locked weapon's sprite is drawn pure black.
                weaponObj.GetComponent<SpriteRenderer>().color = new Color(0, 0, 0);
                weaponObj.GetComponent<Animator>().enabled = false;
            }
            else
            {
                Weapons[i].transform.GetChild(3).gameObject.SetActive(false);
            }
        }
        // Same choice between the random button and the saved pick, using SwordCount.
        if (PlayerPrefs.GetInt("WeaponRandom") > 0)
        {
            randomWeaponBtn.GetComponent<Button>().interactable = false;
            ChangeButtonColor(randomWeaponBtn.GetComponent<Image>(), 0.1f, -0.3f);
            ChangeCharaColor(randomWeaponBtn, 0, 0);
            selectionBorder[1].SetActive(false);
            randomWeaponBtn.transform.GetChild(1).gameObject.SetActive(true);
        }
        else
        {
            // The saved weapon pick gets its sprite back to white.
            Weapons[PlayerPrefs.GetInt("SwordCount")].GetComponent<Button>().interactable = false;
            ChangeButtonColor(Weapons[PlayerPrefs.GetInt("SwordCount")].GetComponent<Image>(), 0.1f, -0.3f);
            Weapons[PlayerPrefs.GetInt("SwordCount")].transform.GetChild(0).GetComponent<SpriteRenderer>().color = new Color(1, 1, 1);
            selectionBorder[1].transform.position = Weapons[PlayerPrefs.GetInt("SwordCount")].transform.position;
        }
    }

    /// <summary>
    /// Recolors every sprite of an entry's figure as an HSV shift from its StartingColor base, so
    /// repeated calls never stack. (0, 0) restores the base colors and (-2, -2) pushes saturation
    /// and value far below them. Each recolored object needs both StartingColor and SpriteRenderer.
    /// </summary>
    public void ChangeCharaColor(GameObject chara, float satChange, float valueChange)
    {
        // The figure root sits three levels down: child 0 / child 0 / child 0.
        chara = chara.transform.GetChild(0).GetChild(0).GetChild(0).gameObject;
        // A Flash component supplies its own list of sprites; without one, the root, its children
        // and their children are recolored.
        if (chara.GetComponent<Flash>() != null)
        {
            SpriteList = chara.GetComponent<Flash>().Sprites;
            for (int i = 0; i < SpriteList.Count; i++)
            {
                // HSVToRGB gives an opaque color, so the next assignment puts back the alpha of
                // the base color.
                Color.RGBToHSV(SpriteList[i].GetComponent<StartingColor>().baseColor, out hue, out sat, out value);
                // Each sprite's color is rebuilt from its own base, so repeated calls do not
                // stack.
                SpriteList[i].GetComponent<SpriteRenderer>().color = Color.HSVToRGB(hue, sat + satChange, value + valueChange);
                SpriteList[i].GetComponent<SpriteRenderer>().color = new Color(SpriteList[i].GetComponent<SpriteRenderer>().color.r,
                    SpriteList[i].GetComponent<SpriteRenderer>().color.g, SpriteList[i].GetComponent<SpriteRenderer>().color.b,
                    SpriteList[i].GetComponent<StartingColor>().baseColor.a);
            }
        }
        else
        {
            Color.RGBToHSV(chara.GetComponent<StartingColor>().baseColor, out hue, out sat, out value);
            chara.GetComponent<SpriteRenderer>().color = Color.HSVToRGB(hue, sat + satChange, value + valueChange);
            chara.GetComponent<SpriteRenderer>().color = new Color(chara.GetComponent<SpriteRenderer>().color.r,
                    chara.GetComponent<SpriteRenderer>().color.g, chara.GetComponent<SpriteRenderer>().color.b,
                    chara.GetComponent<StartingColor>().baseColor.a);
            // Children are recolored only when they carry a SpriteRenderer.
            for (int i = 0; i < chara.transform.childCount; i++)
            {
                if(chara.transform.GetChild(i).GetComponent<SpriteRenderer>() != null)
                {
                    Color.RGBToHSV(chara.transform.GetChild(i).GetComponent<StartingColor>().baseColor, out hue, out sat, out value);
                    chara.transform.GetChild(i).GetComponent<SpriteRenderer>().color = Color.HSVToRGB(hue, sat + satChange, value + valueChange);
                    chara.transform.GetChild(i).GetComponent<SpriteRenderer>().color = new Color(chara.transform.GetChild(i).GetComponent<SpriteRenderer>().color.r,
                        chara.transform.GetChild(i).GetComponent<SpriteRenderer>().color.g, chara.transform.GetChild(i).GetComponent<SpriteRenderer>().color.b,
                        chara.transform.GetChild(i).GetComponent<StartingColor>().baseColor.a);
                }
                // Grandchildren are recolored without that check, so each one needs both
                // components.
                for(int j = 0; j < chara.transform.GetChild(i).childCount; j++)
                {
                    Color.RGBToHSV(chara.transform.GetChild(i).GetChild(j).GetComponent<StartingColor>().baseColor, out hue, out sat, out value);
                    chara.transform.GetChild(i).GetChild(j).GetComponent<SpriteRenderer>().color = Color.HSVToRGB(hue, sat + satChange, value + valueChange);
                    chara.transform.GetChild(i).GetChild(j).GetComponent<SpriteRenderer>().color = new Color(chara.transform.GetChild(i).GetChild(j).GetComponent<SpriteRenderer>().color.r,
                        chara.transform.GetChild(i).GetChild(j).GetComponent<SpriteRenderer>().color.g, chara.transform.GetChild(i).GetChild(j).GetComponent<SpriteRenderer>().color.b,
                        chara.transform.GetChild(i).GetChild(j).GetComponent<StartingColor>().baseColor.a);
                }
            }
        }
    }

    /// <summary>
    /// Same HSV shift for a UI Image, read from StartingColor on the same object and keeping the
    /// base alpha.
    /// </summary>
    void ChangeButtonColor(Image buttonImage, float satChange, float valueChange)
    {
        Color.RGBToHSV(buttonImage.GetComponent<StartingColor>().baseColor, out hue, out sat, out value);
        buttonImage.GetComponent<Image>().color = Color.HSVToRGB(hue, sat + satChange, value + valueChange);
        buttonImage.GetComponent<Image>().color = new Color(buttonImage.GetComponent<Image>().color.r, 
                    buttonImage.GetComponent<Image>().color.g, buttonImage.GetComponent<Image>().color.b,
                    buttonImage.GetComponent<StartingColor>().baseColor.a);
    }
    /// <summary>
    /// 0 turns on random characters and 1 random weapons; other values do nothing.
    /// </summary>
    public void RandomCharaWeapon(int charaWeapon)
    {
        if (charaWeapon == 0)
        {
            menuSounds.PlayButtonSound();
            // The flag is stored before styling, so OnEnable and CoStart restore random mode
            // later.
            PlayerPrefs.SetInt("CharaRandom", 1); // turns chara randomly each second

            // The previous pick is made clickable again and returns to its base colors.
            Characters[PlayerPrefs.GetInt("CharaCount")].GetComponent<Button>().interactable = true;
            ChangeButtonColor(Characters[PlayerPrefs.GetInt("CharaCount")].GetComponent<Image>(), 0, 0);
            ChangeCharaColor(Characters[PlayerPrefs.GetInt("CharaCount")], 0, 0);

            randomCharaBtn.GetComponent<Button>().interactable = false;
            ChangeButtonColor(randomCharaBtn.GetComponent<Image>(), 0.1f, -0.3f);
            ChangeCharaColor(randomCharaBtn, 0, 0);
            // Started by name so StopShowRandoChara and the select handlers can stop it.
            StartCoroutine("ShowRandoChara");
            randomCharaBtn.transform.GetChild(1).gameObject.SetActive(true);
            selectionBorder[0].SetActive(false);
        }
        else if (charaWeapon == 1)
        {
            menuSounds.PlayButtonSound();
            PlayerPrefs.SetInt("WeaponRandom", 1); // turns weapon randomly each second

            Weapons[PlayerPrefs.GetInt("SwordCount")].GetComponent<Button>().interactable = true;
            ChangeButtonColor(Weapons[PlayerPrefs.GetInt("SwordCount")].GetComponent<Image>(), 0, 0);
            Weapons[PlayerPrefs.GetInt("SwordCount")].transform.GetChild(0).GetComponent<SpriteRenderer>().color = Color.white;

            randomWeaponBtn.GetComponent<Button>().interactable = false;
            ChangeButtonColor(randomWeaponBtn.GetComponent<Image>(), 0.1f, -0.3f);
            ChangeCharaColor(randomWeaponBtn, 0, 0);

            StartCoroutine("ShowRandoWeapon");
            randomWeaponBtn.transform.GetChild(1).gameObject.SetActive(true);
            selectionBorder[1].SetActive(false);
        }
    }

    /// <summary>
    /// Stops the character cycling chain by name; the CharaRandom flag is left unchanged.
    /// </summary>
    public void StopShowRandoChara()
    {
        StopCoroutine("ShowRandoChara");
    }

    /// <summary>
    /// Stops the weapon cycling chain by name; the WeaponRandom flag is left unchanged.
    /// </summary>
    public void StopShowRandoWeapon()
    {
        StopCoroutine("ShowRandoWeapon");
    }

    /// <summary>
    /// Shows each unlocked character in turn for one second, then starts a new chain. Example: with
    /// three unlocked, the first appears after 1 s, the third stays 2 s because the new chain waits
    /// 1 s more. With an empty list it only waits and restarts.
    /// </summary>
    IEnumerator ShowRandoChara()
    {
        yield return new WaitForSeconds(1);
        for (int i = 0; i < data.NumbCharaUnlocked.Count; i++)
        {
            Gear.SetChara(data.NumbCharaUnlocked[i]);
            yield return new WaitForSeconds(1);
        }
        // Restarting by name keeps the chain stoppable with StopCoroutine("ShowRandoChara").
        StartCoroutine("ShowRandoChara");
    }
    /// <summary>
    /// Same cycle over the unlocked weapons through Gear.SetSword.
    /// </summary>
    IEnumerator ShowRandoWeapon()
    {
        yield return new WaitForSeconds(1);
        for (int i = 0; i < data.NumbWeaponUnlocked.Count; i++)
        {
            Gear.SetSword(data.NumbWeaponUnlocked[i]);
            yield return new WaitForSeconds(1);
        }
        StartCoroutine("ShowRandoWeapon");
    }

    /// <summary>
    /// Handles a tap on character x, or a call from CoUnlockCharaWeapon right after unlocking it.
    /// </summary>
    public void CharacterButton(int x)
    {
        if (data.CharactersUnlocked[x])
        {
            // After an unlock only the unlock sound is heard, and the flag is cleared for the next
            // tap.
            if (!UnlockSoundIsPlaying)
            {
                menuSounds.PlayButtonSound();
            }
            UnlockSoundIsPlaying = false;
            PlayerPrefs.SetInt("CharaRandom", 0);
            StopCoroutine("ShowRandoChara");

            randomCharaBtn.GetComponent<Button>().interactable = true;
            ChangeButtonColor(randomCharaBtn.GetComponent<Image>(), 0, 0);

            // Read before Gear.SetChara, CharaCount gives the entry that loses the pressed style;
            // read after it, it gives the entry that gets it.
            Characters[PlayerPrefs.GetInt("CharaCount")].GetComponent<Button>().interactable = true;
            ChangeButtonColor(Characters[PlayerPrefs.GetInt("CharaCount")].GetComponent<Image>(), 0, 0);
            ChangeCharaColor(Characters[PlayerPrefs.GetInt("CharaCount")], 0, 0);

            // Gear.SetChara is expected to update CharaCount, since the lines below read it again.
            Gear.SetChara(x);

            Characters[PlayerPrefs.GetInt("CharaCount")].GetComponent<Button>().interactable = false;
            Characters[PlayerPrefs.GetInt("CharaCount")].GetComponent<Image>().color = new Color(0.7f, 0.7f, 0.7f);
            ChangeButtonColor(Characters[PlayerPrefs.GetInt("CharaCount")].GetComponent<Image>(), 0.1f, -0.3f);
            ChangeCharaColor(Characters[PlayerPrefs.GetInt("CharaCount")], 0, 0);
            selectionBorder[0].SetActive(true);
            randomCharaBtn.transform.GetChild(1).gameObject.SetActive(false);
            selectionBorder[0].transform.position = Characters[PlayerPrefs.GetInt("CharaCount")].transform.position;

            OpenSelectScreen.changeChara = true;
        }
        else if (characterPrice[x] > 0 && characterPrice[x] <= data.Gold)
        {
            // Gold path: pay, unlock, refresh the badges, then rewrite the Gold text.
            data.SpendGold(characterPrice[x]);
            UnlockCharaWeapon(0, x);
            ActivateNotif();
            Text gold = GameObject.FindGameObjectWithTag("Gold").GetComponent<Text>();
            gold.text = data.Gold + "";
        }
        else if (characterPrice[x] < 0 && Characters[x].transform.GetChild(1).gameObject.activeSelf)
        {
            // Quest path: a negative price with a lit badge unlocks without spending gold.
            UnlockCharaWeapon(0, x);
            ActivateNotif();
        }
        else if (characterPrice[x] < 0)
        {
            // Quest not done: the board shows its progress.
            StartCoroutine(setBoard(0, x));
            menuSounds.PlayBoardSound();
        }
        else
        {
            // Reached when a gold item is too expensive or a locked item has price 0.
            menuSounds.PlayWrongButtonSound();
        }
    }

    /// <summary>
    /// Shows the quest board for character (0) or weapon (1) `numberInList`, built from that
    /// entry's CheckQuest.
    /// </summary>
    IEnumerator setBoard(int charaWeapon, int numberInList)
    {
        yield return new WaitForSeconds(0.07f);
        // Created as a child of the main camera, then placed at local z 100.
        if (board == null)
        {
            board = Instantiate(boardPrefab, new Vector3(0, 0, 100), Quaternion.identity, GameObject.FindGameObjectWithTag("MainCamera").transform);
            board.transform.localPosition = new Vector3(0, 0, 100);
        }
        else
        {
            board.SetActive(true);
        }
        // With the EventSystem off, UI taps do nothing until Update closes the board on the next
        // mouse-button release.
        EventSyst.SetActive(false); // for level select
        
        if (charaWeapon == 0) // if unlock chara panel
        {
            CheckQuest quest = Characters[numberInList].GetComponent<CheckQuest>(); // check quest script on chara

            // Goal -1 hides the progress bar (child 0) and the count text (child 2); the quest
            // text (child 1) is always set.
            if (quest.Goal == -1) // if goal is -1 we know the quest doesnt require it
            {
                board.transform.GetChild(0).GetChild(0).gameObject.SetActive(false);
                board.transform.GetChild(0).GetChild(2).gameObject.SetActive(false);
            }
            else
            {
                board.transform.GetChild(0).GetChild(2).GetComponent<Text>().text = quest.questValue + "/" + quest.Goal; // display quest's progress
                // The float casts avoid integer division. Example: 3 of 10 gives "3/10" and a fill
                // of 0.3, where int division would give 0.
                board.transform.GetChild(0).GetChild(0).GetComponent<Image>().fillAmount = (float)quest.questValue / (float)quest.Goal;
                board.transform.GetChild(0).GetChild(0).gameObject.SetActive(true);
                board.transform.GetChild(0).GetChild(2).gameObject.SetActive(true);
            }

            board.transform.GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>().text = quest.questString; // quest text
        }
        else if (charaWeapon == 1) // if unlocking weapon panel
        {
            CheckQuest quest = Weapons[numberInList].GetComponent<CheckQuest>(); // check quest script from weapon

            if (quest.Goal == -1) // if goal is -1
            {
                board.transform.GetChild(0).GetChild(0).gameObject.SetActive(false);
                board.transform.GetChild(0).GetChild(2).gameObject.SetActive(false);
            }
            else
            {
                board.transform.GetChild(0).GetChild(2).GetComponent<Text>().text = quest.questValue + "/" + quest.Goal; // display quest's progress
                board.transform.GetChild(0).GetChild(0).GetComponent<Image>().fillAmount = (float)quest.questValue / (float)quest.Goal;
                board.transform.GetChild(0).GetChild(0).gameObject.SetActive(true);
                board.transform.GetChild(0).GetChild(2).gameObject.SetActive(true);
            }

            board.transform.GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>().text = quest.questString;
        }
    }

    /// <summary>
    /// Weapon version of CharacterButton, with the same branch order; it also logs a selection
    /// event.
    /// </summary>
    public void WeaponButton(int x)
    {
        if (data.WeaponUnlocked[x])
        {
            if (!UnlockSoundIsPlaying)
            {
                menuSounds.PlayButtonSound();
            }
            UnlockSoundIsPlaying = false;
            PlayerPrefs.SetInt("WeaponRandom", 0);
            // The selection is logged before the styling, with the tapped index.
            SendWeaponSelected(x);
            StopCoroutine("ShowRandoWeapon");

            randomWeaponBtn.GetComponent<Button>().interactable = true;
            ChangeButtonColor(randomWeaponBtn.GetComponent<Image>(), 0, 0);
            ChangeCharaColor(randomWeaponBtn, 0, 0);

            // Read before Gear.SetSword, SwordCount gives the weapon that loses the pressed style.
            Weapons[PlayerPrefs.GetInt("SwordCount")].GetComponent<Button>().interactable = true;
            ChangeButtonColor(Weapons[PlayerPrefs.GetInt("SwordCount")].GetComponent<Image>(), 0, 0);
            Weapons[PlayerPrefs.GetInt("SwordCount")].transform.GetChild(0).GetComponent<SpriteRenderer>().color = Color.white;

            Gear.SetSword(x);

            Weapons[PlayerPrefs.GetInt("SwordCount")].GetComponent<Button>().interactable = false;
            Weapons[PlayerPrefs.GetInt("SwordCount")].GetComponent<Image>().color = new Color(0.7f, 0.7f, 0.7f);
            ChangeButtonColor(Weapons[PlayerPrefs.GetInt("SwordCount")].GetComponent<Image>(), 0.1f, -0.3f);
            Weapons[PlayerPrefs.GetInt("SwordCount")].transform.GetChild(0).GetComponent<SpriteRenderer>().color = new Color(1, 1, 1);
            selectionBorder[1].SetActive(true);
            randomWeaponBtn.transform.GetChild(1).gameObject.SetActive(false);
            // POSITION OF SELECTED SHADER/BORDER
            selectionBorder[1].transform.position = Weapons[PlayerPrefs.GetInt("SwordCount")].transform.position;

            OpenSelectScreen.changeChara = true;
        }
        else if (weaponPrice[x] > 0 && weaponPrice[x] <= data.Gold)
        {
            data.SpendGold(weaponPrice[x]);
            UnlockCharaWeapon(1, x);
            ActivateNotif();
            Text gold = GameObject.FindGameObjectWithTag("Gold").GetComponent<Text>();
            gold.text = data.Gold + "";
        }
        else if (weaponPrice[x] < 0 && Weapons[x].transform.GetChild(2).gameObject.activeSelf)
        {
            UnlockCharaWeapon(1, x);
            ActivateNotif();
        }
        else if (weaponPrice[x] < 0)
        {
            menuSounds.PlayBoardSound();
            StartCoroutine(setBoard(1, x));
        }
        else
        {
            menuSounds.PlayWrongButtonSound();
        }
    }

    /// <summary>
    /// Logs an unlock to Unity Analytics and, only if the Facebook SDK is initialized, to Facebook
    /// with the same keys.
    /// </summary>
    void SendCharacterUnlockEvent(int character, int price) {

        string eventName = "Character_unlocked";

        Dictionary<string, object> eventValues = new Dictionary<string, object>();
        eventValues.Add("Character", character);
        eventValues.Add("Price", price);

        //sends analytics event
        Analytics.CustomEvent(eventName, eventValues);

        if (Facebook.Unity.FB.IsInitialized) {
            //facebook analytics event
            Facebook.Unity.FB.LogAppEvent(
                "Character_unlocked",
                null,
                new Dictionary<string, object>
                    {
                        {  "Character", character },
                        {  "Price", price }
                    }
            );
        }
    }
    /// <summary>
    /// Weapon counterpart of SendCharacterUnlockEvent.
    /// </summary>
    void SendWeaponUnlockEvent(int weapon, int price)
    {
        string eventName = "Weapon_unlocked";

        Dictionary<string, object> eventValues = new Dictionary<string, object>();
        eventValues.Add("Weapon", weapon);
        eventValues.Add("Price", price);

        //sends analytics event
        Analytics.CustomEvent(eventName, eventValues);

        if (Facebook.Unity.FB.IsInitialized) {
            //facebook analytics event
            Facebook.Unity.FB.LogAppEvent(
                "Weapon_unlocked",
                null,
                new Dictionary<string, object>
                    {
                        {  "Weapon", weapon },
                        {  "Price", price }
                    }
            );
        }
    }
    /// <summary>
    /// Logs a character selection to Unity Analytics and, when initialized, to Facebook.
    /// </summary>
    void SendCharacterSelected(int character)
    {

        string eventName = "Character_selected";

        Dictionary<string, object> eventValues = new Dictionary<string, object>();
        eventValues.Add("Character", character);

        //sends analytics event
        Analytics.CustomEvent(eventName, eventValues);

        if (Facebook.Unity.FB.IsInitialized) {
            //facebook analytics event
            Facebook.Unity.FB.LogAppEvent(
                "Character_selected",
                null,
                new Dictionary<string, object>
                    {
                        {  "Character", character }
                    }
            );
        }
    }
    /// <summary>
    /// Logs a weapon selection, called from WeaponButton.
    /// </summary>
    void SendWeaponSelected(int weapon)
    {
        string eventName = "Weapon_selected";

        Dictionary<string, object> eventValues = new Dictionary<string, object>();
        eventValues.Add("Weapon", weapon);

        //sends analytics event
        Analytics.CustomEvent(eventName, eventValues);

        if (Facebook.Unity.FB.IsInitialized) {
            //facebook analytics event
            Facebook.Unity.FB.LogAppEvent(
                "Weapon_selected",
                null,
                new Dictionary<string, object>
                    {
                        {  "Weapon", weapon }
                    }
            );
        }
    }

    /// <summary>
    /// Runs the unlock as a coroutine so the effect and the selection can be spaced out in time.
    /// </summary>
    public void UnlockCharaWeapon(int charaWeapon, int numberInList)
    {
        StartCoroutine(CoUnlockCharaWeapon(charaWeapon, numberInList));
    }
    IEnumerator CoUnlockCharaWeapon(int charaWeapon, int numberInList)
    {
        // Turned off first, so the SetActive(true) below is a fresh activation even if an earlier
        // unlock is still showing it.
        unlockExplosion.SetActive(false);
        // Makes the select handler, called 0.5 s later, skip its click sound.
        UnlockSoundIsPlaying = true;
        if (charaWeapon == 0)
        {
            menuSounds.PlayUnlockHighSound(0);
            // The unlock is saved before any effect plays.
            data.CharactersUnlocked[numberInList] = true;
            data.Save();

            // The effect is placed 0.1 units below the entry.
            unlockExplosion.transform.position = Characters[numberInList].transform.position - Vector3.up / 10;
            unlockExplosion.SetActive(true);
            // A new Animator runs the unlock animation; the Animator of the figure (child 0/0) is
            // a separate component.
            Characters[numberInList].AddComponent<Animator>().runtimeAnimatorController = unlockAnimator;
            Characters[numberInList].GetComponent<Button>().interactable = true;
            Characters[numberInList].transform.GetChild(2).gameObject.SetActive(false);
            Characters[numberInList].transform.GetChild(1).gameObject.SetActive(false);
            ChangeButtonColor(Characters[numberInList].GetComponent<Image>(), 0, 0);
            ChangeCharaColor(Characters[numberInList], 0, 0);
            Characters[numberInList].transform.GetChild(0).GetChild(0).GetComponent<Animator>().enabled = true;


            // The character branch calls data.GetNumbChara here, before the selection call, and
            // again at the end of the method.
            data.GetNumbChara();
            yield return new WaitForSeconds(0.5f);
            // The entry now counts as unlocked, so the handler takes its select branch and makes
            // the entry the pick.
            CharacterButton(numberInList);
            yield return new WaitForSeconds(0.2f);
            unlockExplosion.SetActive(false);
            // The added Animator stays on the entry but is disabled after 0.7 s in total.
            Characters[numberInList].GetComponent<Animator>().enabled = false;

        }
        else if (charaWeapon == 1)
        {
            menuSounds.PlayUnlockHighSound(1);
            data.WeaponUnlocked[numberInList] = true;
            data.Save();

            unlockExplosion.transform.position = Weapons[numberInList].transform.position - Vector3.up / 10;
            unlockExplosion.SetActive(true);
            Weapons[numberInList].AddComponent<Animator>().runtimeAnimatorController = unlockAnimator;
            Weapons[numberInList].GetComponent<Button>().interactable = true;
            Weapons[numberInList].transform.GetChild(3).gameObject.SetActive(false);
            Weapons[numberInList].transform.GetChild(2).gameObject.SetActive(false);

            ChangeButtonColor(Weapons[numberInList].GetComponent<Image>(), 0, 0);
            Weapons[numberInList].transform.GetChild(0).GetComponent<SpriteRenderer>().color = Color.white;
            Weapons[numberInList].transform.GetChild(0).GetComponent<Animator>().enabled = true;
            yield return new WaitForSeconds(0.5f);
            WeaponButton(numberInList);
            yield return new WaitForSeconds(0.2f);
            unlockExplosion.SetActive(false);
            Weapons[numberInList].GetComponent<Animator>().enabled = false;
        }
        // Runs after either branch, followed by a second save.
        data.GetNumbChara();
        data.Save();
    }

    /// <summary>
    /// Swaps the two stored targets, then snaps home if the new target is right of home. Example:
    /// destination x -4.7 and switchDest 0 become 0 and -4.7, and Update then eases the panel to 0.
    /// </summary>
    public void SwitchDestination()
    {
        Vector3 tempDest = switchDest;
        switchDest = destination;
        destination = tempDest;
        ResetPos();
    }

    /// <summary>
    /// Update closes the board, eases the panel, then reads the first touch.
    /// </summary>
    void Update()
    {
        if(board != null)
        {
            // Any mouse-button release closes the open board and turns UI input back on.
            if (Input.GetMouseButtonUp(0) && board.activeSelf)
            {
                board.SetActive(false);
                EventSyst.SetActive(true);
            }
        }
        if (!moving)
        {
            // Each frame covers 20% of the remaining gap. Example: 4.7 away, the panel is 3.76
            // away after one frame.
            if(panelToMove.transform.localPosition != destination)
                panelToMove.transform.localPosition = Vector3.Lerp(panelToMove.transform.localPosition, destination, 0.2f);
        }

        // Only the first touch is read, while positions come from Input.mousePosition.
        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);

            switch (touch.phase)
            {
                case TouchPhase.Began: // when tapping with one finger
                    // Stops the easing so the panel follows the finger.
                    moving = true;
                    timestart = Time.time;

                    //start position of menu
                    posStartX = Input.mousePosition.x;
                    posStartY = Input.mousePosition.y;

                    break;

                case TouchPhase.Moved:
                    // position of menu when moving with one finger
                    if (Mathf.Abs(Input.mousePosition.x - posStartX) > 2 * DPImultiplier)
                    {
                        // Offset is 1/100 of the horizontal drag in pixels, then divided by
                        // DPImultiplier. Example: 150 px right at 1.5 gives pos -1.5 and a panel
                        // 1.0 right of its target.
                        pos = -(Input.mousePosition.x - posStartX) / 100;
                        panelToMove.transform.localPosition = destination - new Vector3((pos / DPImultiplier), 0, 0);
                        // UI input is off during a drag, so lifting the finger does not press a
                        // button.
                        EventSyst.SetActive(false);
                    }

                    break;

                case TouchPhase.Canceled: // a touch the system cancels ends as a lifted finger does
                case TouchPhase.Ended:
                    // position of end of the same touch to calculate distance or time between touch and letgo
                    posEnd = Input.mousePosition.x;
                    // && binds tighter than ||, so a step needs more than 200 px, or more than 50
                    // px in under 0.7 s, in raw pixels. Example: 600 to 520 in 0.4 s steps with
                    // MoveSide(-1).
                    if (posStartX - posEnd > 200 || posStartX - posEnd > 50 && Time.time - timestart < 0.7f) // swipe right
                    {
                        MoveSide(-1);
                    }
                    else if (posStartX - posEnd < -200 || posStartX - posEnd < -50 && Time.time - timestart < 0.7f) // swipe left
                    {
                        MoveSide(1);
                    }

                    // With `moving` false, Update eases the panel back to `destination` even when
                    // no step was taken.
                    moving = false;
                    EventSyst.SetActive(true);

                    break;
            }
        }
    }

    /// <summary>
    /// Moves the target one step of 4.7 and plays the scroll sound.
    /// </summary>
    void MoveSide(int direction)
    {
        menuSounds.PlayScrollSideSound();
        // The target is moved first and clamped afterward.
        destination += new Vector3(4.7f * direction, 0, 0);
        // The clamp keeps x between 4.7 and -14.099999 (three steps left of home), so the target
        // rests at one of five stops.
        if (destination.x > 4.7f)
        {
            destination = new Vector3(4.7f, 0, 1000);
        }
        else if (destination.x < -14.099999f)
        {
            destination = new Vector3(-14.099999f, 0, 1000);
        }
    }

}
