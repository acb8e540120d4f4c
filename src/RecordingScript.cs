using UnityEngine;

/// <summary>
/// Records the run through Everyplay while the REC setting is on (pref REC, 1 by default), and
/// shows the replay miniature on the score screen.
/// </summary>
public class RecordingScript : MonoBehaviour
{
    public static RecordingScript Instance;
    /// <summary>
    /// Player position at the thumbnail: x, and y relative to the camera.
    /// </summary>
    public float PlayerPosX, PlayerPosY;
    public GameObject miniature;

    private void Awake()
    {
        Instance = this;
    }

    public void StartRecord()
    {
        if (PlayerPrefs.GetInt("REC", 1) == 1)
        {
            Everyplay.StartRecording();
        }
    }

    public void PauseRecord()
    {
        if (Everyplay.IsRecording())
        {
            Everyplay.PauseRecording();
        }
    }

    public void ResumeRecord()
    {
        if (Everyplay.IsPaused())
        {
            Everyplay.ResumeRecording();
        }
    }

    public void StopRecord()
    {
        if (Everyplay.IsRecording())
        {
            Everyplay.StopRecording();
        }
    }

    /// <summary>
    /// The miniature of the replay is shown only for a new best, and only when recording is on
    /// and the scene has one.
    /// </summary>
    public void ShowMiniature(bool isNewBest)
    {
        if (miniature != null)
        {
            miniature.SetActive(isNewBest && PlayerPrefs.GetInt("REC", 1) == 1);
        }
    }
}
