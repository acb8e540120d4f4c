/*
 * Spawns the dungeon prefab for the saved floor. On the final floor it uses the last entry of
 * Dungeons. Otherwise it uses one of the first four entries, by which quarter of NumberFloors the
 * floor falls in. For those four it also gives the Generation on the prefab's first child a block
 * list chosen by floor mod 10. SetBlocks reads lvl, so it only works after Start has loaded it.
 */
using System.Collections.Generic;
using UnityEngine;


//Script that is used in the castle to create generations
public class CloudDungeon : MonoBehaviour
{
    public List<GameObject> Dungeons;
    public List<int> level_01;
    public List<int> level_02;
    public List<int> level_03;
    public List<int> level_04;
    public List<int> level_05;
    public List<int> level_06;
    public List<int> level_07;
    public List<int> level_08;
    public List<int> level_09;
    public List<int> level_10;

    private int lvl;

    public GameObject dung;


    void SetBlocks(GameObject dungeonBlocks)
    {
        // Example: lvl 23 gives 23 % 10 = 3, so level_04 is used. For a negative lvl, C# % is
        // negative, no branch matches and the list is left unchanged.
        if (lvl % 10 == 0)
        {
            // The list reference is shared, so changes made through Generation also show up in
            // this component's list.
            dungeonBlocks.transform.GetChild(0).GetComponent<Generation>().level_01 = level_01;
        }
        else if (lvl % 10 == 1)
        {
            dungeonBlocks.transform.GetChild(0).GetComponent<Generation>().level_01 = level_02;
        }
        else if (lvl % 10 == 2)
        {
            dungeonBlocks.transform.GetChild(0).GetComponent<Generation>().level_01 = level_03;
        }
        else if (lvl % 10 == 3)
        {
            dungeonBlocks.transform.GetChild(0).GetComponent<Generation>().level_01 = level_04;
        }
        else if (lvl % 10 == 4)
        {
            dungeonBlocks.transform.GetChild(0).GetComponent<Generation>().level_01 = level_05;
        }
        else if (lvl % 10 == 5)
        {
            dungeonBlocks.transform.GetChild(0).GetComponent<Generation>().level_01 = level_06;
        }
        else if (lvl % 10 == 6)
        {
            dungeonBlocks.transform.GetChild(0).GetComponent<Generation>().level_01 = level_07;
        }
        else if (lvl % 10 == 7)
        {
            dungeonBlocks.transform.GetChild(0).GetComponent<Generation>().level_01 = level_08;
        }
        else if (lvl % 10 == 8)
        {
            dungeonBlocks.transform.GetChild(0).GetComponent<Generation>().level_01 = level_09;
        }
        else if (lvl % 10 == 9)
        {
            dungeonBlocks.transform.GetChild(0).GetComponent<Generation>().level_01 = level_10;
        }
    }

    void Start()
    {
        lvl = PlayerPrefs.GetInt("Level");

        //if you are in the last dungeon spawn the las dungeon and set the chooselevel +1 for the hard dungeon
        if (lvl == PlayerPrefs.GetInt("NumberFloors"))
        {
            // The final floor gets chooselevel of Level + 1 and keeps its own blocks, because
            // SetBlocks isn't called.
            dung = Instantiate(Dungeons[Dungeons.Count - 1]);
            dung.transform.GetChild(0).GetComponent<Generation>().chooselevel = PlayerPrefs.GetInt("Level") + 1;
            dung.SetActive(true);
        }
        else if (lvl < PlayerPrefs.GetInt("NumberFloors") / 4)
        {
            dung = Instantiate(Dungeons[0]);
            dung.transform.GetChild(0).GetComponent<Generation>().chooselevel = 1;
            SetBlocks(dung);
            dung.SetActive(true);
        }
        else if (lvl < PlayerPrefs.GetInt("NumberFloors") / 4 * 2)
        {
            dung = Instantiate(Dungeons[1]);
            dung.transform.GetChild(0).GetComponent<Generation>().chooselevel = 1;

            SetBlocks(dung);
            dung.SetActive(true);
        }
        else if (lvl < PlayerPrefs.GetInt("NumberFloors") / 4 * 3)
        {
            dung = Instantiate(Dungeons[2]);
            dung.transform.GetChild(0).GetComponent<Generation>().chooselevel = 1;
            SetBlocks(dung);
            dung.SetActive(true);
        }
        // The last quarter runs up to the final floor, also when NumberFloors is not a multiple of 4.
        else if (lvl < PlayerPrefs.GetInt("NumberFloors"))
        {
            dung = Instantiate(Dungeons[3]);
            dung.transform.GetChild(0).GetComponent<Generation>().chooselevel = 1;

            SetBlocks(dung);
            dung.SetActive(true);
        }
    }
}
