/*
 * Keeps the player's progress for the whole session and moves it between memory, a local JSON file
 * and a Play Games saved game. Awake keeps the first instance across scenes, starts the SDKs and
 * signs in; Load then merges gameData.dat through SetPlayerData and hands over to CloudLoad.
 * cloudSaveMode lets one snapshot open run at a time, and OnSavedGameOpened routes each open to a
 * write or a read. When the cloud read ends or cannot start, CheckLoadMainScene sets the language
 * and ProgressBar loads the next scene once. Save runs the other way, writing the file and then
 * the cloud copy.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Facebook.Unity;

/// <summary>
/// Serialised form of the progress fields. JsonUtility writes its public fields by name, so
/// renaming one loses that value from saves already on disk.
/// </summary>
[Serializable]
internal class PlayerData
{
    public bool AdsRemoved;
    public int totalGoldEarned;
    public int totalGoldSpent;
    public int level;
    public int BestScoreLevel;
    public int CurrentScore;
    public int DailyBestScore;
    public int BestScore;
    public int BestDistance;
    public int Medal;
    public int MiniMedal;
    public long LastLogin;
    public long ResetDailyChestDate;
    public long nextDailyReward;
    public int numberOfDailyRewardGot;
    public int dailyChestFillup;
    public int QuestSelected;
    public List<int> QuestRemaining;
    public string DayOfReset;
    public int HourOfReset;
    public int MinuteOfReset;
    public int SecondsOfReset;
    public List<bool> CharactersUnlocked;
    public List<bool> WeaponUnlocked;
    public bool FirstDailyChest;
    public bool FirstCharaChest;
    public bool FirstCompletedTower;
    public bool FirstContinueUsed;
    public int metersTraveled;
    public int killTotal;
    public int blobsDefeated;
    public int goblinsDefeated;
    public int wizardsDefeated;
    public int coinsCollected;
    public int breakTotal;
    public int deathTotal;
    public int fallTotal;
    public int numberOfChestsOpened;
    public int numberOfQuestCompleted;
    public int CurrentQuestCounter;
    /// <summary>
    /// Carries DataScript.completedOneQuest; Save and SetPlayerData map the two names onto each
    /// other.
    /// </summary>
    public bool justStarted;
    public bool lowEndDevice;
    public int numbCheckLowEnd;

    /// <summary>
    /// An encoding error is logged and becomes an empty string, which Save treats as a failure and
    /// then writes nothing.
    /// </summary>
    public static string ToJson(PlayerData data)
    {
        try
        {
            return JsonUtility.ToJson(data);
        }
        catch (Exception e)
        {
            Debug.LogError("Error encoding playerdata: " + e.ToString());
            return string.Empty;
        }
    }

    /// <summary>
    /// A decoding error is logged and becomes null; Load and OnSavedGameDataRead skip the merge in
    /// that case.
    /// </summary>
    public static PlayerData FromJson(string json)
    {
        try
        {
            return JsonUtility.FromJson<PlayerData>(json);
        }
        catch (Exception e)
        {
            Debug.LogError("Error decoding playerdata: " + e.ToString());
            return null;
        }
    }
}

public class DataScript : MonoBehaviour
{
    public Image progressBarImg;
    public Text progresstxt;
    public TextMeshProUGUI loadingtxt;
    public TMP_FontAsset RU_Font;
    public TMP_FontAsset KO_Font;
    public TMP_FontAsset JA_Font;
    public TMP_FontAsset ZH_TW_Font;
    public TMP_FontAsset ZH_Font;
    public bool AnalyticsOff;
    public int numberOfLevelLoaded;
    public bool AdsRemoved;
    /// <summary>
    /// Gold is kept as two running totals rather than a balance, so each total can be merged by
    /// taking the larger value; Gold subtracts them.
    /// </summary>
    private int totalGoldEarned;
    private int totalGoldSpent;
    public int Medal;
    public int MiniMedal;
    public List<int> ListOfDailyRewards;
    public int level;
    public int BestScoreLevel;
    public int CurrentScore;
    public int DailyBestScore;
    public int BestDistance;
    public int BestScore;
    public long LastLogin;
    public long ResetDailyChestDate;
    public long nextDailyReward;
    public int numberOfDailyRewardGot;
    public int dailyChestFillup;
    public int QuestSelected;
    public List<int> QuestRemaining;
    public int numberOfQuest;
    public string DayOfReset;
    public int HourOfReset;
    public int MinuteOfReset;
    public int SecondsOfReset;
    public List<bool> CharactersUnlocked;
    public List<bool> WeaponUnlocked;
    public List<int> NumbCharaUnlocked;
    public List<int> NumbWeaponUnlocked;
    public int goToShop;
    public bool FirstDailyChest;
    public bool FirstCharaChest;
    public bool FirstCompletedTower;
    public bool FirstContinueUsed;
    public int metersTraveled;
    public int killTotal;
    public int blobsDefeated;
    public int goblinsDefeated;
    public int wizardsDefeated;
    public int coinsCollected;
    public int breakTotal;
    public int deathTotal;
    public int fallTotal;
    public int numberOfChestsOpened;
    public int numberOfQuestCompleted;
    public int CurrentQuestCounter;
    public bool completedOneQuest;
    public bool lowEndDevice;
    public int numbCheckLowEnd;
    /// <summary>
    /// The one instance that survives scene loads; Awake destroys any later copy.
    /// </summary>
    public static DataScript gameData;
    /// <summary>
    /// JSON handed from CloudSave to SaveToGPG across the asynchronous snapshot open.
    /// </summary>
    private string cloudJson;
    /// <summary>
    /// Idle, or else the operation whose snapshot open is in flight. CloudSave and CloudLoad do
    /// nothing unless it is Idle, and OnSavedGameOpened sets it back.
    /// </summary>
    private CloudSaveMode cloudSaveMode;
    /// <summary>
    /// Makes CheckLoadMainScene start the scene load only once.
    /// </summary>
    private bool firstLoadFinished;
    private bool checkedGC;
    /// <summary>
    /// Counts half-second waits in ProgressBar while FB.IsInitialized is false.
    /// </summary>
    private int fbInitTries;

    public int Gold
    {
        get
        {
            return this.totalGoldEarned - this.totalGoldSpent;
        }
    }

    /// <summary>
    /// Negative amounts are logged and ignored, which keeps totalGoldEarned from falling.
    /// </summary>
    public void EarnGold(int goldEarned)
    {
        if (goldEarned < 0)
        {
            Debug.LogError("Cannot earn negative gold (" + goldEarned + ")");
            return;
        }
        this.totalGoldEarned += goldEarned;
    }

    /// <summary>
    /// Spending only raises totalGoldSpent; a negative amount is logged and ignored, so this total
    /// never shrinks either.
    /// </summary>
    public void SpendGold(int goldSpent)
    {
        if (goldSpent < 0)
        {
            Debug.LogError("Cannot spend negative gold (" + goldSpent + ")");
            return;
        }
        this.totalGoldSpent += goldSpent;
    }

    private void Update()
    {
        // A developer's shortcut: in the editor only, so a player's keyboard cannot wipe the save.
        if (Application.isEditor && Input.GetKeyDown("o"))
        {
            DeleteSave();
        }
    }

    /// <summary>
    /// On resume, DoNotSignIn records the current sign-in state. Awake reads it on the next launch
    /// to decide whether to show the sign-in prompt. Pausing clears NumberTries.
    /// </summary>
    private void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            PlayerPrefs.SetInt("NumberTries", 0);
        }
        else if (!paused)
        {
            if (!PlayGamesPlatform.Instance.IsAuthenticated())
            {
                PlayerPrefs.SetInt("DoNotSignIn", 1);
            }
            else if (PlayGamesPlatform.Instance.IsAuthenticated())
            {
                PlayerPrefs.SetInt("DoNotSignIn", 0);
            }
        }
    }

    /// <summary>
    /// A language without a branch here leaves the Language setting as it was. Portuguese maps to
    /// the Brazilian code.
    /// </summary>
    private void ChangeLanguage()
    {
        if (Application.systemLanguage == SystemLanguage.English)
        {
            Language.SwitchLanguage(LanguageCode.EN);
            return;
        }
        if (Application.systemLanguage == SystemLanguage.French)
        {
            Language.SwitchLanguage(LanguageCode.FR);
            return;
        }
        if (Application.systemLanguage == SystemLanguage.Italian)
        {
            Language.SwitchLanguage(LanguageCode.IT);
            return;
        }
        if (Application.systemLanguage == SystemLanguage.Spanish)
        {
            Language.SwitchLanguage(LanguageCode.ES);
            return;
        }
        if (Application.systemLanguage == SystemLanguage.German)
        {
            Language.SwitchLanguage(LanguageCode.DE);
            return;
        }
        if (Application.systemLanguage == SystemLanguage.Indonesian)
        {
            Language.SwitchLanguage(LanguageCode.ID);
            return;
        }
        if (Application.systemLanguage == SystemLanguage.Portuguese)
        {
            Language.SwitchLanguage(LanguageCode.PT_BR);
            return;
        }
        if (Application.systemLanguage == SystemLanguage.Russian)
        {
            Language.SwitchLanguage(LanguageCode.RU);
            return;
        }
        if (Application.systemLanguage == SystemLanguage.Korean)
        {
            Language.SwitchLanguage(LanguageCode.KO);
            return;
        }
        if (Application.systemLanguage == SystemLanguage.Japanese)
        {
            Language.SwitchLanguage(LanguageCode.JA);
            return;
        }
        if (Application.systemLanguage == SystemLanguage.ChineseSimplified)
        {
            Language.SwitchLanguage(LanguageCode.ZH);
            return;
        }
        if (Application.systemLanguage == SystemLanguage.ChineseTraditional)
        {
            Language.SwitchLanguage(LanguageCode.ZH_TW);
        }
    }

    private void Awake()
    {
        // The first instance keeps itself across scenes and starts the SDKs and Play Games with
        // saved games enabled. Later copies destroy themselves and return before touching prefs or
        // loading.
        if (gameData == null)
        {
            DontDestroyOnLoad(gameObject);
            gameData = this;
            FacebookInit();
            IronSource.Agent.init("YOUR_IRONSOURCE_APP_KEY", new string[]
            {
                IronSourceAdUnits.REWARDED_VIDEO,
                IronSourceAdUnits.INTERSTITIAL,
                IronSourceAdUnits.BANNER
            });
            PlayGamesClientConfiguration configuration = new PlayGamesClientConfiguration.Builder().EnableSavedGames().Build();
            PlayGamesPlatform.InitializeInstance(configuration);
            PlayGamesPlatform.Activate();
        }
        else
        {
            Destroy(gameObject);
            return;
        }
        // Both counters start at zero on each launch of the first instance.
        PlayerPrefs.SetInt("Continue", 0);
        PlayerPrefs.SetInt("NumberTries", 0);
        // Already signed in (a new save object after Delete all), the save loads at once.
        if (!PlayGamesPlatform.Instance.IsAuthenticated())
        {
            // When DoNotSignIn is 0, the sign-in prompt runs and Load waits for its callback, so
            // CloudLoad sees the final sign-in state. A failed sign-in sets DoNotSignIn, so the
            // next launch skips the prompt and loads at once.
            if (PlayerPrefs.GetInt("DoNotSignIn", 0) == 0)
            {
                PlayGamesPlatform.Instance.Authenticate((bool success) =>
                {
                    Load();
                    if (success)
                    {
                        checkedGC = true;
                        Debug.Log("Authentication successful");
                        return;
                    }
                    checkedGC = true;
                    PlayerPrefs.SetInt("DoNotSignIn", 1);
                    Debug.Log("Authentication failed");
                });
            }
            else
            {
                Load();
            }
        }
        else if (gameData == this)
        {
            Load();
        }
        // StartCoroutine runs each nested SetNumberOfChara up to its first yield, and none yields
        // a wait. So both lists are padded to 39 before GetNumbChara runs on the next line.
        StartCoroutine(SetNumberOfChara());
        GetNumbChara();
    }

    private void FacebookInit()
    {
        // Both paths end in FB.ActivateApp: here when FB.IsInitialized already holds, otherwise
        // from FBInitCallback after FB.Init.
        if (!FB.IsInitialized)
        {
            FB.Init(FBInitCallback);
        }
        else
        {
            FB.ActivateApp();
        }
    }

    private void FBInitCallback()
    {
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
            return;
        }
        Debug.LogError("failed to init FB SDK");
    }

    /// <summary>
    /// Grows CharactersUnlocked and WeaponUnlocked to 39 entries (slots 0-38, the secret items
    /// included), so older saves with shorter lists get false for the new slots. Existing entries
    /// are never removed.
    /// </summary>
    private IEnumerator SetNumberOfChara()
    {
        if (this.CharactersUnlocked.Count < 39)
        {
            this.CharactersUnlocked.Add(false);
            StartCoroutine(SetNumberOfChara());
            yield break;
        }
        if (this.WeaponUnlocked.Count < 39)
        {
            this.WeaponUnlocked.Add(false);
            StartCoroutine(SetNumberOfChara());
            yield break;
        }
        yield break;
    }

    /// <summary>
    /// Rebuilds the index lists of unlocked slots; CharactersUnlocked [true, false, true] gives
    /// NumbCharaUnlocked [0, 2]. It has to be called again after any unlock flag changes.
    /// </summary>
    public void GetNumbChara()
    {
        this.NumbCharaUnlocked.Clear();
        for (int i = 0; i < this.CharactersUnlocked.Count; i++)
        {
            if (this.CharactersUnlocked[i])
            {
                this.NumbCharaUnlocked.Add(i);
            }
        }
        this.NumbWeaponUnlocked.Clear();
        for (int j = 0; j < this.WeaponUnlocked.Count; j++)
        {
            if (this.WeaponUnlocked[j])
            {
                this.NumbWeaponUnlocked.Add(j);
            }
        }
    }

    /// <summary>
    /// Removes the local file and every PlayerPrefs key, DoNotSignIn included. When signed in, it
    /// also removes the cloud snapshot. Fields held in memory are not reset here.
    /// </summary>
    public void DeleteSave()
    {
        if (File.Exists(Application.persistentDataPath + "/gameData.dat"))
        {
            File.Delete(Application.persistentDataPath + "/gameData.dat");
        }
        PlayerPrefs.DeleteAll();
        CloudDelete();
    }

    public void Save()
    {
        // Copies each saved field into a fresh PlayerData. A field added to both classes must also
        // be added here and in SetPlayerData.
        PlayerData data = new PlayerData();
        data.AdsRemoved = this.AdsRemoved;
        data.totalGoldEarned = this.totalGoldEarned;
        data.totalGoldSpent = this.totalGoldSpent;
        data.level = this.level;
        data.CurrentScore = this.CurrentScore;
        data.BestScoreLevel = this.BestScoreLevel;
        data.DailyBestScore = this.DailyBestScore;
        data.BestScore = this.BestScore;
        data.BestDistance = this.BestDistance;
        data.Medal = this.Medal;
        data.MiniMedal = this.MiniMedal;
        data.LastLogin = this.LastLogin;
        data.ResetDailyChestDate = this.ResetDailyChestDate;
        data.nextDailyReward = this.nextDailyReward;
        data.numberOfDailyRewardGot = this.numberOfDailyRewardGot;
        data.dailyChestFillup = this.dailyChestFillup;
        data.QuestSelected = this.QuestSelected;
        data.QuestRemaining = this.QuestRemaining;
        data.DayOfReset = this.DayOfReset;
        data.HourOfReset = this.HourOfReset;
        data.MinuteOfReset = this.MinuteOfReset;
        data.SecondsOfReset = this.SecondsOfReset;
        data.CharactersUnlocked = this.CharactersUnlocked;
        data.WeaponUnlocked = this.WeaponUnlocked;
        data.FirstDailyChest = this.FirstDailyChest;
        data.FirstCharaChest = this.FirstCharaChest;
        data.FirstCompletedTower = this.FirstCompletedTower;
        data.FirstContinueUsed = this.FirstContinueUsed;
        data.metersTraveled = this.metersTraveled;
        data.killTotal = this.killTotal;
        data.coinsCollected = this.coinsCollected;
        data.blobsDefeated = this.blobsDefeated;
        data.goblinsDefeated = this.goblinsDefeated;
        data.wizardsDefeated = this.wizardsDefeated;
        data.breakTotal = this.breakTotal;
        data.deathTotal = this.deathTotal;
        data.fallTotal = this.fallTotal;
        data.numberOfChestsOpened = this.numberOfChestsOpened;
        data.numberOfQuestCompleted = this.numberOfQuestCompleted;
        data.CurrentQuestCounter = this.CurrentQuestCounter;
        data.justStarted = this.completedOneQuest;
        data.lowEndDevice = this.lowEndDevice;
        data.numbCheckLowEnd = this.numbCheckLowEnd;
        string dataAsJson = PlayerData.ToJson(data);
        // If encoding failed, neither the file nor the cloud copy is written.
        if (string.IsNullOrEmpty(dataAsJson))
        {
            Debug.LogError("Failed to encode save data");
            return;
        }
        // A failed file write is only logged; the cloud save is still attempted with the same
        // JSON.
        try
        {
            File.WriteAllText(Application.persistentDataPath + "/gameData.dat", dataAsJson, Encoding.UTF8);
        }
        catch (Exception e)
        {
            Debug.LogError("Error while saving: " + e.ToString());
        }
        CloudSave(dataAsJson, data);
    }

    /// <summary>
    /// Saving and loading share this open. cloudSaveMode, set by the caller beforehand, tells
    /// OnSavedGameOpened which to do. Conflicting cloud copies resolve to the one with the longest
    /// playtime.
    /// </summary>
    private void OpenSavedGame(string filename)
    {
        Debug.Log("GPG Open saved game 1");
        ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
        Debug.Log("GPG Open saved game 2");
        savedGameClient.OpenWithAutomaticConflictResolution(filename, DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime, new Action<SavedGameRequestStatus, ISavedGameMetadata>(OnSavedGameOpened));
    }

    /// <summary>
    /// cloudSaveMode returns to Idle however the open ended, so the next save or load can start. A
    /// failed open during loading still goes on to the scene load, so the game starts from local
    /// data.
    /// </summary>
    public void OnSavedGameOpened(SavedGameRequestStatus status, ISavedGameMetadata game)
    {
        Debug.Log("GPG On saved game opened!");
        if (status == SavedGameRequestStatus.Success)
        {
            if (this.cloudSaveMode == CloudSaveMode.Saving)
            {
                SaveToGPG(game, this.cloudJson);
            }
            else if (this.cloudSaveMode == CloudSaveMode.Loading)
            {
                LoadFromGPG(game);
            }
        }
        else
        {
            if (this.cloudSaveMode == CloudSaveMode.Loading)
            {
                CheckLoadMainScene();
            }
            Debug.LogError("GPG Couldn't open cloud save " + status);
        }
        this.cloudSaveMode = CloudSaveMode.Idle;
    }

    private void SaveToGPG(ISavedGameMetadata game, string json)
    {
        // The bytes come from the cloudJson field set by CloudSave. The metadata update is empty,
        // so only the data changes.
        byte[] bytes = Encoding.UTF8.GetBytes(this.cloudJson);
        ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
        SavedGameMetadataUpdate updatedMetadata;
        SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder();
        updatedMetadata = builder.Build();
        savedGameClient.CommitUpdate(game, updatedMetadata, bytes, new Action<SavedGameRequestStatus, ISavedGameMetadata>(OnGPGSavedGame));
    }

    private void OnGPGSavedGame(SavedGameRequestStatus status, ISavedGameMetadata metadata)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            Debug.Log("GPG Save game success!");
            return;
        }
        Debug.LogError("GPG Save game failed!+ " + status);
    }

    private void LoadFromGPG(ISavedGameMetadata game)
    {
        ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
        savedGameClient.ReadBinaryData(game, new Action<SavedGameRequestStatus, byte[]>(OnSavedGameDataRead));
    }

    /// <summary>
    /// Cloud data is merged with isCloudData true. The scene load follows whether or not the read
    /// or decode worked. The merged values reach the local file only on the next Save.
    /// </summary>
    public void OnSavedGameDataRead(SavedGameRequestStatus status, byte[] data)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            string serializedData = Encoding.UTF8.GetString(data);
            PlayerData loadedData = PlayerData.FromJson(serializedData);
            if (loadedData != null)
            {
                SetPlayerData(loadedData, true);
            }
        }
        else
        {
            Debug.LogError("GPG Saved game data read fail! " + status);
        }
        CheckLoadMainScene();
    }

    /// <summary>
    /// A failed open is only logged; nothing retries the delete.
    /// </summary>
    private void OnOpenedGameToDelete(SavedGameRequestStatus status, ISavedGameMetadata game)
    {
        ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
        if (status == SavedGameRequestStatus.Success)
        {
            savedGameClient.Delete(game);
            return;
        }
        Debug.LogError("Could not delete game, error opening save file [" + status + "]");
    }

    private void CloudDelete()
    {
        // Signed-out players keep their cloud snapshot. This open does not use cloudSaveMode, so
        // it can overlap a save or load.
        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
            savedGameClient.OpenWithAutomaticConflictResolution("gameDataCloud", DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime, new Action<SavedGameRequestStatus, ISavedGameMetadata>(OnOpenedGameToDelete));
        }
    }

    private void CloudSave(string saveDataJson, PlayerData data)
    {
        // While another open is in flight, this call is dropped, and the JSON reaches the cloud
        // only with a later Save; the local file was already written.
        if (this.cloudSaveMode != CloudSaveMode.Idle)
        {
            return;
        }
        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            Debug.Log("GPG Cloud Save!");
            this.cloudJson = saveDataJson;
            this.cloudSaveMode = CloudSaveMode.Saving;
            OpenSavedGame("gameDataCloud");
            return;
        }
        Debug.LogError("GPG Play games not authenticated");
    }

    /// <summary>
    /// Merges loaded data into the current fields. Flags combine with OR, counters and scores keep
    /// the larger value, and tick fields keep the later time. For gold, local earned 1000 and spent
    /// 300 against cloud earned 1200 and spent 250 give 1200 and 300, a Gold of 900.
    /// </summary>
    private void SetPlayerData(PlayerData data, bool isCloudData)
    {
        this.AdsRemoved = (this.AdsRemoved || data.AdsRemoved);
        this.totalGoldEarned = Mathf.Max(data.totalGoldEarned, this.totalGoldEarned);
        this.totalGoldSpent = Mathf.Max(data.totalGoldSpent, this.totalGoldSpent);
        this.level = Mathf.Max(this.level, data.level);
        this.BestScoreLevel = Mathf.Max(this.BestScoreLevel, data.BestScoreLevel);
        this.CurrentScore = Mathf.Max(this.CurrentScore, data.CurrentScore);
        this.BestScore = Mathf.Max(this.BestScore, data.BestScore);
        this.BestDistance = Mathf.Max(this.BestDistance, data.BestDistance);
        this.Medal = Mathf.Max(this.Medal, data.Medal);
        this.MiniMedal = Mathf.Max(this.MiniMedal, data.MiniMedal);
        this.LastLogin = ((this.LastLogin > data.LastLogin) ? this.LastLogin : data.LastLogin);
        // Keeping the later time means an older copy cannot bring the daily reward forward.
        this.nextDailyReward = ((this.nextDailyReward > data.nextDailyReward) ? this.nextDailyReward : data.nextDailyReward);
        // Only slots already in this object's lists are merged. Extra loaded slots are ignored,
        // and slots the loaded list lacks keep their local value.
        for (int i = 0; i < this.CharactersUnlocked.Count; i++)
        {
            if (i < data.CharactersUnlocked.Count)
            {
                this.CharactersUnlocked[i] = (this.CharactersUnlocked[i] || data.CharactersUnlocked[i]);
            }
        }
        for (int j = 0; j < this.WeaponUnlocked.Count; j++)
        {
            if (j < data.WeaponUnlocked.Count)
            {
                this.WeaponUnlocked[j] = (this.WeaponUnlocked[j] || data.WeaponUnlocked[j]);
            }
        }
        this.FirstDailyChest = (this.FirstDailyChest || data.FirstDailyChest);
        this.FirstCharaChest = (this.FirstCharaChest || data.FirstCharaChest);
        this.FirstCompletedTower = (this.FirstCompletedTower || data.FirstCompletedTower);
        this.FirstContinueUsed = (this.FirstContinueUsed || data.FirstContinueUsed);
        this.metersTraveled = Mathf.Max(data.metersTraveled, this.metersTraveled);
        this.killTotal = Mathf.Max(data.killTotal, this.killTotal);
        this.coinsCollected = Mathf.Max(data.coinsCollected, this.coinsCollected);
        this.blobsDefeated = Mathf.Max(data.blobsDefeated, this.blobsDefeated);
        this.goblinsDefeated = Mathf.Max(data.goblinsDefeated, this.goblinsDefeated);
        this.wizardsDefeated = Mathf.Max(data.wizardsDefeated, this.wizardsDefeated);
        this.breakTotal = Mathf.Max(data.breakTotal, this.breakTotal);
        this.deathTotal = Mathf.Max(data.deathTotal, this.deathTotal);
        this.fallTotal = Mathf.Max(data.fallTotal, this.fallTotal);
        this.numberOfChestsOpened = Mathf.Max(this.numberOfChestsOpened, data.numberOfChestsOpened);
        this.numberOfQuestCompleted = Mathf.Max(this.numberOfQuestCompleted, data.numberOfQuestCompleted);
        this.numberOfDailyRewardGot = Mathf.Max(this.numberOfDailyRewardGot, data.numberOfDailyRewardGot);
        this.CurrentQuestCounter = Mathf.Max(this.CurrentQuestCounter, data.CurrentQuestCounter);
        // Daily, quest-reset and device fields come only from the local file and overwrite rather
        // than merge, so a cloud copy never changes them.
        if (!isCloudData)
        {
            this.DailyBestScore = data.DailyBestScore;
            this.dailyChestFillup = data.dailyChestFillup;
            this.QuestSelected = data.QuestSelected;
            this.QuestRemaining = data.QuestRemaining;
            this.ResetDailyChestDate = data.ResetDailyChestDate;
            this.DayOfReset = data.DayOfReset;
            this.HourOfReset = data.HourOfReset;
            this.MinuteOfReset = data.MinuteOfReset;
            this.SecondsOfReset = data.SecondsOfReset;
            this.completedOneQuest = data.justStarted;
            this.lowEndDevice = data.lowEndDevice;
            this.numbCheckLowEnd = data.numbCheckLowEnd;
        }
    }

    private void CloudLoad()
    {
        // A busy open returns here without calling CheckLoadMainScene. When signed out, the scene
        // load starts straight away from local data.
        if (this.cloudSaveMode != CloudSaveMode.Idle)
        {
            return;
        }
        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            Debug.Log("GPG Cloud load!");
            this.cloudSaveMode = CloudSaveMode.Loading;
            OpenSavedGame("gameDataCloud");
            return;
        }
        Debug.LogError("GPG Play games not authenticated");
        CheckLoadMainScene();
    }

    private void CheckLoadMainScene()
    {
        // Runs only on the splash scene and only once, so a later Load from another scene does not
        // reload the main scene.
        if (!this.firstLoadFinished && SceneManager.GetActiveScene().name == "SplashScene")
        {
            this.ChangeLanguage();
            this.firstLoadFinished = true;
            StartCoroutine(ProgressBar());
        }
    }

    /// <summary>
    /// Cycles the label through four texts, half a second each, and restarts itself while
    /// loadingtxt is set.
    /// </summary>
    private IEnumerator LoadingTextChange()
    {
        if (loadingtxt != null)
        {
            loadingtxt.text = "Loading.";
        }
        yield return new WaitForSeconds(0.5f);
        if (loadingtxt != null)
        {
            loadingtxt.text = "Loading..";
        }
        yield return new WaitForSeconds(0.5f);
        if (loadingtxt != null)
        {
            loadingtxt.text = "Loading...";
        }
        yield return new WaitForSeconds(0.5f);
        if (loadingtxt != null)
        {
            loadingtxt.text = "Loading";
        }
        yield return new WaitForSeconds(0.5f);
        if (loadingtxt != null)
        {
            StartCoroutine(LoadingTextChange());
        }
        yield break;
    }

    private IEnumerator ProgressBar()
    {
        // Each new run checks fbInitTries before the previous run increments it, so the check lags
        // by one. Tracing from 0: the first two runs both see 0, and the seventh sees 5. At most
        // six half-second waits, three seconds, pass before the scene load.
        if (!FB.IsInitialized && fbInitTries < 5)
        {
            yield return new WaitForSeconds(0.5f);
            StartCoroutine(ProgressBar());
            this.fbInitTries++;
            yield break;
        }
        // Build index 1 loads asynchronously. The display adds ten points to progress, so progress
        // 0.45 shows a fill of 0.55 and 55%.
        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(1);
        while (!asyncLoad.isDone)
        {
            progressBarImg.fillAmount = asyncLoad.progress + 0.1f;
            progresstxt.text = (Mathf.Round(asyncLoad.progress * 100f) + 10f).ToString() + "%";
            yield return new WaitForFixedUpdate();
        }
        yield break;
    }

    /// <summary>
    /// Local data merges first, onto the current field values. CloudLoad then merges the cloud copy
    /// on top and leads to the scene load. A missing local file skips straight to the cloud step.
    /// </summary>
    public void Load()
    {
        if (File.Exists(Application.persistentDataPath + "/gameData.dat"))
        {
            string text = File.ReadAllText(Application.persistentDataPath + "/gameData.dat", Encoding.UTF8);
            PlayerData loadedData = PlayerData.FromJson(text);
            if (loadedData != null)
            {
                SetPlayerData(loadedData, false);
            }
        }
        CloudLoad();
    }

    private enum CloudSaveMode
    {
        Idle,
        Saving,
        Loading
    }
}
