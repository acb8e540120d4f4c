/*
 * Boot tests build the splash scene with a save object and its progress widgets, let the game load
 * and save through DataScript, and check what the game shows and keeps. The first test seeds a
 * local save file, a cloud save and the system language, then runs the game until it moves on to
 * SettingsMenu. The second test saves, resets the host onto the same data path, boots again and
 * reads the result back.
 */
using System.IO;
using System.Text;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>J1: boot, language, load and save through DataScript, joined as the start program joins it.</summary>
public class BootTests : GameTest
{
    static DataScript BootScene()
    {
        DataScript data = null;
        // The builder is registered before LoadScene, so it runs when the scene loads; the closure
        // hands the new DataScript back through data.
        Host.SceneBuilders["SplashScene"] = () =>
        {
            data = GameData();
            data.progressBarImg = Add<Image>("ProgressBar");
            data.progresstxt = Add<Text>("ProgressText");
        };
        Host.LoadScene("SplashScene");
        return data;
    }

    static void WriteCloudSave(string json)
    {
        ISavedGameClient client = PlayGamesPlatform.Instance.SavedGame;
        // The commit happens inside the open callback, so the cloud copy exists before the boot
        // reads it.
        client.OpenWithAutomaticConflictResolution("gameDataCloud", DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime,
            (status, game) => client.CommitUpdate(game, new SavedGameMetadataUpdate.Builder().Build(), Encoding.UTF8.GetBytes(json), (s, g) => { }));
    }

    [Fact]
    public void BootReadsTheSaveMergesTheCloudCopyAndFollowsTheSystemLanguage()
    {
        File.WriteAllText(Application.persistentDataPath + "/gameData.dat",
            "{\"totalGoldEarned\":500,\"totalGoldSpent\":100,\"BestScore\":40,\"CharactersUnlocked\":[true,false,true],\"WeaponUnlocked\":[true,true]}");
        WriteCloudSave("{\"totalGoldEarned\":900,\"totalGoldSpent\":50,\"BestScore\":30,\"CharactersUnlocked\":[false,true],\"WeaponUnlocked\":[false]}");
        Host.SystemLanguage = SystemLanguage.French;

        DataScript data = BootScene();
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "SettingsMenu", 10));

        // The asserts match keeping the larger of each total and best score, and either copy's
        // unlocks: 900 earned minus 100 spent gives 800, and BestScore is 40 rather than 30.
        Assert.Equal(800, data.Gold);
        Assert.Equal(40, data.BestScore);
        Assert.True(data.CharactersUnlocked[1] && data.CharactersUnlocked[2] && data.WeaponUnlocked[1]);
        Assert.Equal(LanguageCode.FR, Language.CurrentLanguage());
        Assert.Equal(0, PlayerPrefs.GetInt("Continue"));
        Assert.Equal("100%", data.progresstxt.text);
    }

    [Fact]
    public void SaveWritesTheFileThatTheNextBootReads()
    {
        DataScript data = BootScene();
        Host.Run(0.5f);
        data.EarnGold(250);
        data.CharactersUnlocked[5] = true;
        data.Save();
        Host.Key("o");   // a player's keyboard: the editor's wipe key leaves the save alone
        Host.Step();

        // The same data path is passed back, so the file written by Save is still there for the
        // second boot.
        Host.Reset(Host.DataPath);
        Host.Echo = false;
        DataScript next = BootScene();
        Host.Run(0.5f);
        Assert.Equal(250, next.Gold);
        Assert.True(next.CharactersUnlocked[5]);
    }
}
