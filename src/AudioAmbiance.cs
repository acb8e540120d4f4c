/*
 * Keeps one music player alive across scene loads, chooses a looping clip for the current scene
 * and fades the volume with coroutines that restart themselves. Awake keeps only the first
 * instance: it becomes audioScript, is kept between scenes and listens for scene loads, while any
 * later copy is destroyed. Loading SettingsMenu starts music. Each Infinite_Dungeon load raises
 * the level counter on the gameData object and clears switched, which lets StartMusic choose a
 * dungeon track again. Every fade target is multiplied by MusicMultiplier, so a multiplier of 0
 * holds fades at silence.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AudioAmbiance : MonoBehaviour
{
    public float MusicMultiplier;
    public static AudioAmbiance audioScript;
    public List<AudioClip> dungeonMusic;
    public List<AudioClip> MenuMusic;
    public List<AudioClip> Interlude;
    int tower;
    string sceneNow;
    int musicNumb;
    bool switched;
    AudioSource audi;

    // Start is called before the first frame update
    void Start()
    {
        // A saved music volume of exactly 0 zeroes the multiplier, so later VolUp calls end at 0;
        // audi is already set because Awake runs before Start.
        if (PlayerPrefs.GetFloat("VolumeMusic", 1.3f) == 0)
        {
            MusicMultiplier = 0;
            audi.Stop();
        }
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Scenes with any other name cause no action here.
        if (scene.name == "SettingsMenu")
        {
            StartCoroutine(StartMusic(scene));
        }
        else if (scene.name == "Infinite_Dungeon")
        {
            GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>().numberOfLevelLoaded++;
            // Clearing switched lets the next dungeon StartMusic choose the track index again.
            switched = false;
        }
    }

    public void SwitchSong(int song)
    {
        StartCoroutine(CoSwitchSong(song));
    }
    /// <summary>
    /// The fade-down starts first, but volume is forced to 0 straight after it, so that fade ends
    /// on its next step. After 0.7 s the chosen dungeon clip loops from the start and fades up to
    /// 0.1 × MusicMultiplier. tower records the song so StartMusic can compare it with the saved
    /// "Tower" pref.
    /// </summary>
    IEnumerator CoSwitchSong(int song)
    {
        VolDown(0, 0.007f);
        audi.time = 0;
        audi.volume = 0;
        yield return new WaitForSeconds(0.7f);
        audi.clip = dungeonMusic[song];
        audi.loop = true;
        audi.Play();
        tower = song;
        VolUp(0.1f, 0.005f);
    }

    public void StartMusicNow()
    {
        StartCoroutine(StartMusic(SceneManager.GetActiveScene()));
    }
    IEnumerator StartMusic(Scene scene)
    {
        // Music restarts only when the scene name changed, the saved tower differs from the last
        // one played, or the source is silent; otherwise the current track keeps playing.
        if (sceneNow != scene.name || PlayerPrefs.GetInt("Tower") != tower || audi.volume == 0)
        {
            sceneNow = scene.name;
            audi.time = 0;
            audi.volume = 0;
            if (scene.name == "Dungeon" || scene.name == "Infinite_Dungeon")
            {
                // From the fifth counted level on, and only once per load, an index from 0 to 3 is
                // drawn and the counter is reset. Otherwise the first choice after a reset is
                // index 0, and an already switched load keeps the previous musicNumb.
                if (GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>().numberOfLevelLoaded >= 5 && !switched)
                {
                    switched = true;
                    musicNumb = Random.Range(0, 4);
                    GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>().numberOfLevelLoaded = 0;
                    print(musicNumb);
                }
                else if(!switched)
                {
                    musicNumb = 0;
                    switched = true;
                }
                print(musicNumb);
                audi.clip = dungeonMusic[musicNumb];
                audi.loop = true;
                audi.Play();
                // Storing the pref makes the tower test at the top fail next time unless the saved
                // tower changes.
                tower = PlayerPrefs.GetInt("Tower");
            }
            else
            {
                // Menu scenes draw any MenuMusic clip, with the upper bound exclusive.
                audi.clip = MenuMusic[Random.Range(0, MenuMusic.Count)];
                audi.loop = true;
                audi.Play();
            }
            audi.UnPause();
            yield return new WaitForSeconds(0.1f);
            // Volume was set to 0 above, so unless something raised it during the 0.1 s wait, the
            // track is rewound and faded up.
            if (audi.volume == 0)
            {
                audi.time = 0;
                VolUp(0.1f, 0.005f);
            }
        }
    }

    public void VolDown(float target, float speed)
    {
        StartCoroutine(ChangeVolumeDown(target, speed));
    }
    public void VolUp(float target, float speed)
    {
        StartCoroutine(ChangeVolumeUp(target, speed));
    }
    /// <summary>
    /// Each step lowers the volume by speed, waits 0.01 s and starts a new coroutine for the next
    /// step. At or below the target it snaps to target × MusicMultiplier. Example: from 0.1 at
    /// speed 0.007 with multiplier 1, the 15th step goes below 0 and snaps to 0.
    /// </summary>
    IEnumerator ChangeVolumeDown(float target, float speed)
    {
        if(audi.volume > target*MusicMultiplier)
        {
            audi.volume -= speed;
            yield return new WaitForSeconds(0.01f);
        }
        else
        {
            audi.volume = target*MusicMultiplier;
            yield break;
        }
        StartCoroutine(ChangeVolumeDown(target, speed));
    }
    /// <summary>
    /// Works like the fade-down but waits one physics step per step. From 0 to 0.1 at speed 0.005
    /// with multiplier 1 it takes about 20 steps before snapping to 0.1.
    /// </summary>
    IEnumerator ChangeVolumeUp(float target, float speed)
    {
        if (audi.volume < target*MusicMultiplier)
        {
            audi.volume += speed;
            yield return new WaitForFixedUpdate();
        }
        else
        {
            audi.volume = target*MusicMultiplier;
            yield break;
        }
        StartCoroutine(ChangeVolumeUp(target, speed));
    }
    private void Awake()
    {
        if (audioScript == null)
        {
            DontDestroyOnLoad(gameObject);
            audioScript = this;
            SceneManager.sceneLoaded += OnSceneLoaded;
        }
        else
        {
            Destroy(gameObject);
        }
        // The AudioSource is taken from this GameObject.
        if(audi == null)
        {
            audi = GetComponent<AudioSource>();
        }

    }
}
