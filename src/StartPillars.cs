using UnityEngine;

/// <summary>
/// Start pillars show only on level 0, the first floor of a run.
/// </summary>
public class StartPillars : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        if (PlayerPrefs.GetInt("Level") != 0)
        {
            this.gameObject.SetActive(false);
        }
    }
}
