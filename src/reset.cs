using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Leaves the score screen and starts the tower again from the bottom floor by reloading the
/// scene.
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
        // The same values as a new run (Startgame.SetNumberOfFloors), and the continue offer
        // comes back.
        PlayerPrefs.SetInt("Health", 0);
        PlayerPrefs.SetInt("Level", 0);
        PlayerPrefs.SetInt("Continue", 0);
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
}
