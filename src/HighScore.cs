/*
 * Tracks a run's stats. Distance comes from the player's height, other scripts increment the kill,
 * break and coin counters, and a score label is refreshed every physics step. SetQuestScore turns
 * the counters into QuestScore for the selected quest, can add this run's counts to lifetime
 * totals in DataScript, and always saves. Start must have run first, because data is looked up
 * there.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HighScore : MonoBehaviour
{
    public bool infinite;
    public int theme;

    public bool eightballCreated;
    public int MaxNumber;

    public Text score;
    public Text towerScore;

    public int EnemyDefeated;
    public int PotsDestroyed;
    public int CoinsCollected;
    public int MetersTraveled;

    public int BlobDefeated;
    public int GoblinDefeated;
    public int WizardDefeated;
    public int KaktusDefeated;

    public int PotBroken;
    public int BarrelBroken;
    public int BombBroken;
    public int EnemiesFall;

    public int pointScore;
    public int distance;
    public int scoreDisplay;
    public int QuestScore;
    int lvl;

    DataScript data;
    Text goldText;

    int FlagScore;
    int ScoreTower;
    int ScoreFloor;

    int medalMinus;
    // OverGame calls SetQuestScore several times per end: the stored totals are carried on the first call only.
    bool carried;

    public void SetQuestScore(bool dataSend)
    {
        // These totals are rebuilt from the per-type counters on every call, so the stored
        // addition for quests 11 and 12 does not pile up over repeated calls.
        EnemyDefeated = GoblinDefeated + BlobDefeated + WizardDefeated + KaktusDefeated;
        PotsDestroyed = PotBroken + BarrelBroken;
        if (data.QuestSelected == 0)
        {
            // Quest 0 counts only this run's distance.
            MetersTraveled = distance;
            QuestScore = MetersTraveled;
        }
        else if (data.QuestSelected == 1)
        {
            QuestScore = EnemyDefeated;
        }
        else if (data.QuestSelected == 2)
        {
            QuestScore = PotsDestroyed;
        }
        else if (data.QuestSelected == 3)
        {
            QuestScore = CoinsCollected;
        }
        else if (data.QuestSelected == 4)
        {
            MetersTraveled = distance;
            // Quests 4, 9 and 11–13 add a stored total from earlier runs to their counter; the
            // lifetime stats below take only this run's counts.
            MetersTraveled += PlayerPrefs.GetInt("PreviousDistance", 0);
            QuestScore = MetersTraveled;
        }
        else if (data.QuestSelected == 5)
        {
            QuestScore = GoblinDefeated;
        }
        else if (data.QuestSelected == 6)
        {
            QuestScore = BlobDefeated;
        }
        else if (data.QuestSelected == 7)
        {
            QuestScore = WizardDefeated;
        }
        else if (data.QuestSelected == 8)
        {
            QuestScore = BombBroken;
        }
        else if (data.QuestSelected == 9)
        {
            // Quests 9 and 13 add the stored total into the raw counter itself, so the carried
            // flag limits that to one addition.
            if (!carried) CoinsCollected += PlayerPrefs.GetInt("PreviousCoins",0);
            QuestScore = CoinsCollected;
        }
        else if (data.QuestSelected == 10)
        {
            QuestScore = KaktusDefeated;
        }
        else if (data.QuestSelected == 11)
        {
            EnemyDefeated += PlayerPrefs.GetInt("PreviousEnemies", 0);
            QuestScore = EnemyDefeated;
        }
        else if (data.QuestSelected == 12)
        {
            PotsDestroyed += PlayerPrefs.GetInt("PreviousPots", 0);
            QuestScore = PotsDestroyed;
        }
        else if (data.QuestSelected == 13)
        {
            if (!carried) BombBroken += PlayerPrefs.GetInt("PreviousBombs", 0);
            QuestScore = BombBroken;
        }
        else if (data.QuestSelected == 14)
        {
            QuestScore = EnemiesFall;
        }
        // Set after any quest, including ones that carry nothing.
        carried = true;

        if (dataSend == true)
        {
            data.metersTraveled += distance;
            data.killTotal += GoblinDefeated + BlobDefeated + WizardDefeated + KaktusDefeated;
            data.breakTotal += PotBroken + BarrelBroken;

            data.blobsDefeated += BlobDefeated;
            data.goblinsDefeated += GoblinDefeated;
            data.wizardsDefeated += WizardDefeated;
            
            // For quest 9, CoinsCollected holds the carried total, so the stored coins are taken
            // back out. With 40 stored and 12 this run, the counter reads 52 and the lifetime
            // total gains 12.
            data.coinsCollected += CoinsCollected - (data.QuestSelected == 9 ? PlayerPrefs.GetInt("PreviousCoins", 0) : 0);
        }

        // Saves even when dataSend is false.
        data.Save();

    }

    void Start()
    {
        data = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();
        goldText = GameObject.FindGameObjectWithTag("Gold").GetComponent<Text>();
        goldText.text = data.Gold.ToString();
        score = GameObject.FindGameObjectWithTag("Score").GetComponent<Text>();
        towerScore = GameObject.FindGameObjectWithTag("TowerScore").GetComponent<Text>();
        // Infinite mode leaves pointScore at 0 and flags the game-over script instead of taking
        // CurrentScore.
        if (infinite == false)
            pointScore = data.CurrentScore;
        else
            GameObject.FindGameObjectWithTag("GameOver").GetComponent<OverGame>().infiniteMode = true;

        StartCoroutine(GetCurrentScore());
    }

    IEnumerator GetCurrentScore()
    {
        // Distance is player y × 10, truncated; y = 12.37 gives 123. It only ever grows, and it
        // stops at MaxNumber × 100.
        if ((int)(PlayerScript._PlayerInstance.transform.position.y * 10) > distance && distance < MaxNumber * 100)
        {
            distance = (int)(PlayerScript._PlayerInstance.transform.position.y * 10);
            if (distance > (MaxNumber * 100))
            {
                distance = MaxNumber * 100;
            }
        }
        // If the sum is not positive, scoreDisplay keeps its last value, which is 0 at the start.
        if (distance + pointScore > 0)
        {
            scoreDisplay = distance + pointScore;
        }

        score.text = scoreDisplay.ToString();

        yield return new WaitForFixedUpdate();
        // Starts a fresh coroutine after every fixed update, so the label refreshes once per
        // physics step.
        StartCoroutine(GetCurrentScore());
    }
}
