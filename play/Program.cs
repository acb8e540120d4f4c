using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The start: does the player's part for the splash scene. It builds the boot objects, steps frames
/// until DataScript has loaded the save, set the language and opened the menu scene, then saves the
/// preferences and ends. The save lives in GAME_DATA_DIR (default: the user's local data folder).
/// </summary>
public static class Program
{
    public static void Main()
    {
        Host.Reset(Host.UserDataPath);
        Host.SceneBuilders["SplashScene"] = () =>
        {
            DataScript data = new GameObject("GameData") { tag = "gameData" }.AddComponent<DataScript>();
            data.progressBarImg = new GameObject("ProgressBar").AddComponent<Image>();
            data.progresstxt = new GameObject("ProgressText").AddComponent<Text>();
            // The scene's 39 unlock slots, the first character and weapon owned: a save merges into them.
            for (int i = 0; i < 39; i++)
            {
                data.CharactersUnlocked.Add(i == 0);
                data.WeaponUnlocked.Add(i == 0);
            }
            GameObject music = new GameObject("AudioAmbiance") { tag = "AudioAmbiance" };
            music.AddComponent<AudioSource>();
            AudioAmbiance ambiance = music.AddComponent<AudioAmbiance>();
            // Blank placeholder tracks: the player plays nothing audible.
            ambiance.MenuMusic.Add(new AudioClip());
            ambiance.dungeonMusic.Add(new AudioClip());
            ambiance.Interlude.Add(new AudioClip());
        };
        Host.LoadScene("SplashScene");
        bool menu = Host.RunUntil(() => SceneManager.GetActiveScene().name == "SettingsMenu", 10);
        Host.Quit();
        DataScript gameData = DataScript.gameData;
        Console.WriteLine(menu ? "Boot finished: menu scene loaded." : "Boot did not reach the menu scene.");
        Console.WriteLine("Language " + Language.CurrentLanguage() + ", gold " + gameData.Gold + ", characters " + gameData.CharactersUnlocked.FindAll(u => u).Count
            + ", weapons " + gameData.WeaponUnlocked.FindAll(u => u).Count + ", save in " + Application.persistentDataPath);
        Environment.ExitCode = menu && Host.Errors.Count == 0 ? 0 : 1;
    }
}
