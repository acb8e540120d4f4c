/*
 * Picks three different upgrades at random from the children of Swords, Shields and Consumables,
 * then animates them into the three slot positions when this menu is enabled. GenerateRandomList
 * fills randomList. OnEnable starts a fade-in of this object's sprite and, 0.1 s later, reads the
 * first three entries of randomList. So GenerateRandomList has to have run by then.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChooseUpgrades : MonoBehaviour
{
    public GameObject pos01;
    public GameObject pos02;
    public GameObject pos03;

    public GameObject Swords;
    public GameObject Shields;
    public GameObject Consumables;

    /// <summary>
    /// Pool of candidate upgrades; each pick is removed from it, so the three picks come from
    /// different entries.
    /// </summary>
    public List<GameObject> randomListALL = new List<GameObject>();

    public List<GameObject> randomList = new List<GameObject>();

    GameObject up01, up02, up03;


    public void GenerateRandomList()
    {
        //adding every upgrade to a list
        for (int i = 0; i < Swords.transform.childCount; i++)
        {
            randomListALL.Add(Swords.transform.GetChild(i).gameObject);
        }
        for (int i = 0; i < Shields.transform.childCount; i++)
        {
            randomListALL.Add(Shields.transform.GetChild(i).gameObject);
        }
        for (int i = 0; i < Consumables.transform.childCount; i++)
        {
            randomListALL.Add(Consumables.transform.GetChild(i).gameObject);
        }
        
        //get 3 randoms element with deleting the element
        int pick = 0;
        // Int Random.Range excludes the upper bound, so pick is always a valid index. For example,
        // with 10 upgrades the first pick is 0 to 9, and after removal the next is 0 to 8.
        for(int i =0; i < 3; i++)
        {
            pick = Random.Range(0, randomListALL.Count);
            randomList.Add(randomListALL[pick]);
            randomListALL.RemoveAt(pick);
        }


    }


    /// <summary>
    /// Little Animation for entering the Menu
    /// </summary>
    private void OnEnable()
    {
        StartCoroutine(OpacityUp());
        StartCoroutine(create());
    }

    IEnumerator create()
    {
        yield return new WaitForSeconds(0.1f);
        up01 = randomList[0];
        up02 = randomList[1];
        up03 = randomList[2];

        
        EnableUpgrade(up01);
        StartCoroutine(PlaceUpgrade(up01, pos01));
        EnableUpgrade(up02);
        StartCoroutine(PlaceUpgrade(up02, pos02));
        EnableUpgrade(up03);
        StartCoroutine(PlaceUpgrade(up03, pos03));

    }

    void EnableUpgrade(GameObject up)
    {
        up.SetActive(true);
        up.transform.position = this.transform.position;
        // Starts almost invisible so PlaceUpgrade can grow it towards 0.0004 while moving.
        up.transform.localScale = new Vector3(0.0001f, 0.0001f, 0.1f);
    }


    IEnumerator PlaceUpgrade(GameObject up, GameObject pos)
    {
        // Each fixed step covers 30% of the remaining distance: after one step 70% remains, after
        // ten about 2.8%. The loop ends once Unity's approximate Vector3 equality holds or the
        // upgrade has been deactivated.
        while (up.transform.position != pos.transform.position && up.activeSelf)
        {
            up.transform.position = Vector3.Lerp(up.transform.position, pos.transform.position, 0.3f);
            up.transform.localScale = Vector3.Lerp(up.transform.localScale, new Vector3(0.0004f, 0.0004f, 1), 0.3f);
            yield return new WaitForFixedUpdate();
        }
    }

    IEnumerator OpacityUp()
    {
        SpriteRenderer sprt = GetComponent<SpriteRenderer>();

        while (sprt.color.a < 0.7f)
        {
            // Sets the colour to dark blue each step and moves alpha 10% of the way towards 0.7.
            sprt.color = new Color(0f, 0f, 0.1f, Mathf.Lerp(sprt.color.a, new Color(0.9f, 1, 1, 0.7f).a, 0.1f));

            yield return new WaitForFixedUpdate();
        }
    }
}
