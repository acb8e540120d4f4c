/*
 * Samples the frame rate after a scene loads, at most three times in total as counted in
 * DataScript, and flags the device as low end if it runs under 30 fps, then reloads the
 * Infinite_Dungeon scene. Start gates and counts the check. CoStart opens a three-second window
 * after one second. Update measures frames in blocks of roughly one second inside that window.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class DetectLowEnd : MonoBehaviour {

    private int m_frameCounter = 0;
    private float m_timeCounter = 0.0f;
    private float m_lastFramerate = 0.0f;
    private float m_refreshTime = 1f;
    private int numbCheck;
    private bool checking;
    private DataScript data;

    // Start is called before the first frame update
    void Start()
    {
        data = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();
        if(!data.lowEndDevice && data.numbCheckLowEnd < 3)
        {
            data.numbCheckLowEnd++;
            StartCoroutine(CoStart());
        }
    }

    IEnumerator CoStart()
    {
        yield return new WaitForSeconds(1f);
        checking = true;
        yield return new WaitForSeconds(3);
        checking = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (checking)
        {
            if (m_timeCounter < m_refreshTime)
            {
                m_timeCounter += Time.deltaTime;
                m_frameCounter++;
            }
            else
            {
                // Example: 27 frames over 1.02 s gives about 26.5 fps, which is under 30, so the
                // flag is set and the scene reloads. The counters restart for the next block
                // either way.
                m_lastFramerate = m_frameCounter / m_timeCounter;
                m_frameCounter = 0;
                m_timeCounter = 0.0f;
                numbCheck++;
                if (m_lastFramerate < 30f)
                {
                    data.lowEndDevice = true;
                    SceneManager.LoadScene("Infinite_Dungeon");
                }
            }

        }
        
    }
}
