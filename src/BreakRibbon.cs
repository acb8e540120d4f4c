/*
 * A distance ribbon that breaks when the player touches it. It pauses game time briefly, plays a
 * sound, saves medal progress, reports an achievement, then moves the medal toward a spot fixed to
 * the camera and fades the labels before deactivating. PlayerScore marks the player's own best
 * ribbon, which asks MedalTracker to remove it instead of awarding anything. Mini ribbons use
 * MiniMedal and are worth 500 points; full ribbons use Medal and are worth 1000.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BreakRibbon : MonoBehaviour
{
    public bool Mini;
    public bool PlayerScore;
    public int medalNumb;
    public Text PlatinumNumber;
    public Text distance;
    public TextMeshProUGUI MaxDistance;
    public GameObject medal;
    public GameObject ribbon;
    public GameObject ribbonBroken;
    GameObject cam;
    bool done;
    float goThere;
    float HeightFix;
    DataScript data;
    public List<AudioClip> audioClips;
    float soundMultiplier;

    /// <summary>
    /// Sound plays only when the ribbon is between 7 units below and 10 units above the camera's y,
    /// scaled by soundMultiplier.
    /// </summary>
    void PlaySound(AudioSource source, AudioClip sound, float pitch, float volume)
    {
        if (cam != null)
        {
            if (transform.position.y < (cam.transform.position + new Vector3(0, 10, 0)).y)
            {
                if (transform.position.y > (cam.transform.position + new Vector3(0, -7, 0)).y)
                {
                    source.clip = sound;
                    source.volume = volume*soundMultiplier;
                    source.pitch = pitch;
                    source.Play();
                }
            }
        }
    }

    const string GOLD_MEDAL_ACHV_ID = "YOUR_GOLD_MEDAL_ACHIEVEMENT_ID";
    const string SILVER_MEDAL_ACHV_ID= "YOUR_SILVER_MEDAL_ACHIEVEMENT_ID";
    const string BRONZE_MEDAL_ACHV_ID = "YOUR_BRONZE_MEDAL_ACHIEVEMENT_ID";
    void Start()
    {
        float Height = Screen.height;
        float Width = Screen.width;
        // Example: a 1280-high, 800-wide screen gives 1.6, so HeightFix is −0.5; taller ratios
        // keep 0.
        if (Height / Width <= 1.601f)
        {
            HeightFix = -0.5f;
        }
        // Read as an integer pref with a default of 1.
        soundMultiplier = PlayerPrefs.GetInt("VolumeSound", 1);
        cam = GameObject.FindGameObjectWithTag("MainCamera");
        data = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();
        if(medalNumb > 2)
        {
            // Example: medalNumb 4 shows "2" on the platinum label.
            PlatinumNumber.text = (medalNumb - 2).ToString();
        }
        if (!PlayerScore)
        {
            // Example: a ribbon at y 51.5 shows "500m" on the label and on its child label.
            float dist = (transform.position.y - 1.5f)*10;
            distance.text = dist.ToString() + "m";
            distance.transform.GetChild(0).GetComponent<Text>().text = dist.ToString() + "m";
            if (Mini)
            {
                GetComponent<DropLoot>().points = 500;
            }
            else
            {
                GetComponent<DropLoot>().points = 1000;
            }
        }

    }
    private void OnTriggerEnter2D(Collider2D coll)
    {
        // The trigger is ignored once done is set, which happens after the awards in Break.
        if(coll.transform.tag == "Player" && done == false)
        {
            StartCoroutine(Break());
        }
    }

    /// <summary>
    /// Runs only when the local user is signed in. Progress 100 reports the achievement as
    /// complete, and the callback logs the result.
    /// </summary>
    void ReportAchievements(string achievementName)
    {
        if (Social.localUser.authenticated)
        {
            Social.ReportProgress(achievementName, 100.0, (bool result) =>
            {
                Debug.Log(result ? "Reported achievement" : "Failed to report achievement");
            });
        }
    }


    IEnumerator Break()
    {
        goThere = 3.99f + HeightFix;
        // Game time stops for 0.1 real seconds, which is why the realtime wait is used.
        Time.timeScale = 0;
        yield return new WaitForSecondsRealtime(0.1f);
        Time.timeScale = 1;
        PlaySound(GetComponent<AudioSource>(), audioClips[0], 1, 0.3f);
        if (PlayerScore == false)
        {

            if (Mini)
            {
                GetComponent<DropLoot>().RibbonPoints();
                // Stored value is medalNumb + 1 and is only raised. Example: medalNumb 1 with a
                // saved value of 1 gives 2, and the tracker's slider is refreshed.
                if (medalNumb + 1 > data.MiniMedal)
                {

                    data.MiniMedal = medalNumb + 1;
                    GameObject.FindGameObjectWithTag("MedalTracker").GetComponent<MedalTracker>().SetSliderMedal();

                }
            }
            else
            {
                GetComponent<DropLoot>().RibbonPoints();
                if (medalNumb + 1 > data.Medal)
                {

                    data.Medal = medalNumb + 1;
                    GameObject.FindGameObjectWithTag("MedalTracker").GetComponent<MedalTracker>().SetSliderMedal();

                }
            }
        }
        else if (PlayerScore == true)
        {
            GameObject.FindGameObjectWithTag("MedalTracker").GetComponent<MedalTracker>().RemoveBest();
        }
        // Full ribbons with medal numbers 0, 1 and 2 report bronze, silver and gold. Gold also
        // unlocks weapon index 38 once and writes the weapon prefs.
        if (Mini == false)
        {
            if(medalNumb == 0)
            {
                ReportAchievements(BRONZE_MEDAL_ACHV_ID);
            }
            else if(medalNumb == 1)
            {
                ReportAchievements(SILVER_MEDAL_ACHV_ID);
            }
            else if(medalNumb == 2)
            {
                ReportAchievements(GOLD_MEDAL_ACHV_ID);
                if(data.WeaponUnlocked[38] == false)
                {
                    data.WeaponUnlocked[38] = true;
                    PlayerPrefs.SetInt("WeaponRandom", 0);
                    PlayerPrefs.SetInt("SwordCount", 38);
                }
            }
        }
        done = true;
        cam.GetComponent<CamFollow>().StartScreenShake(0.15f, 0.15f);
        // Once reparented to the camera, the medal is moved by FixedUpdate toward local (0,
        // goThere, 1).
        medal.transform.parent = cam.transform;
        ribbon.SetActive(false);
        ribbonBroken.SetActive(true);
        if(PlayerScore == true)
        {
            yield return new WaitForSeconds(1);
        }
        else
        {
            yield return new WaitForSeconds(3);
        }
        // After 1 s for the player's ribbon or 3 s otherwise, the target rises to 7 + HeightFix,
        // and the objects hide 1 s later.
        goThere = 7f + HeightFix;
        PlaySound(GetComponent<AudioSource>(), audioClips[1], 1, 2);
        yield return new WaitForSeconds(1);
        medal.SetActive(false);
        transform.gameObject.SetActive(false);
    }
    /// <summary>
    /// Each physics step covers 10% of the remaining distance to the target and scale 0.3, and
    /// lowers label alpha by 0.1, so the labels fade out within about ten steps.
    /// </summary>
    private void FixedUpdate()
    {
        if(done == true)
        {
            medal.transform.localPosition = Vector3.Lerp(medal.transform.localPosition, new Vector3(0, goThere, 1f), 0.1f);
            medal.transform.localScale = Vector3.Lerp(medal.transform.localScale, new Vector3(0.3f, 0.3f, 0), 0.1f);
            distance.color -= new Color(0,0,0,0.1f);
            distance.transform.GetChild(0).GetComponent<Text>().color -= new Color(0, 0, 0, 0.1f);
            if (PlayerScore == true)
            {
                MaxDistance.color -= new Color(0, 0, 0, 0.1f);
                MaxDistance.transform.GetChild(0).GetComponent<TextMeshProUGUI>().color -= new Color(0, 0, 0, 0.1f);
            }
        }
    }
}
