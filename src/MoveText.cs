/*
 * Drives a title banner that slides in from the left until it is within minDist of x 0. When
 * flagged as banner, a tap outside uiMask colliders starts the game music, sends the banner off at
 * moveSpeed per frame and disables it one second later. A tutorial hand appears after 8 seconds
 * unless the banner leaves first.
 */
using UnityEngine;
using System.Collections;

public class MoveText : MonoBehaviour {

    public float minDist;
    private Vector3 startPos;
    public bool moveAway;
    public Vector3 moveSpeed;
    public bool reset;
    public bool banner;
    private Camera cam;
    public LayerMask uiMask;
    public GameObject grad, chest;
    public bool equipButton;
    public GameObject tutoHand;
    private GameObject EventSyst;

    void Start()
    {
        cam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        startPos = transform.localPosition;
        if (tutoHand != null)
        {
            StartCoroutine("ShowHand");

        }

        if(banner)
        {
            EventSyst = GameObject.FindGameObjectWithTag("EventSystem");
        }
    }

    IEnumerator Disable()
    {
        yield return new WaitForSeconds(1);
        gameObject.SetActive(false);
    }

    IEnumerator ShowHand()
    {
        yield return new WaitForSeconds(8);
        tutoHand.SetActive(true);
    }
	// Update is called once per frame
	void Update ()
    {
        if (Input.GetMouseButtonDown(0) && banner)
        {
            // A 0.1-unit ray from the tap's world point tests for a UI collider under the finger.
            RaycastHit2D hit = Physics2D.Raycast(cam.ScreenToWorldPoint(Input.mousePosition), Vector2.right, 0.1f, uiMask);
            if (!hit)
            {
                // Proceeds unless both the gradient and the chest are showing.
                if(!grad.activeSelf || !chest.activeSelf)
                {
                    if (PlayerScript.Instance.started && !OpenSelectScreen.isOpen && EventSyst.activeSelf)
                    {
                        banner = false;
                        moveAway = true;
                        
                        GameObject.FindGameObjectWithTag("AudioAmbiance").GetComponent<AudioAmbiance>().StartMusicNow();

                        StartCoroutine(Disable());

                        if (tutoHand != null)
                        {

                            // Stopped by name because it was started by name; the string form is
                            // needed for that.
                            StopCoroutine("ShowHand");
                            tutoHand.SetActive(false);
                        }

                    }
                }
               
            }

        }

        // Eases 10 percent toward x 0 each frame and stops once within minDist.
        if (transform.localPosition.x < -minDist && !moveAway)
        {
            
            transform.localPosition = Vector3.Lerp(transform.localPosition, new Vector3(0, transform.localPosition.y, transform.localPosition.z), 0.1f);
        }
        else if (moveAway)
        {
            transform.localPosition = transform.localPosition + moveSpeed;
        }
        
	}

    /// <summary>
    /// Restores the start position so a re-enabled banner slides in again.
    /// </summary>
    void OnDisable()
    {
        transform.localPosition = startPos;

    }
}
