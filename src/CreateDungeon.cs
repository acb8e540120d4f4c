/*
 * On start, instantiates one dungeon prefab from the list at the saved "Tower" index. It chooses
 * the tutorial, easy, medium or hard list from saved progress, then from medal count. Infinite
 * mode always uses the easy list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class CreateDungeon : MonoBehaviour
{
    public bool Infinite;
    public List<GameObject> DungeonEasy;
    public List<GameObject> DungeonMedium;
    public List<GameObject> DungeonHard;
    public GameObject TutoDungeon;

    private DataScript data;

    //My Score
    private int FlagScore, ScoreNow;

    private void Start()
    {

        data = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();
        // FlagScore starts at 0 in each instance, so it takes FlagNow only when FlagNow is
        // positive.
        if (FlagScore < PlayerPrefs.GetInt("FlagNow"))
        {
            FlagScore = PlayerPrefs.GetInt("FlagNow");
        }

        // Example: FlagNow 150 on Level 3 gives ScoreNow 450.
        ScoreNow = FlagScore + PlayerPrefs.GetInt("Level") * 100;
        

        if (Infinite)
        {
            Instantiate(DungeonEasy[PlayerPrefs.GetInt("Tower")]);
        }
        else if(ScoreNow == 0 && !data.FirstDailyChest)
        {
            Instantiate(TutoDungeon);
        }
        else if (ScoreNow >= PlayerPrefs.GetInt("FlagStarted") + PlayerPrefs.GetInt("NumberFloors")*200)
        {
            Instantiate(DungeonHard[PlayerPrefs.GetInt("Tower")]);
        }
        else if (ScoreNow >= PlayerPrefs.GetInt("FlagStarted") + PlayerPrefs.GetInt("NumberFloors")*100)
        {
            Instantiate(DungeonMedium[PlayerPrefs.GetInt("Tower")]);
        }
        else if (data.Medal >= 4)
        {
            Instantiate(DungeonHard[PlayerPrefs.GetInt("Tower")]);
        }
        else if (data.Medal >= 2)
        {
            Instantiate(DungeonMedium[PlayerPrefs.GetInt("Tower")]);
        }
        else if(!data.FirstDailyChest)
        {
            Instantiate(DungeonEasy[PlayerPrefs.GetInt("Tower")]);
        }
        else
        {
            Instantiate(DungeonEasy[PlayerPrefs.GetInt("Tower")]);
        }

    }


}
