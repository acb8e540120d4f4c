/*
 * Shows a running game clock as minutes, seconds and milliseconds, and drives enemy turns. The
 * first StartTurn starts the clock. Every StartTurn closes any open turn, collects tagged enemies
 * and stones, and makes them act one fixed step later. Half a second later it may raise the pit.
 * In infinite mode the pit's speed also steps up with the distance reached. Start must run before
 * StartTurn, because it fetches the text fields, camera, pit mover and HighScore.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ClockScript : MonoBehaviour {

	//Bool
	public bool timerRun;

	//Game Object Variables
	public GameObject timer;
	public GameObject finalTimer;
    
    //Text Variables
    Text Min, Sec, Milli;

	//int Variables
	float min, sec;
	float milli;

	//Time
	public float timeStart;
	public float timeTotal;
    public float PreTime;

    //Turn Variables
    public bool turnStarted, turnEnded;
    //Count the number of Turns
    public int numberTurn;


    //Pit
    public GameObject pit;
    public float pitSpeed;
    private MovingPIT movPit;
    //Script
    private HighScore highScore;

    public GameObject[] enemies;
    public GameObject[] stones;

    public List<GameObject> enemiesIN;

    public Camera cam;
    private bool firstStart;

    // Use this for initialization
    void Start () {
        PreTime = 0;

        Min = timer.transform.GetChild(0).GetComponent<Text>();
        Sec = timer.transform.GetChild(1).GetComponent<Text>();
        Milli = timer.transform.GetChild(2).GetComponent<Text>();

        movPit = pit.GetComponent<MovingPIT>();
        cam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();

        highScore = GameObject.FindGameObjectWithTag("Generation").GetComponent<HighScore>();

        Min = timer.transform.GetChild(0).GetComponent<Text>();
        Sec = timer.transform.GetChild(1).GetComponent<Text>();
        Milli = timer.transform.GetChild(2).GetComponent<Text>();

        SetTimer();
    }
	
	// Update is called once per frame
	void Update () {
		if(timerRun == true)
		{
            // Time since the first StartTurn, plus the PreTime offset.
            timeTotal = Time.time - timeStart + PreTime;

            SetTimer();
        }
	}

	void SetTimer()
	{
		//Set the Minutes, Seconds and Milliseconds on the Clock
		min = Mathf.Floor(timeTotal / 60);
		sec = Mathf.Floor(timeTotal - (min*60) );
		milli = ((timeTotal - (min*60) - sec) * 1000);

        Min.text = min.ToString("00");
        Sec.text = sec.ToString("00");
        Milli.text = milli.ToString("000");
    }

	public void StopTimer()
	{
		SetTimer();
	}

    public void StartTurn()
    {
        // firstStart keeps timeStart from being reset, so later turns don't restart the clock.
        if(!timerRun && !firstStart)
        {
            timerRun = true;
            firstStart = true;
            timeStart = Time.time;
        }

        // A turn that is still open is closed here, so it still counts in numberTurn.
        if (turnStarted == true)//if the last turn didnt ended the last one will end
        {
            EndTurn();
        }


        //Start a new turn
        turnStarted = true;

        enemies = GameObject.FindGameObjectsWithTag("Enemy");
        stones = GameObject.FindGameObjectsWithTag("EnemyStone");

        EnemyAttack();

        StartCoroutine(MovePitForward());

    }

    IEnumerator MovePitForward()
    {
        yield return new WaitForSeconds(0.5f);

        // The pit rises by pitSpeed only while it is more than 1.5 units below the camera, the
        // game isn't paused and some distance has been covered.
        if (pit.transform.position.y < cam.transform.position.y - 1.5f && Time.timeScale != 0 && highScore.distance > 0)
        {
            pit.transform.position = new Vector3(pit.transform.position.x, pit.transform.position.y + pitSpeed, pit.transform.position.z);
        }

        //move speed up
        if (!highScore.infinite)
            yield break;

        // The thresholds are checked from highest to lowest, and each speed guard stops a step
        // from being applied again or lowering the speed. Example: distance 2500 with speed 3 sets
        // speed 5.5 and maxpos 6; if speed is already 5.5, nothing changes.
        if(highScore.distance > 4400 && movPit.speed < 6f)
        {
            movPit.speed = 6;
            movPit.maxpos = 5;
        }
        else if(highScore.distance > 2000 && movPit.speed < 5.5f)
        {
            movPit.speed = 5.5f;
            movPit.maxpos = 6;
        }
        else if(highScore.distance > 500 && movPit.speed < 3)
        {
            movPit.speed = 3;
            movPit.maxpos = 7;
        }
           

    }

    public void EndTurn()
    {
        turnStarted = false;

        numberTurn++;
    }

    void EnemyAttack()
    {
        StartCoroutine(EnemyAttackCo());
    }

    IEnumerator EnemyAttackCo()
    {
        yield return new WaitForFixedUpdate();

        enemiesIN.Clear();

        // Only active enemies below camera height plus 10 that have Throw, Dash or rotate set are
        // added to this turn.
        for (int i = 0; i < enemies.Length; i++)
        {
            if(enemies[i].gameObject.activeSelf)
            if (enemies[i].transform.position.y < (cam.transform.position + new Vector3(0, 10, 0)).y && enemies[i].activeSelf)
            {
                if (enemies[i].GetComponent<EnemyScript>().Throw || enemies[i].GetComponent<EnemyScript>().Dash || enemies[i].GetComponent<EnemyScript>().rotate)
                {
                    enemiesIN.Add(enemies[i]);
                }
            }
        }

        //do the the enemys moves
        for (int i = 0; i < enemiesIN.Count; i++)
        {
            if (enemiesIN[i].gameObject.activeSelf)
                if (enemiesIN[i].tag == "Enemy")
                {
                    enemiesIN[i].GetComponent<EnemyScript>().Attack();
                    // Enemies without DashConstant are stunned right after attacking.
                    if (!enemiesIN[i].GetComponent<EnemyScript>().DashConstant)
                        enemiesIN[i].GetComponent<EnemyScript>().Stun();
                }
                   
        }

        //do the the stones moves
        for (int i = 0; i < stones.Length; i++)
        {
            // Stones without a StoneScript component are skipped.
            if (stones[i].gameObject.activeSelf)
                if (stones[i].tag == "EnemyStone")
                    if (stones[i].GetComponent<StoneScript>() != null)
                        stones[i].GetComponent<StoneScript>().MoveStone();
        }
    }
}
