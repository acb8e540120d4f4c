/*
 * Sends the saved best score and best distance to two leaderboards through Unity's Social API,
 * then opens the leaderboard UI. ReportScore sends only when the local user is authenticated and
 * logs the result in its callback.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class LeaderboardScript : MonoBehaviour {

	DataScript data;
	private const string GLOBAL_ID = "YOUR_GLOBAL_LEADERBOARD_ID";
	private const string BEST_ID = "YOUR_BEST_LEADERBOARD_ID";
 
	// Use this for initialization
	void Start ()
	{
		data = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();
	}

	public void ReportScore (long score, string leaderboardID)
	{
		// Logged before the authentication check, so the line appears even when nothing is sent.
		Debug.Log ("Reporting score " + score + " on leaderboard " + leaderboardID);
		if(Social.localUser.authenticated == true)
			Social.ReportScore (score, leaderboardID, success => {
				if(success)
				{
					Debug.Log("Reported score successfully");
				}
				else
				{
					Debug.Log("Failed to report score");
				}
				Debug.Log(success ? "Reported score successfully" : "Failed to report score");
				Debug.Log ("New Score:" + score);
			});
	}

	public void ShowLeaderboard ()
	{
		if(Social.localUser.authenticated == false)
        {
			// Authentication is asynchronous, so the reports below can run before it finishes and
			// then be skipped; a successful sign-in reports the bests again.
			Social.localUser.Authenticate((bool success) =>
			{
				if (success == true)
				{
					Debug.Log("Authentication successful");
					ReportScore(data.BestScore, BEST_ID);
					ReportScore(data.BestDistance, GLOBAL_ID);
				}
				else
					Debug.Log("Authentication failed");
			});
        }

		ReportScore(data.BestScore, BEST_ID);
		ReportScore(data.BestDistance, GLOBAL_ID);
		// Opens the UI whether or not sign-in succeeded.
		Social.ShowLeaderboardUI();

		

	}
}
