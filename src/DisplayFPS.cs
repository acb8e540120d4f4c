/*
 * Draws a red frame-time and fps readout in the top-left corner from a running average of
 * Time.deltaTime, so single slow frames move it only a little.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisplayFPS : MonoBehaviour
{
    float deltaTime = 0.0f;

    void Update()
    {
        // Moves 10% of the way toward each new frame time. A steady 16.7 ms frame shows as "16.7
        // ms (60 fps)".
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
    }

    void OnGUI()
    {
        int w = Screen.width, h = Screen.height;

        GUIStyle style = new GUIStyle();

        Rect rect = new Rect(0, 0, w, h * 2 / 100);
        style.alignment = TextAnchor.UpperLeft;
        style.fontSize = h * 7 / 100;
        style.normal.textColor = new Color(1f, 0, 0, 1f);
        float msec = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;
        string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
        GUI.Label(rect, text, style);
    }
}
