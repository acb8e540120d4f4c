/*
 * Runs a settings panel. On Start it finds the tagged music and menu-sound objects, gives the
 * panel's canvas the main camera and hides each cross whose PlayerPrefs option is on. Each toggle
 * flips its PlayerPrefs key and shows or hides the matching cross, so a visible cross means the
 * option is off. The music and sound toggles also push the change into the music source and into
 * static multipliers on several gameplay classes. Other handlers open a Twitter profile with a web
 * fallback, unlock all characters and weapons, or delete the save and restart.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SetSettings : MonoBehaviour
{
    /// <summary>
    /// Each cross is shown only while its option is off.
    /// </summary>
    public GameObject musicCross, soundCross, recCross, hapticCross;
    AudioAmbiance music;
    MenuSounds sounds;
    /// <summary>
    /// Set by OnApplicationPause and read by CoOpenTwitter to tell whether opening the app left the
    /// game.
    /// </summary>
    bool mIsAppLeft = false;
    void Start()
    {
        music = GameObject.FindGameObjectWithTag("AudioAmbiance").GetComponent<AudioAmbiance>();
        sounds = GameObject.FindGameObjectWithTag("MenuSounds").GetComponent<MenuSounds>();

        transform.GetChild(0).GetChild(0).GetComponent<Canvas>().worldCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();

        // MusicVolume only stores exactly 1.3f or 0f, so exact float equality matches the on
        // state.
        if (PlayerPrefs.GetFloat("VolumeMusic", 1.3f) == 1.3f)
        {
            musicCross.SetActive(false);
        }
        if (PlayerPrefs.GetInt("VolumeSound", 1) == 1)
        {
            soundCross.SetActive(false);
        }

        if (PlayerPrefs.GetInt("REC", 1) == 1)
        {
            recCross.SetActive(false);
        }

        if (PlayerPrefs.GetInt("Haptic", 1) == 1)
        {
            hapticCross.SetActive(false);
        }
    }

    public void ControlREC()
    {
        sounds.PlayButton02Sound();
        // A missing key counts as on (1). Any stored value other than 0 or 1 matches neither
        // branch, so the toggle changes nothing.
        if (PlayerPrefs.GetInt("REC", 1) == 1)
        {
            PlayerPrefs.SetInt("REC", 0);
            recCross.SetActive(true);
        }
        else if (PlayerPrefs.GetInt("REC", 1) == 0)
        {
            PlayerPrefs.SetInt("REC", 1);
            recCross.SetActive(false);
        }
    }

    public void ControlHaptic()
    {
        sounds.PlayButton02Sound();
        if (PlayerPrefs.GetInt("Haptic", 1) == 1)
        {
            PlayerPrefs.SetInt("Haptic", 0);
            hapticCross.SetActive(true);
        }
        else if (PlayerPrefs.GetInt("Haptic", 1) == 0)
        {
            PlayerPrefs.SetInt("Haptic", 1);
            hapticCross.SetActive(false);
        }
    }

    public void MusicVolume()
    {
        sounds.PlayButton02Sound();
        // Off (0) resumes playback at volume 0.1 with multiplier 1.3, and on (1.3) pauses with
        // multiplier 0. Any other stored value does nothing.
        if (PlayerPrefs.GetFloat("VolumeMusic", 1.3f) == 0)
        {
            music.GetComponent<AudioSource>().Play();
            music.GetComponent<AudioSource>().volume = 0.1f;

            music.MusicMultiplier = 1.3f;
            PlayerPrefs.SetFloat("VolumeMusic", 1.3f);
            musicCross.SetActive(false);

        }
        else if (PlayerPrefs.GetFloat("VolumeMusic", 1.3f) == 1.3f)
        {
            music.GetComponent<AudioSource>().Pause();
            music.MusicMultiplier = 0f;
            PlayerPrefs.SetFloat("VolumeMusic", 0f);
            musicCross.SetActive(true);
        }
    }

    public void SoundVolume()
    {
        // The same 0 or 1 goes to the menu sounds and to the static multiplier of each listed
        // class, so a class left out here keeps its old volume.
        if (PlayerPrefs.GetInt("VolumeSound", 1) == 0)
        {
            sounds.soundMultiplier = 1f;

            PlayerAudioScript.soundMultiplier = 1f;
            EnemyScript.soundMultiplier = 1f;
            Cactus.soundMultiplier = 1f;
            FlameScript.soundMultiplier = 1f;
            PlayStoneSounds.soundMultiplier = 1f;
            Disappear.soundMultiplier = 1f;
            GoldScript.soundMultiplier = 1f;

            PlayerPrefs.SetInt("VolumeSound", 1);
            soundCross.SetActive(false);

        }
        else if (PlayerPrefs.GetInt("VolumeSound", 1) == 1)
        {
            sounds.soundMultiplier = 0f;

            PlayerAudioScript.soundMultiplier = 0f;
            EnemyScript.soundMultiplier = 0f;
            Cactus.soundMultiplier = 0f;
            FlameScript.soundMultiplier = 0f;
            PlayStoneSounds.soundMultiplier = 0f;
            Disappear.soundMultiplier = 0f;
            GoldScript.soundMultiplier = 0f;

            PlayerPrefs.SetInt("VolumeSound", 0);
            soundCross.SetActive(true);
        }
        // Unlike the other toggles, the click plays after the setting changes, not before.
        sounds.PlayButton02Sound();
    }

    //for twitter

    void OnApplicationPause(bool inIsPause)
    {
        // Any pause or resume sets the flag, regardless of inIsPause.
        mIsAppLeft = true;
    }

    public void OpenTwitter(string username)
    {
        StartCoroutine(CoOpenTwitter(username));
    }

    IEnumerator CoOpenTwitter(string username)
    {

        Application.OpenURL("twitter:///user?screen_name=" + username);

        yield return new WaitForSeconds(1);

        // モバイルゲームの場合、外部アプリケーションを起動させると、一時的にFocusを失いそのタイミングでApplication.OpenURLが実行されます
        // Focusを失ったタイミングを検知してFocusが戻ったタイミングで、もともとのURLを開くことでTwitterアプリからゲームに戻ると、ゲームが開かれた状態になります

        if (mIsAppLeft)
        {
            mIsAppLeft = false;
        }
        else
        {  // Twitterアプリがインストールされていない際には
            Application.OpenURL("http://www.twitter.com/" + username);
        }
    }

    public void UnlockAll()
    {
        DataScript gameManager = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();
        // Every entry in both lists is set to true, then the active scene reloads so it starts
        // again from the changed data.
        for (int i = 0; i < gameManager.CharactersUnlocked.Count; i++)
        {
            gameManager.CharactersUnlocked[i] = true;
        }
        for (int i = 0; i < gameManager.WeaponUnlocked.Count; i++)
        {
            gameManager.WeaponUnlocked[i] = true;
        }
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void DeleteAll()
    {
        DataScript gameManager = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();
        gameManager.DeleteSave();
        // The one-second wait comes before the save object is destroyed and the splash scene
        // loads.
        StartCoroutine(WaitAndLeave());
    }

    IEnumerator WaitAndLeave()
    {
        yield return new WaitForSeconds(1f);
        // The old save object goes too, so the splash scene's own one boots on the empty save.
        Destroy(DataScript.gameData.gameObject);
        SceneManager.LoadScene("SplashScene");
    }
}
