using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Medal progress display of the dungeon: one icon per full-ribbon medal and one per mini-ribbon
/// medal, lit up to the saved counts, plus the marker of the player's best distance.
/// </summary>
public class MedalTracker : MonoBehaviour
{
    public List<GameObject> Medals;
    public List<GameObject> MiniMedals;
    public GameObject best;
    DataScript data;

    void Start()
    {
        data = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();
        SetSliderMedal();
    }

    /// <summary>
    /// Icon i is shown once the count is above i; for example Medal 2 shows the first two icons.
    /// </summary>
    public void SetSliderMedal()
    {
        for (int i = 0; i < Medals.Count; i++)
        {
            Medals[i].SetActive(i < data.Medal);
        }
        for (int i = 0; i < MiniMedals.Count; i++)
        {
            MiniMedals[i].SetActive(i < data.MiniMedal);
        }
    }

    public void RemoveBest()
    {
        best.SetActive(false);
    }
}
