/*
 * After a short delay, reads the stored medal count from the shared data object and shows the
 * matching medal, or the last medal labelled with the overflow count.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class ActivateMedal : MonoBehaviour
{
    DataScript data;

    public List<GameObject> Medals;
    public int MedalStart;
    void Start()
    {
        data = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();
        StartCoroutine(CoStart());
    }
    IEnumerator CoStart()
    {
        yield return new WaitForSeconds(0.1f);
        MedalStart = data.Medal;
        if (data.Medal < Medals.Count - 1)
        {
            Medals[data.Medal].SetActive(true);
        }
        else if (data.Medal >= Medals.Count - 1)
        {
            Medals[Medals.Count - 1].SetActive(true);
            // With 5 medals and a medal count of 6, the last medal (index 4) shows 6 - 3 = 3; a
            // count of exactly 4 also lands here and shows 1.
            Medals[Medals.Count - 1].transform.GetChild(0).GetChild(0).GetComponent<UnityEngine.UI.Text>().text = (data.Medal - (Medals.Count - 2)).ToString();
        }
    }
}
