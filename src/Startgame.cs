/*
 * Runs the tower-select menu: it opens and closes a difficulty panel, writes the settings for a
 * new run into PlayerPrefs and loads the dungeon scene. StartInfiniteTower is the main path.
 * SetTower and SetNumberOfFloors write the keys, data.Save persists them, CreateMap shows the
 * transition map, and StartTower loads the scene once the transition has played. data and music
 * are only assigned by CoStart after its delay, so SetTower, SetNumberOfFloors and
 * StartInfiniteTower need that delay to have passed. Pressing Escape starts tower 0 when the event
 * system object is active and the settings screen is closed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class Startgame : MonoBehaviour

{

    public GameObject settingsScreen;
    public int tower;
    public GameObject StartBtn;
    public GameObject diff;
    public Button chooseDifbtn;
    public GameObject dots;
    public GameObject gradient;
    public GameObject map;
    public Text best;
    public Text bestDistance;

    public Text AllTimeBest;
    
    public Text flag;
    
    public Text Gold;
    public Text Diamond;

    public Text Flags;
    public SpriteRenderer FlagSprtRdr;
    public List<Sprite> FlagSprite;

    public LayerMask uiMask;
    public SelectCharacter selectchara;

    DataScript data;
    AudioAmbiance music;

    int bestScoreTower;
    int bestScoreFloor;
    int medalMinus;

    GameObject EventSyst;

    private void Start()
    {
        // Looked up once here; Update reads its activeSelf every frame, so the tagged object must
        // exist when Start runs.
        EventSyst = GameObject.FindGameObjectWithTag("EventSystem");
        StartCoroutine(CoStart());
    }

    /// <summary>
    /// Waits briefly so the persistent data and ambiance objects exist before their tags are looked
    /// up; data and music stay null until then.
    /// </summary>
    IEnumerator CoStart()
    {
        yield return new WaitForSeconds(0.07f);
        data = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();
        music = GameObject.FindGameObjectWithTag("AudioAmbiance").GetComponent<AudioAmbiance>();
        // Gold is written once here and is not refreshed anywhere else in this class.
        Gold.text = data.Gold.ToString();
    }

    public void Close()
    {
        StartCoroutine(CoClose());
    }

    /// <summary>
    /// Hides the panel at once, but turns the button, its collider and SelectTower back on only
    /// after 0.1 s, so the button stays unclickable for that time.
    /// </summary>
    IEnumerator CoClose()
    {
        gradient.SetActive(false);
        diff.SetActive(false);
        yield return new WaitForSeconds(0.1f);
        chooseDifbtn.interactable = true;
        chooseDifbtn.GetComponent<BoxCollider2D>().enabled = true;
        this.transform.root.GetComponent<SelectTower>().enabled = true;
    }

    /// <summary>
    /// Counterpart of CoClose: the button and its 2D collider are turned off before the panel
    /// opens.
    /// </summary>
    public void ChooseDiff()
    {
        chooseDifbtn.interactable = false;
        chooseDifbtn.GetComponent<BoxCollider2D>().enabled = false;
        gradient.SetActive(true);
        diff.SetActive(true);
        StartCoroutine(CoChoose());
    }

    /// <summary>
    /// SelectTower is off for 0.1 s, then on long enough for MOVECenter to run and for moving to be
    /// cleared, then off again after 0.3 s. It stays off while the panel is open, until CoClose
    /// turns it back on.
    /// </summary>
    IEnumerator CoChoose()
    {
        this.transform.root.GetComponent<SelectTower>().enabled = false;
        yield return new WaitForSeconds(0.1f);
        this.transform.root.GetComponent<SelectTower>().enabled = true;
        this.transform.root.GetComponent<SelectTower>().MOVECenter();
        this.transform.root.GetComponent<SelectTower>().moving = false;
        yield return new WaitForSeconds(0.3f);
        this.transform.root.GetComponent<SelectTower>().enabled = false;
    }
    
    /// <summary>
    /// The parameter hides the tower field. The keys are written and saved before the map appears
    /// and the scene load starts.
    /// </summary>
    public void StartInfiniteTower(int tower)
    {
        SetTower(tower);
        SetNumberOfFloors(1);
        data.Save();
        CreateMap();
            LaunchTower("Infinite_Dungeon");
    }

    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (EventSyst.activeSelf && !settingsScreen.activeSelf)
            {
                StartInfiniteTower(0);
            }
        }
    }

    public void SetExpert(int Difficulty)
    {
        PlayerPrefs.SetInt("Expert", Difficulty);
    }

    public void CreateMap()
    {
        // Overwrites the map field with the first grandchild of the Transition-tagged object, so
        // it depends on that hierarchy.
        map = GameObject.FindGameObjectWithTag("Transition").transform.GetChild(0).GetChild(0).gameObject; map.gameObject.SetActive(true);
    }

    public void LaunchTower(string Tower)
    {
        StartCoroutine(StartTower(Tower));
    }

    public void SetTower(int Tower)
    {
        PlayerPrefs.SetInt("Tower", Tower);
        data.Save();
    }

    /// <summary>
    /// Stores the tower's floor count and resets Health, Level and the run's continue for a new run.
    /// </summary>
    public void SetNumberOfFloors(int numberFloors)
    {
        PlayerPrefs.SetInt("NumberFloors", numberFloors);
        PlayerPrefs.SetInt("Continue", 0);
        PlayerPrefs.SetInt("Health", 0);
        PlayerPrefs.SetInt("Level", 0);
        selectchara.StopShowRandoChara();
        selectchara.StopShowRandoWeapon();
        music.VolDown(0, 0.001f);
        if(PlayerPrefs.GetInt("CharaRandom")>0)
        {
            // Random.Range with ints excludes the upper bound, so the index runs from 0 to
            // Count-1. With an empty list it returns 0, and indexing the list throws.
            PlayerPrefs.SetInt("CharaCount", data.NumbCharaUnlocked[Random.Range(0, data.NumbCharaUnlocked.Count)]);
        }
        if (PlayerPrefs.GetInt("WeaponRandom") > 0)
        {
            PlayerPrefs.SetInt("SwordCount", data.NumbWeaponUnlocked[Random.Range(0, data.NumbWeaponUnlocked.Count)]);
        }
    }

    IEnumerator StartTower(string tower)
    {
        // Polls once per frame while the dots are showing, then shows them again and loads the
        // named scene two seconds later.
        while (dots.activeSelf == true)
        {
            yield return null;
        }
        
        gradient.gameObject.SetActive(true);
        dots.SetActive(true);
        yield return new WaitForSeconds(2);
        SceneManager.LoadScene(tower);
    }
}
