/*
 * Keeps one persistent instance across scenes. Whenever "Infinite_Dungeon" loads, it places a
 * medal marker at the player's best distance and one line per friend's score, each raised score/10
 * units. Friends' scores come from two leaderboards through Social and are cached. Later loads
 * redraw from the cache and only fetch while it is still empty. The sign-in state is also stored
 * in PlayerPrefs "DoNotSignIn": 1 when not authenticated, 0 when authenticated.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class CreateDungeonScores : MonoBehaviour
{
    public GameObject Highscoreline;
    public GameObject MedalLine;
    private DataScript data;

    public static CreateDungeonScores dungeonScoresScript;

    private Dictionary<string, int> cachedScores = new Dictionary<string, int>();
    public Dictionary<string, int> cachedBestScores = new Dictionary<string, int>();

    private void Awake()
    {
        // The first instance survives scene changes and subscribes to sceneLoaded once; any later
        // copy destroys itself.
        if (dungeonScoresScript == null)
        {
            //not logged in
            if (!GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated())
            {
                PlayerPrefs.SetInt("DoNotSignIn", 1);
            }// logged in?
            else if (GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated())
            {
                PlayerPrefs.SetInt("DoNotSignIn", 0);
            }

            DontDestroyOnLoad(gameObject);
            dungeonScoresScript = this;
            SceneManager.sceneLoaded += OnSceneLoaded;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "Infinite_Dungeon")
        {
            HandleNewScene();

            if (!GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated())
            {
                PlayerPrefs.SetInt("DoNotSignIn", 1);
            }// logged in?
            else if (GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated())
            {
                PlayerPrefs.SetInt("DoNotSignIn", 0);
            }

        }
    }

    private void Start()
    {
        // A first instance made in the dungeon was already handled by sceneLoaded, which set data.
        if (data == null)
            HandleNewScene();
    }

    private void HandleNewScene()
    {
        // Unity's == treats a destroyed object as null, so a DataScript from an unloaded scene is
        // looked up again by its "gameData" tag.
        if (data == null)
        {
            data = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();
            if (data == null)
            {
                return;
            }
        }
        // Nothing is drawn until there is a positive best distance.
        if(data.BestDistance > 0)
        {
            CreatePlayerScore(Language.Get("MAX_DISTANCE"), data.BestDistance);

            // Cached friend scores are redrawn straight away. A fetch happens only while the cache
            // is empty and the user is signed in. FetchBestScores only fills cachedBestScores and
            // draws nothing.
            if (cachedScores.Count > 0)
            {
                CreateUserScores();
            }
            else if (Social.localUser.authenticated)
            {
                FetchScores();
                FetchBestScores();
            }
        }
        
    }

    void FetchScores()
    {
        Dictionary<string, int> loadedScores = new Dictionary<string, int>();
        const string leaderboardId = "LEADERBOARD_ID_LAST_FLOOR";//last floor
        var leaderboard = Social.CreateLeaderboard();
        leaderboard.id = leaderboardId;
        leaderboard.userScope = UserScope.FriendsOnly;
        // The callback doesn't check success. When no scores come back, nothing is cached or
        // drawn. The local user's own entry is left out of the name lookup.
        leaderboard.LoadScores((bool success) =>
        {
            var scores = leaderboard.scores;
            if (scores.Length > 0)
            {
                var scoreIds = new List<string>();
                foreach (var score in scores)
                {
                    if (score.userID != Social.localUser.id)
                    {
                        scoreIds.Add(score.userID);
                    }
                }
                Social.LoadUsers(scoreIds.ToArray(), userProfiles =>
                {
                    foreach (var profile in userProfiles)
                    {
                        foreach (var score in scores)
                        {
                            // Each profile is matched to its score by user id. Two profiles with
                            // the same userName share one key, so the last one written wins.
                            if (score.userID == profile.id)
                            {
                                // The leaderboard value is cast to int, so a value outside int
                                // range wraps.
                                loadedScores[profile.userName] = (int)score.value;
                            }
                        }
                    }

                    ScoresFetched(loadedScores);
                });
            }
        });
    }
    void FetchBestScores()
    {
        Dictionary<string, int> loadedScores = new Dictionary<string, int>();
        const string leaderboardId = "LEADERBOARD_ID_LAST_LEVEL";//last level
        var leaderboard = Social.CreateLeaderboard();
        leaderboard.id = leaderboardId;
        leaderboard.userScope = UserScope.FriendsOnly;
        leaderboard.LoadScores((bool success) =>
        {
            var scores = leaderboard.scores;
            if (scores.Length > 0)
            {
                var scoreIds = new List<string>();
                foreach (var score in scores)
                {
                    if (score.userID != Social.localUser.id)
                    {
                        scoreIds.Add(score.userID);
                    }
                }
                Social.LoadUsers(scoreIds.ToArray(), userProfiles =>
                {
                    foreach (var profile in userProfiles)
                    {
                        foreach (var score in scores)
                        {
                            if (score.userID == profile.id)
                            {
                                loadedScores[profile.userName] = (int)score.value;
                            }
                        }
                    }

                    BestScoresFetched(loadedScores);
                });
            }
        });
    }

    private void BestScoresFetched(Dictionary<string, int> loadedScores)
    {
        int i = 0;
        // add newly loaded scores to the cachedBestScores dictionary.
        foreach (var pair in loadedScores)
        {
            cachedBestScores[pair.Key] = pair.Value;


            i++;
            // i counts after each add and the loop breaks when it passes 14, keeping the first 15
            // in Dictionary enumeration order.
            if (i > 14)
                break;
        }
    }

    void ScoresFetched(Dictionary<string, int> loadedScores)
    {
        // add newly loaded scores to the cachedScores dictionary.
        foreach (var pair in loadedScores)
        {
            cachedScores[pair.Key] = pair.Value;
        }

        // Drawing happens only after the new scores are merged into the cache.
        CreateUserScores();
    }

    void CreateUserScores()
    {
        var i = 0;
        foreach (var pair in cachedScores)
        {
            CreateHighScoreInDungeon(pair.Key, pair.Value);

            //creates a list of the 15 best players
            i++;
            if (i > 14)
                break;
        }
    }

    void CreateHighScoreInDungeon(string userName, int score)
    {
        var userTile = Instantiate(Highscoreline, Vector3.zero, Quaternion.identity);

        //spawn the leaderboard depended on his position
        userTile.transform.position += new Vector3(0, score/10, 0);



        // The name goes on both the label and its child label; the distance text below is set the
        // same way.
        userTile.transform.GetChild(0).GetChild(0).GetComponent<TMPro.TextMeshProUGUI>().text = userName;
        userTile.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<TMPro.TextMeshProUGUI>().text = userName;

        userTile.transform.GetChild(0).GetChild(1).GetComponent<UnityEngine.UI.Text>().text = score.ToString() + "m";
        userTile.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<UnityEngine.UI.Text>().text = score.ToString() + "m";
    }


    void CreatePlayerScore(string userName, int score)
    {
        var medal= Instantiate(MedalLine, Vector3.zero, Quaternion.identity);

        //spawn the Medall depended on his position
        medal.transform.position += new Vector3(0, score / 10, 0);

        // The medal prefab keeps its texts under child 3, not child 0 as in Highscoreline.
        medal.transform.GetChild(3).GetChild(0).GetComponent<TMPro.TextMeshProUGUI>().text = userName;
        medal.transform.GetChild(3).GetChild(0).GetChild(0).GetComponent<TMPro.TextMeshProUGUI>().text = userName;

        medal.transform.GetChild(3).GetChild(1).GetComponent<UnityEngine.UI.Text>().text = score.ToString() + "m";
        medal.transform.GetChild(3).GetChild(1).GetChild(0).GetComponent<UnityEngine.UI.Text>().text = score.ToString() + "m";
    }


}
