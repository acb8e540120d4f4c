/*
 * Builds the menu leaderboard from nine fixed localized entries, the local player's best score and
 * any friend scores cached on the "FriendsScores" object. The entries are sorted highest score
 * first, and one board is instantiated per entry, stacked downward in rank order. The list index
 * after sorting is the zero-based rank that decides each board's sprites and rank label. Finally
 * the menu camera's leaderboard scroll limit grows with the number of entries beyond ten.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System;
using UnityEngine.UI;

public class MenuLeaderboardScript : MonoBehaviour {
    /// <summary>
    /// Supplies BestScore for the local player's entry.
    /// </summary>
    private DataScript data;

    public GameObject Board;
    public GameObject AllBoards;

    /// <summary>
    /// Indices used by CreateBoard: BarSprites[0] player, [1] friend, [2..4] ranks 1 to 3;
    /// BubbleSprites[0] default, [1] player, [2..4] ranks 1 to 3; CrownSprites[0..2] ranks 1 to 3.
    /// </summary>
    public List<Sprite> BarSprites;
    public List<Sprite> BubbleSprites;
    public List<Sprite> CrownSprites;

    private List<LeaderboardPlayers> leaderboardPlayers = new List<LeaderboardPlayers>();

    private void Start()
    {
        data = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();

        leaderboardPlayers.Add(new LeaderboardPlayers(Language.Get("LEADERBOARD_PLAYER_01"), 15000, false, false));
        leaderboardPlayers.Add(new LeaderboardPlayers(Language.Get("LEADERBOARD_PLAYER_02"), 12500, false, false));
        leaderboardPlayers.Add(new LeaderboardPlayers(Language.Get("LEADERBOARD_PLAYER_03"), 9000, false, false));
        leaderboardPlayers.Add(new LeaderboardPlayers(Language.Get("LEADERBOARD_PLAYER_04"), 7500, false, false));
        leaderboardPlayers.Add(new LeaderboardPlayers(Language.Get("LEADERBOARD_PLAYER_05"), 6000, false, false));
        leaderboardPlayers.Add(new LeaderboardPlayers(Language.Get("LEADERBOARD_PLAYER_06"), 4000, false, false));
        leaderboardPlayers.Add(new LeaderboardPlayers(Language.Get("LEADERBOARD_PLAYER_07"), 3000, false, false));
        leaderboardPlayers.Add(new LeaderboardPlayers(Language.Get("LEADERBOARD_PLAYER_08"), 2000, false, false));
        leaderboardPlayers.Add(new LeaderboardPlayers(Language.Get("LEADERBOARD_PLAYER_09"), 1000, false, false));
        leaderboardPlayers.Add(new LeaderboardPlayers(Language.Get("YOU"), data.BestScore, true, false));

        CreateDungeonScores cds = GameObject.FindGameObjectWithTag("FriendsScores").GetComponent<CreateDungeonScores>();
        if(cds != null)
        {
            // Each cached pair becomes a friend entry, with the key as the name and the value as
            // the score.
            if (cds.cachedBestScores.Count > 0)
            {
                foreach (KeyValuePair<string, int> pair in cds.cachedBestScores)
                {
                    leaderboardPlayers.Add(new LeaderboardPlayers(pair.Key, pair.Value, false, true));
                }
            }
        }

        // Comparing p2 to p1 sorts descending; List.Sort is not stable, so entries with equal
        // scores may appear in either order.
        leaderboardPlayers.Sort((p1, p2) => p2.playerScore.CompareTo(p1.playerScore)); 
        for (int i = 0; i < leaderboardPlayers.Count; i++)
        {
            CreateBoard(leaderboardPlayers[i].playerName, leaderboardPlayers[i].playerScore, leaderboardPlayers[i].isPlayer, leaderboardPlayers[i].isFriend, i);
        }

        MenuCamera mc = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<MenuCamera>();
        // The fixed list has ten entries, so with three friends (13 entries) the limit is 4 + 3 =
        // 7.
        mc.YmaxLeader = 4 + (leaderboardPlayers.Count - 10);
    }
    private void CreateBoard(string playerName, int playerScore, bool isPlayer, bool isFriend, int playerRank)
    {
        GameObject tempBoard = Instantiate(Board);
        tempBoard.transform.parent = AllBoards.transform;
        // Boards step down by 0.9 per rank: rank 0 sits at y = 2, rank 3 at 2 - 2.7 = -0.7.
        tempBoard.transform.localPosition = new Vector3(0.1f, 2f - 0.9f * playerRank, 0f);
        // Non-friend names go to the TextMeshPro label at child 1 and its first child; friend
        // names instead use the legacy Text at child 2, and child 1 is hidden.
        if (!isFriend)
        {
            tempBoard.transform.GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>().text = playerName;
            tempBoard.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = playerName;
        }
        else
        {
            tempBoard.transform.GetChild(0).GetChild(1).gameObject.SetActive(false);
            tempBoard.transform.GetChild(0).GetChild(2).gameObject.SetActive(true);
            tempBoard.transform.GetChild(0).GetChild(2).GetComponent<Text>().text = playerName;
            tempBoard.transform.GetChild(0).GetChild(2).GetChild(0).GetComponent<Text>().text = playerName;
        }

        // Ranks 0 to 2 get bubble 2 + rank and crown[rank]; only rank 0 also turns on the crown's
        // extra child.
        if (playerRank <= 2)
        {
            tempBoard.transform.GetChild(1).GetComponent<SpriteRenderer>().sprite = BubbleSprites[2 + playerRank];
            tempBoard.transform.GetChild(1).GetChild(0).gameObject.SetActive(true);
            tempBoard.transform.GetChild(1).GetChild(0).GetComponent<SpriteRenderer>().sprite = CrownSprites[playerRank];
            if (playerRank == 0)
            {
                tempBoard.transform.GetChild(1).GetChild(0).GetChild(0).gameObject.SetActive(true);
            }
        }
        else
        {
            // From rank 3 on, a numeric label shows rank + 1, so rank 3 reads "4".
            tempBoard.transform.GetChild(1).GetComponent<SpriteRenderer>().sprite = BubbleSprites[0];
            tempBoard.transform.GetChild(0).GetChild(3).gameObject.SetActive(true);
            tempBoard.transform.GetChild(0).GetChild(3).GetComponent<TextMeshProUGUI>().text = (playerRank + 1).ToString();
            tempBoard.transform.GetChild(0).GetChild(3).GetChild(0).GetComponent<TextMeshProUGUI>().text = (playerRank + 1).ToString();
        }
        // A top-three bar takes priority over the friend and player colours, so a player or friend
        // in the top three gets the rank sprites.
        if (playerRank <= 2)
        {
            tempBoard.GetComponent<SpriteRenderer>().sprite = BarSprites[2 + playerRank];
        }
        else
        {
            // Ordinary entries below the top three keep the prefab's bar sprite.
            if (isFriend)
            {
                tempBoard.GetComponent<SpriteRenderer>().sprite = BarSprites[1];
            }
            else if (isPlayer)
            {
                tempBoard.GetComponent<SpriteRenderer>().sprite = BarSprites[0];
                tempBoard.transform.GetChild(1).GetComponent<SpriteRenderer>().sprite = BubbleSprites[1];
            }
        }
        // "N0" prints the score with the current culture's group separators and no decimals, for
        // example 15000 as "15,000" under en-US.
        tempBoard.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = playerScore.ToString("N0");
        tempBoard.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = playerScore.ToString("N0");
    }

    /// <summary>
    /// Plain record of one entry; isPlayer marks the local player and isFriend marks a cached
    /// friend score.
    /// </summary>
    public class LeaderboardPlayers
    {
        public string playerName;
        public int playerScore;
        public bool isPlayer;
        public bool isFriend;

        public LeaderboardPlayers(string NewplayerName, int NewplayerScore, bool NewisPlayer, bool NewisFriend)
        {
            playerName = NewplayerName;
            playerScore = NewplayerScore;
            isFriend = NewisFriend;
            isPlayer = NewisPlayer;
        }
    }
}
