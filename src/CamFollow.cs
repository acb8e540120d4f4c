using System.Collections;
using System.Collections.Generic;
using UnityEngine;



// Script für Kamera und "CameraShake"
public class CamFollow : MonoBehaviour
{
  


    public bool Infinite;// Für Infinitymodus (braucht keine Begrenzung)


    public GameObject camDestination; // "Marker" für Kamera

    public Camera cam; // Hier ist nur die Kamera (auf Objekt "Kamera")

    public Camera camShake; // Andere Kamera Position

    public float distMax; // Position/Höhe, wo Kameraangle aufhört zu folgen

    public Vector3 Pos;


    bool follow, followingDown;
    public bool shake;
    Coroutine shaking;

    void Start()
    {
        Application.targetFrameRate = 60;
        cam = this.gameObject.GetComponent<Camera>(); //Hier wird "cam" zu der Kamera, die wir benutzen
        // The camera stops following upward at MaxNumber * 10 + 0.3, for example 5 gives 50.3.
        // Infinite mode uses a limit that is never reached.
        distMax = GameObject.FindGameObjectWithTag("Generation").GetComponent<HighScore>().MaxNumber * 10 + 0.3f; // Position/Höhe, wo Kameraangle aufhört zu folgen
        if (Infinite)
        {
            distMax = 100000000;
        }
        Pos = transform.position; // Position, in der die Kamera sein soll

    }

    // Gucken welche Methode gebraucht wird
    void FixedUpdate()
    {
            //"Marker"/"camDestination" bewegt sich zum Spieler
            camDestination.transform.position = Vector3.Lerp(camDestination.transform.position, new Vector3(0, PlayerScript.Instance.transform.position.y + 1.7f, 0), Time.deltaTime * 2 + 0.1f);


            //Wenn Spieler unter Bildschirms ist, kein Follow, andernfalls folgt Kamera Spieler nach unten und DistMax nicht erreicht ist
            if (this.transform.position.y < camDestination.transform.position.y && transform.position.y < distMax)
            {
                this.transform.position = Vector3.Lerp(this.transform.position, new Vector3(this.transform.position.x, camDestination.transform.position.y, this.transform.position.z), 0.1f + Time.deltaTime * 5);

            }
            else if (PlayerScript.Instance.transform.position.y < cam.ViewportToWorldPoint(new Vector3(0, 0.1f, 0)).y && followingDown == false)
            {
                //Wenn Ball nach unten weggeschleudert wird, folgt Kamera dem Spieler
                followingDown = true;
                StartCoroutine(FollowBallDown(0));
            }
    }
    


    /// <summary>
    /// Re-runs each physics step, easing down 8% toward the player, until the camera is below the
    /// player, the player falls, or the player aims again.
    /// </summary>
    IEnumerator FollowBallDown(float dist)
    {
        if (transform.position.y >= PlayerScript.Instance.transform.position.y + dist && !PlayerScript.Instance.fall)// Falls Spieler nicht mehr im Bild ist
        {
            transform.position = Vector3.Lerp(transform.position, new Vector3(transform.position.x, PlayerScript.Instance.transform.position.y + dist, transform.position.z), 0.08f);
            yield return new WaitForFixedUpdate();
            if (PlayerScript.Instance.aiming == true)//Wenn Spieler sich wieder bewegt, kein Follow
            {
                followingDown = false;
                yield break;
            }
            else
            {
                StartCoroutine(FollowBallDown(dist));
            }
        }
        else
        {
            followingDown = false;
        }
    }

    // Aufrufen des "ScreenShake" Schuttelns
    public void StartScreenShake(float duration, float magnitude)
    {
        // Kept only for a shake that starts, so DeathShake stops the one that is running.
        if (shake == false) shaking = StartCoroutine(ScreenShake(duration, magnitude));
    }
    //"Shake" reset vor allem falls Spiel fertig ist und Kameraschütteln um ist
    public void DeathShake()
    {
        if (shaking != null) StopCoroutine(shaking);
        shake = false;
        camShake.gameObject.transform.localPosition = Vector3.zero;
    }
    // Screen Shake!
    public IEnumerator ScreenShake(float duration, float magnitude)
    {

        // A shake that is already running blocks new ones, so overlapping blasts do not stack.
        if (shake == false)
        {
            shake = true;
       
                GameObject shakeCam = camShake.gameObject; //Hier camShake, die Kamera von der das Schuttelungen ausgehen...dabei wird das Hauptcam nicht geschüttelt

                float elapsed = 0.0f;


                Vector3 originalCamPos = shakeCam.transform.localPosition; //Gucken wann die Schütteln starten soll

                // The loop ends early while paused, since deltaTime would not advance.
                while (elapsed < duration && Time.timeScale != 0)
                {

                    elapsed += Time.deltaTime;

                    float percentComplete = elapsed / duration;
                    // Full strength for the first 75% of the duration, then fading linearly to 0.
                    // For example, at 87.5% the strength is 0.5.
                    float damper = 1.0f - Mathf.Clamp(4.0f * percentComplete - 3.0f, 0.0f, 1.0f);

                    // Berechnung wie Stark der Schuttelung soll, ohne Unendlich zu schuttelung...


                    float x = Random.value * 2.0f - 1.0f;
                    float y = Random.value * 2.0f - 1.0f;
                    x *= magnitude * damper;
                    y *= magnitude * damper;

                    shakeCam.transform.localPosition = new Vector3(originalCamPos.x + x, originalCamPos.y + y, originalCamPos.z);

                    yield return null;
                }
                yield return new WaitForSeconds(0.3f);

                // Resets to zero, not to the original position, so the shake camera is expected to
                // sit on the parent.
                shakeCam.transform.localPosition = Vector3.zero;

                shake = false;
           
        }
    }
}
