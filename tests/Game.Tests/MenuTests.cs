/*
 * Drives the settings menu scene through Host and checks the results. LoadMenu registers a builder
 * that wires the save, a music player, the menu sounds and an event system, plus anything the
 * caller's extra adds, such as a camera rig or a settings panel. Each fact then loads the scene,
 * advances frames or feeds simulated touches, keys and clicks, and asserts on the built objects
 * and on PlayerPrefs. The data, music and sounds fields are reassigned every time the SettingsMenu
 * builder runs, so a test that reloads keeps its own reference to the first objects.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>J2 music across scenes (AudioAmbiance), J3 menu navigation (MenuCamera, MenuButtonScale),
/// J4 settings (SetSettings, MenuSounds), joined as the menu scene holds them.</summary>
public class MenuTests : GameTest
{
    /// <summary>
    /// Set by the SettingsMenu builder; a reload points it at the newly built save.
    /// </summary>
    DataScript data;
    AudioAmbiance music;
    MenuSounds sounds;
    GameObject events;
    /// <summary>
    /// Counts runs of the SettingsMenu builder; the unlock-all test expects 2, the first load and
    /// one rebuild.
    /// </summary>
    int menuBuilds;
    /// <summary>
    /// The clips are only compared by identity with Assert.Same and Assert.Contains, so empty clips
    /// are enough.
    /// </summary>
    readonly AudioClip menuTrack = new AudioClip();
    readonly List<AudioClip> dungeonTracks = Blanks<AudioClip>(4);

    /// <summary>
    /// Reads the AudioSource of whatever music currently points to; after a reload the test has to
    /// point music back at the surviving player first.
    /// </summary>
    AudioSource Track => music.GetComponent<AudioSource>();

    /// <summary>Loads SettingsMenu: save, music player, menu sounds (root and two child sources), event system, and what extra adds.</summary>
    void LoadMenu(System.Action extra = null)
    {
        // Host.LoadScene runs the builder registered under the scene name, so this lambda rebuilds
        // the whole menu on every load of SettingsMenu.
        Host.SceneBuilders["SettingsMenu"] = () =>
        {
            menuBuilds++;
            data = GameData();
            music = Add<AudioAmbiance>("Music", "AudioAmbiance");
            music.gameObject.AddComponent<AudioSource>();
            // With this multiplier the tests expect a track volume of 0.13, one tenth of 1.3.
            music.MusicMultiplier = 1.3f;
            music.MenuMusic = new List<AudioClip> { menuTrack };
            music.dungeonMusic = dungeonTracks;
            sounds = Add<MenuSounds>("MenuSounds", "MenuSounds");
            sounds.gameObject.AddComponent<AudioSource>();
            // Order matters: the menu-sounds test reads Source02 as GetChild(0) and Source03 as
            // GetChild(1).
            Add<AudioSource>("Source02", null, sounds.transform);
            Add<AudioSource>("Source03", null, sounds.transform);
            sounds.Select02 = new AudioClip();
            sounds.scrollSide = new AudioClip();
            sounds.scrollLoop = new AudioClip();
            sounds.turn = new AudioClip();
            sounds.Board = new AudioClip();
            // Three reward clips, so PlayRewardSound(2) can pick the last one, reward[2].
            sounds.reward = Blanks<AudioClip>(3);
            // The navigation tests read this object's activeSelf to see whether buttons are
            // blocked during a drag.
            events = Make("EventSystem", "EventSystem");
            // Runs inside the builder, so anything extra is rebuilt on every reload together with
            // the rest of the menu.
            extra?.Invoke();
        };
        // An empty dungeon: only objects carried over from the menu, such as the music player and
        // the save, exist after loading it.
        Host.SceneBuilders["Infinite_Dungeon"] = () => { };
        Host.LoadScene("SettingsMenu");
    }

    // ---------------- J2 music ----------------

    [Fact]
    public void MenuLoadPlaysAMenuTrackAndTheDungeonTrackPlaysOnFromFloorToFloor()
    {
        // Tower 2 is set before the menu loads; the second dungeon load below then expects the
        // running track to carry on.
        PlayerPrefs.SetInt("Tower", 2);
        LoadMenu();
        // Kept because the save is checked after scene changes, as its level counter grows with
        // each dungeon load.
        DataScript save = data;
        Host.Run(1);
        Assert.Same(menuTrack, Track.clip);
        Assert.True(Track.isPlaying);
        Assert.Equal(0.13f, Track.volume, 3);

        Host.LoadScene("Infinite_Dungeon");
        Assert.Equal(1, save.numberOfLevelLoaded);
        // The empty dungeon has nothing to start the music, so the test calls StartMusicNow itself
        // after each load.
        music.StartMusicNow();
        Host.Run(1);
        Assert.Same(dungeonTracks[0], Track.clip);
        Assert.True(Track.isPlaying);
        Assert.Equal(0.13f, Track.volume, 3);

        // next floor of tower 2: the track goes on, no restart and no fade-in
        Track.time = 42;
        Host.LoadScene("Infinite_Dungeon");
        music.StartMusicNow();
        Host.Run(0.5f);
        Assert.Equal(2, save.numberOfLevelLoaded);
        Assert.Equal(42, Track.time);
        Assert.Equal(0.13f, Track.volume, 3);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void SavedMusicVolumeZeroKeepsMenuAndDungeonSilent()
    {
        // A saved music volume of 0 must reach MusicMultiplier, giving 0 × anything = 0 volume on
        // the menu and later in the dungeon.
        PlayerPrefs.SetFloat("VolumeMusic", 0);
        LoadMenu();
        Host.Run(1);
        Assert.Equal(0, music.MusicMultiplier);
        Assert.Equal(0, Track.volume);

        Host.LoadScene("Infinite_Dungeon");
        music.StartMusicNow();
        Host.Run(1);
        Assert.Same(dungeonTracks[0], Track.clip);
        Assert.Equal(0, Track.volume);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void FifthLoadedFloorDrawsAFreshTrackAndResetsTheCount()
    {
        LoadMenu();
        DataScript save = data;
        // At 4 the next dungeon load is the fifth floor; the test expects the counter back at 0
        // and some clip from dungeonTracks.
        save.numberOfLevelLoaded = 4;
        Host.Run(0.2f);
        Host.LoadScene("Infinite_Dungeon");
        music.StartMusicNow();
        Assert.Equal(0, save.numberOfLevelLoaded);
        Assert.Contains(Track.clip, dungeonTracks);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void FadedOutMusicRestartsOnTheNextStartAndAMenuReloadKeepsOnePlayer()
    {
        LoadMenu();
        AudioAmbiance first = music;
        Host.Run(1);
        Track.time = 42;
        // Reloading the menu builds a second music player. After one frame the new one reads as
        // null and only one object tagged AudioAmbiance remains, so the test points music back at
        // the first player.
        Host.LoadScene("SettingsMenu");
        Host.Step();
        Assert.True(music == null);
        Assert.Single(GameObject.FindGameObjectsWithTag("AudioAmbiance"));
        music = first;
        Assert.Equal(42, Track.time);
        Assert.Equal(0.13f, Track.volume, 3);

        // a death fades the music out (OverGame); the next tap starts it again
        music.VolDown(0, 0.01f);
        Assert.True(Host.RunUntil(() => Track.volume == 0, 3));
        music.StartMusicNow();
        Assert.Equal(0, Track.time);
        Assert.True(Host.RunUntil(() => Track.volume > 0.129f, 3));
        Assert.Empty(Host.Errors);
    }

    // ---------------- J3 menu navigation ----------------

    MenuCamera cam;
    List<Button> tabs;

    /// <summary>
    /// Builds the menu camera rig for LoadMenu's extra: four screens 20 units apart on x at the
    /// camera's z of -100, so Arrived can compare whole positions. Each screen has a tab button
    /// under the camera whose MenuButtonScale points at it.
    /// </summary>
    void BuildMenuCamera()
    {
        Camera camera = Add<Camera>("Main Camera", "MainCamera");
        camera.transform.position = new Vector3(0, 0, -100);
        cam = camera.gameObject.AddComponent<MenuCamera>();
        cam.eventSystem = events;
        cam.ScreenPosList = new List<GameObject>();
        tabs = new List<Button>();
        for (int i = 0; i < 4; i++)
        {
            GameObject screen = Make("Screen" + i);
            screen.transform.position = new Vector3(20 * i, 0, -100);
            cam.ScreenPosList.Add(screen);
            Button tab = Add<Button>("Tab" + i, null, camera.transform);
            tab.gameObject.AddComponent<MenuButtonScale>().destination = screen.transform;
            tabs.Add(tab);
        }
        cam.ScreenLeftpos = cam.ScreenPosList[0];
        // The four list objects are the scroll targets for screens 0 to 3; the tests expect Select
        // to be SelectChara, SelectShop, SelectAchiev and SelectLeader for screens 0, 1, 2 and 3.
        cam.SelectChara = Make("CharaList");
        cam.SelectShop = Make("ShopList");
        cam.SelectAchiev = Make("AchievList");
        cam.SelectLeader = Make("LeaderList");
        cam.CharaNotif = Make("CharaNotif");
        cam.settingsScreen = Make("SettingsScreen");
        cam.settingsScreen.SetActive(false);
        // A scroll limit of 10 for every list; the flick test expects the list to stop at or below
        // 10.01.
        cam.YmaxCharaScreen = cam.YmaxShop = cam.YmaxAchiev = cam.YmaxLeader = 10;
    }

    /// <summary>
    /// A horizontal swipe at screen height 1000 with only 20 px of vertical travel. Every input is
    /// followed by a Step so a frame sees it, and hold keeps the finger down for that many seconds
    /// to make the swipe slow.
    /// </summary>
    static void Swipe(float fromX, float toX, float hold = 0)
    {
        Host.Press(new Vector2(fromX, 1000));
        Host.Step();
        Host.Drag(new Vector2(toX, 1020));
        Host.Step();
        if (hold > 0) Host.Run(hold);
        Host.Release(new Vector2(toX, 1020));
        Host.Step();
    }

    /// <summary>
    /// True once the camera is within 0.001 of the screen's position, waiting at most 5 s.
    /// </summary>
    bool Arrived(int screen) => Host.RunUntil(() => Vector3.Distance(cam.transform.position, cam.ScreenPosList[screen].transform.position) < 0.001f, 5);

    [Fact]
    public void GoToShopOpensTheShopScreenAndASwipeTurnsToTheNextScreen()
    {
        LoadMenu(BuildMenuCamera);
        // A goToShop request of 1 makes the camera jump straight to screen 1 in one frame, with no
        // easing, and clears the flag to 0. The current screen's tab becomes non-interactable
        // while the others stay clickable.
        data.goToShop = 1;
        Host.Step();
        Assert.Equal(cam.ScreenPosList[1].transform.position, cam.transform.position);
        Assert.Equal(0, data.goToShop);
        Assert.False(tabs[1].interactable);
        Assert.True(tabs[0].interactable);

        // 400 px leftwards from screen 1 lands on screen 2, whose list is SelectAchiev, and the
        // event system is active again afterwards.
        Swipe(900, 500);
        Assert.True(Arrived(2));
        Assert.Same(cam.SelectAchiev, cam.Select);
        Assert.False(tabs[2].interactable);
        Assert.True(tabs[1].interactable);
        Assert.True(events.activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void PageTurnNeedsALongOrQuickSwipeAndStopsAtTheEnds()
    {
        LoadMenu(BuildMenuCamera);
        Host.Step();
        Swipe(700, 500, hold: 1);   // 200 px, slow: eases back
        Assert.True(Arrived(0));
        Swipe(600, 500);            // 100 px, quick: turns
        Assert.True(Arrived(1));
        // A 400 px rightward swipe from screen 1 returns to screen 0.
        Swipe(200, 600);            // back to the character screen, which hides its notice
        Assert.True(Arrived(0));
        Assert.False(cam.CharaNotif.activeSelf);
        // A rightward swipe on screen 0 has no screen to go to, so the camera settles back on
        // screen 0.
        Swipe(200, 600);            // nothing left of the first screen
        Assert.True(Arrived(0));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void AScreenReportingNoDpiStillTurnsAndScrolls()
    {
        // Width 1080, height 1920 and a reported DPI of 0.
        Host.SetScreen(1080, 1920, 0);
        LoadMenu(BuildMenuCamera);
        Host.Step();
        Swipe(600, 500);
        Assert.True(Arrived(1));
        Host.Press(new Vector2(500, 800));
        Host.Step();
        Host.Drag(new Vector2(505, 1100));
        Host.Step();
        // The 300 px vertical drag (800 to 1100) moves the shop list by 300 / 70 / 3, about 1.43;
        // the divisor here is 3, where the default screen gives 420 / 300.
        Assert.Equal(300f / 70 / 3, cam.SelectShop.transform.position.y, 2);
    }

    [Fact]
    public void VerticalDragScrollsTheListBlocksButtonsAndAFlickCarriesOn()
    {
        LoadMenu(BuildMenuCamera);
        Host.Step();
        Host.Press(new Vector2(500, 800));
        Host.Step();
        Host.Drag(new Vector2(505, 1100));
        Host.Step();
        float dragged = cam.SelectChara.transform.position.y;
        // 300 px / 70 / (420 / 300), about 3.06 units of list movement. A 5 px sideways drift does
        // not turn the drag into a swipe, so the camera stays on screen 0.
        Assert.Equal(300f / 70 / (420f / 300), dragged, 2);
        // The event system is switched off while a vertical drag is in progress and back on after
        // release.
        Assert.False(events.activeSelf);
        Assert.Equal(new Vector3(0, 0, -100), cam.transform.position);

        Host.Release(new Vector2(505, 1100));
        Host.Step();
        Assert.True(events.activeSelf);
        Host.Run(1);
        // After release the list keeps moving, more than a unit further within 1 s, but no higher
        // than the limit of 10.
        Assert.True(cam.SelectChara.transform.position.y > dragged + 1);
        Assert.True(cam.SelectChara.transform.position.y <= 10.01f);
    }

    [Fact]
    public void SettingsFreezeGesturesEscapeClosesThemAndATabLeavesThem()
    {
        Host.SetScreen(1080, 2340, 420);
        LoadMenu(BuildMenuCamera);
        Host.Step();
        // The tab of the current screen sits 0.2 higher than the others: -6.35 for tab 0 against
        // -6.55 for tab 3 on this 1080 × 2340 screen at 420 DPI.
        Assert.Equal(1 - 6.6f - 0.75f, tabs[0].transform.localPosition.y, 3);
        Assert.Equal(0.8f - 6.6f - 0.75f, tabs[3].transform.localPosition.y, 3);

        Assert.True(Host.Click(cam.SetSettings));
        Assert.True(cam.settingsScreen.activeSelf);
        // With settings open, the 500 px swipe leaves the camera at x 50 while the destination
        // stays on screen 0 and tab 0 stays clickable.
        Swipe(900, 400);
        Assert.Equal(new Vector3(50, 0, -100), cam.transform.position);
        Assert.Equal(cam.ScreenPosList[0].transform.position, cam.destination);
        Assert.True(tabs[0].interactable);

        // Escape closes the settings screen and the camera returns to screen 0.
        Host.Key(KeyCode.Escape);
        Host.Step();
        Assert.False(cam.settingsScreen.activeSelf);
        Assert.Equal(cam.ScreenPosList[0].transform.position, cam.transform.position);

        Host.Click(cam.SetSettings);
        // Clicking tab 3 while settings are open closes them and moves the camera to screen 3,
        // whose list is SelectLeader.
        Assert.True(Host.Click(() => cam.SetDestination(3), tabs[3]));
        Assert.False(cam.settingsScreen.activeSelf);
        Assert.Equal(cam.ScreenPosList[3].transform.position, cam.transform.position);
        Assert.Same(cam.SelectLeader, cam.Select);
        Assert.Empty(Host.Errors);
    }

    // ---------------- J4 settings ----------------

    SetSettings settings;
    Canvas canvas;

    /// <summary>
    /// The settings panel for LoadMenu's extra: a Main Camera, a canvas under a Panel child, and
    /// the four cross markers the toggles show when their setting is off.
    /// </summary>
    void BuildSettings()
    {
        Add<Camera>("Main Camera", "MainCamera");
        settings = Add<SetSettings>("Settings");
        canvas = Add<Canvas>("Canvas", null, Make("Panel", null, settings.transform).transform);
        settings.musicCross = Make("MusicCross");
        settings.soundCross = Make("SoundCross");
        settings.recCross = Make("RecCross");
        settings.hapticCross = Make("HapticCross");
    }

    /// <summary>
    /// Gathers the static sound multipliers of seven classes so one assertion can check that all of
    /// them follow the sound toggle.
    /// </summary>
    static float[] SoundMultipliers() => new[] { PlayerAudioScript.soundMultiplier, EnemyScript.soundMultiplier, Cactus.soundMultiplier,
        FlameScript.soundMultiplier, PlayStoneSounds.soundMultiplier, Disappear.soundMultiplier, GoldScript.soundMultiplier };

    [Fact]
    public void EachSettingsToggleFlipsItsPrefItsCrossAndTheSoundMultipliers()
    {
        PlayStoneSounds stone = null;
        LoadMenu(() =>
        {
            BuildSettings();
            stone = Add<PlayStoneSounds>("Stone");
            // Gives the stone its own AudioSource so the muted volume can be read after PlaySound.
            stone.audi01 = stone.gameObject.AddComponent<AudioSource>();
        });
        Host.Run(1);
        Assert.False(settings.musicCross.activeSelf || settings.soundCross.activeSelf || settings.recCross.activeSelf || settings.hapticCross.activeSelf);
        AudioSource click = sounds.GetComponent<AudioSource>();

        // Sound off: the VolumeSound pref becomes 0, its cross shows, every multiplier goes to 0,
        // and the click source and a fresh stone sound both play at volume 0.
        Assert.True(Host.Click(settings.SoundVolume));
        Assert.Equal(0, PlayerPrefs.GetInt("VolumeSound", 1));
        Assert.True(settings.soundCross.activeSelf);
        Assert.Equal(0, sounds.soundMultiplier);
        Assert.All(SoundMultipliers(), m => Assert.Equal(0, m));
        Assert.Equal(0, click.volume);
        stone.PlaySound(stone.audi01, stone.Squish, 1, 0.5f);
        Assert.Equal(0, stone.audi01.volume);
        Host.Click(settings.SoundVolume);
        Assert.Equal(1, PlayerPrefs.GetInt("VolumeSound", 1));
        Assert.False(settings.soundCross.activeSelf);
        Assert.All(SoundMultipliers(), m => Assert.Equal(1, m));
        // Sound back on: multipliers return to 1 and the click source to 0.2.
        Assert.Equal(0.2f, click.volume, 3);

        // Music off saves VolumeMusic 0 and stops the track; on again saves 1.3, plays the track
        // and restores MusicMultiplier to 1.3.
        Host.Click(settings.MusicVolume);
        Assert.Equal(0, PlayerPrefs.GetFloat("VolumeMusic", 1.3f));
        Assert.True(settings.musicCross.activeSelf);
        Assert.False(Track.isPlaying);
        Host.Click(settings.MusicVolume);
        Assert.Equal(1.3f, PlayerPrefs.GetFloat("VolumeMusic", 1.3f));
        Assert.False(settings.musicCross.activeSelf);
        Assert.True(Track.isPlaying);
        Assert.Equal(1.3f, music.MusicMultiplier);

        // REC and Haptic are plain on/off prefs: one click writes 0 and shows the cross, a second
        // writes 1 and hides it.
        Host.Click(settings.ControlREC);
        Host.Click(settings.ControlHaptic);
        Assert.Equal(0, PlayerPrefs.GetInt("REC", 1));
        Assert.Equal(0, PlayerPrefs.GetInt("Haptic", 1));
        Assert.True(settings.recCross.activeSelf && settings.hapticCross.activeSelf);
        Host.Click(settings.ControlREC);
        Host.Click(settings.ControlHaptic);
        Assert.Equal(1, PlayerPrefs.GetInt("REC", 1));
        Assert.Equal(1, PlayerPrefs.GetInt("Haptic", 1));
        Assert.False(settings.recCross.activeSelf || settings.hapticCross.activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void SavedOffSettingsOpenWithCrossesShownAndMenuSoundsMuted()
    {
        // All four settings saved off before the menu loads, so the crosses must show from the
        // first frame.
        PlayerPrefs.SetFloat("VolumeMusic", 0);
        PlayerPrefs.SetInt("VolumeSound", 0);
        PlayerPrefs.SetInt("REC", 0);
        PlayerPrefs.SetInt("Haptic", 0);
        LoadMenu(BuildSettings);
        Host.Step();
        Assert.True(settings.musicCross.activeSelf && settings.soundCross.activeSelf && settings.recCross.activeSelf && settings.hapticCross.activeSelf);
        // The canvas gets a world camera, the Main Camera added by BuildSettings.
        Assert.NotNull(canvas.worldCamera);
        sounds.PlayButton02Sound();
        Assert.Equal(0, sounds.GetComponent<AudioSource>().volume);
    }

    [Fact]
    public void DeleteAllWipesTheSaveAndBootsThroughTheSplashToTheMenuOnAnEmptySave()
    {
        LoadMenu(BuildSettings);
        // The splash scene builds a fresh save with its progress bar and text; it runs when
        // DeleteAll sends the game through the splash.
        Host.SceneBuilders["SplashScene"] = () =>
        {
            DataScript fresh = GameData();
            fresh.progressBarImg = Add<Image>("ProgressBar");
            fresh.progresstxt = Add<Text>("ProgressText");
        };
        Host.Step();
        data.EarnGold(900);
        data.CharactersUnlocked[5] = data.WeaponUnlocked[5] = true;
        // Writes gameData.dat under the persistent data path, so the file check can show that
        // DeleteAll removes it.
        data.Save();
        PlayerPrefs.SetInt("Tower", 3);
        Assert.True(File.Exists(Application.persistentDataPath + "/gameData.dat"));

        Assert.True(Host.Click(settings.DeleteAll));
        Assert.False(File.Exists(Application.persistentDataPath + "/gameData.dat"));
        Assert.Equal(0, PlayerPrefs.GetInt("Tower"));
        // Within 2 s the splash is active, and within 10 s the menu is back.
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "SplashScene", 2));
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "SettingsMenu", 10));
        Host.Run(0.5f);
        // The live save after the reboot: 0 gold, and LastIndexOf(true) of 0 means only slot 0 is
        // unlocked. The save file has not been written again.
        DataScript save = DataScript.gameData;
        Assert.Equal(0, save.Gold);
        Assert.Equal(0, save.CharactersUnlocked.LastIndexOf(true));
        Assert.Equal(0, save.WeaponUnlocked.LastIndexOf(true));
        Assert.False(File.Exists(Application.persistentDataPath + "/gameData.dat"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void UnlockAllOwnsEveryItemAndRebuildsTheMenu()
    {
        LoadMenu(BuildSettings);
        DataScript save = data;
        Host.Step();
        Host.Click(settings.UnlockAll);
        Host.Step();
        Assert.True(save.CharactersUnlocked.TrueForAll(u => u) && save.WeaponUnlocked.TrueForAll(u => u));
        Assert.Equal(2, menuBuilds);
    }

    [Fact]
    public void TwitterOpensTheAppAndFallsBackToTheWebOnlyWhenTheGameStayed()
    {
        LoadMenu(BuildSettings);
        Host.Step();
        // First the app link opens; 1.1 s later, with the game still in front, the web address
        // follows as a second entry.
        settings.OpenTwitter("maker");
        Host.Run(1.1f);
        Assert.Equal(new[] { "twitter:///user?screen_name=maker", "http://www.twitter.com/maker" }, Host.OpenedUrls);

        Host.OpenedUrls.Clear();
        settings.OpenTwitter("maker");
        // With the game paused after the app link, the web address is never opened.
        Host.Pause(true);
        Host.Run(1.1f);
        Assert.Equal(new[] { "twitter:///user?screen_name=maker" }, Host.OpenedUrls);
    }

    [Fact]
    public void MenuSoundsDelayBoardAndRewardAndKeepTheScrollLoopGoing()
    {
        LoadMenu();
        Host.Step();
        AudioSource first = sounds.GetComponent<AudioSource>();
        AudioSource second = sounds.transform.GetChild(0).GetComponent<AudioSource>();
        AudioSource third = sounds.transform.GetChild(1).GetComponent<AudioSource>();

        // The board sound is delayed: the first source has no clip at once, but does after 0.12 s.
        sounds.PlayBoardSound();
        Assert.Null(first.clip);
        Host.Run(0.12f);
        Assert.Same(sounds.Board, first.clip);

        // The reward plays the turn sound on Source02 first; once that source stops, the next
        // frame switches it to reward[2] at volume 0.25.
        sounds.PlayRewardSound(2);
        Host.Run(0.5f);
        Assert.Same(sounds.turn, second.clip);
        second.Stop();   // the turn sound ends
        Host.Step();
        Assert.Same(sounds.reward[2], second.clip);
        Assert.Equal(0.25f, second.volume, 3);

        sounds.PlayScrollLoop();
        third.volume = 0.5f;
        // A second PlayScrollLoop while the loop runs leaves the source alone, so the volume
        // changed by hand stays 0.5.
        sounds.PlayScrollLoop();
        Assert.Equal(0.5f, third.volume);
        sounds.StopLoop();
        Assert.False(third.isPlaying);
    }
}
