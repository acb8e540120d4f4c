using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Leaves the score screen by reloading the scene: after a completed floor the reload builds the
/// next floor, otherwise the tower starts again from the bottom floor. BackToMenu leaves for the
/// menu instead.
/// </summary>
public class reset : MonoBehaviour
{
    public int level;
    public int DiamondValue;
    public bool DontShowInter;
    private DataScript data;

    private void Start()
    {
        data = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();
    }

    public void BackToBottom()
    {
        // A completed floor keeps Level, Health, the carried score and a used continue (EndLevel,
        // OverGame); otherwise the same values as a new run (Startgame.SetNumberOfFloors).
        if (!GameObject.FindGameObjectWithTag("GameOver").GetComponent<OverGame>().levelCompleted)
        {
            PlayerPrefs.SetInt("Health", 0);
            PlayerPrefs.SetInt("Level", 0);
            PlayerPrefs.SetInt("Continue", 0);
        }
        data.Save();

        if (DontShowInter || data.AdsRemoved)
        {
            DontShowInter = false;
        }
        else if (IronSource.Agent.isInterstitialReady())
        {
            IronSource.Agent.showInterstitial();
        }

        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Score screen button: loads the menu on the given screen (MenuCamera reads data.goToShop;
    /// 100 is the shop with the first-chest board). The next run starts through Startgame.
    /// </summary>
    public void BackToMenu(int screen)
    {
        data.goToShop = screen;
        data.Save();
        SceneManager.LoadScene("SettingsMenu");
    }
}
