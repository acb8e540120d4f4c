/*
 * Moves a spawned stone block through a cycle of points and crushes characters caught between it
 * and a wall. Start spawns the stone prefab at the first point and caches the rigidbody and sound
 * player of its child at index 1. MoveStone, called from elsewhere, picks the next point, and
 * GoThere moves the stone a step per physics frame until it arrives. FixedUpdate casts short rays
 * along the travel direction from two child points of the stone. A wall hit near the camera shakes
 * the screen during a move, and a character hit together with a wall is pinned and squashed. The
 * moving flag blocks a new move until the current one ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StoneScript : MonoBehaviour
{
    /// <summary>
    /// Must hold at least one point, because Start reads points[0].
    /// </summary>
    public List<Transform> points;
    int pointIndex;
    public GameObject stone;
    /// <summary>
    /// The child at index 1 of the spawned prefab; every move, ray and sound uses it rather than
    /// the prefab root.
    /// </summary>
    public GameObject Stone;
    public Rigidbody2D rb2d;
    public float speedStart;
    public float speed;
    public LayerMask walls;
    public LayerMask chara;

    public Transform target;

    public bool moving = false;
    Vector3 checkDirection = Vector3.left;
    CamFollow cam;
    bool shake = false;
    PlayStoneSounds PSS;
    // Start is called before the first frame update
    void Start()
    {
        cam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<CamFollow>();
        // Spawned as a child of this object and given the same scale, so a negative scale mirrors
        // it as well.
        GameObject Stn = Instantiate(stone, points[0].position, Quaternion.identity, transform);
        Stn.transform.localScale = this.transform.localScale;
        Stone = Stn.transform.GetChild(1).gameObject;
        PSS = Stone.GetComponent<PlayStoneSounds>();
        rb2d = Stone.GetComponent<Rigidbody2D>();
        target = points[0];
        pointIndex = 0;
        // Direction of travel shared by all four rays; MoveStone recomputes it for each new
        // target.
        checkDirection = target.position - Stone.transform.position;
        moving = false;
        // A negative product means exactly one axis is mirrored. The two ray origins are then
        // reflected through the stone's centre.
        if ((transform.localScale.x*transform.localScale.y) < 0)
        {
            Stone.transform.GetChild(0).localPosition = -Stone.transform.GetChild(0).localPosition;
            Stone.transform.GetChild(1).localPosition = -Stone.transform.GetChild(1).localPosition;
        }
        transform.GetChild(0).GetChild(0).gameObject.SetActive(false);
        transform.GetChild(1).GetChild(0).gameObject.SetActive(false);

    }

    private void FixedUpdate()
    {
        RaycastHit2D hit1;
        RaycastHit2D hit2;
        // Wall rays reach 0.4 units and character rays reach 0.2, so a character must be closer
        // than the wall distance to count.
        hit1 = Physics2D.Raycast(Stone.transform.GetChild(0).position, checkDirection.normalized, 0.4f, walls);
        hit2 = Physics2D.Raycast(Stone.transform.GetChild(1).position, checkDirection.normalized, 0.4f, walls);
        Debug.DrawRay(Stone.transform.GetChild(0).position, checkDirection.normalized * 0.4f, Color.red);
        Debug.DrawRay(Stone.transform.GetChild(1).position, checkDirection.normalized * 0.4f, Color.red);

        RaycastHit2D CH1 = Physics2D.Raycast(Stone.transform.GetChild(0).position, checkDirection.normalized, 0.2f, chara);
        RaycastHit2D CH2 = Physics2D.Raycast(Stone.transform.GetChild(1).position, checkDirection.normalized, 0.2f, chara);

        if (hit1)
        {
            // The shake needs the stone within 5 units vertically of the camera, a hit on
            // something other than the stone itself, and an active move.
            if (Mathf.Abs(Stone.transform.position.y - cam.transform.position.y) < 5)
            {
                if (hit1.transform != Stone.transform && moving)
                {
                    StartCoroutine(ShakeWall());
                }
            }
        }
        
        // A character is squashed only in a physics step where a wall ray also hits, so a
        // character merely touched by the stone in open space is left alone.
        if ((hit1 && hit1.transform != Stone.transform) || (hit2 && hit2.transform!=Stone.transform))
        {
            if (CH1 || CH2)
            {
                // CH1 takes precedence, so at most one victim is squashed per step.
                if (CH1 && CH1.collider!=null )
                {
                    CH1.transform.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                    // The victim's velocity is zeroed and it is placed 0.2 units along the travel
                    // direction and 0.1 units above the stone's centre. It must have a
                    // Rigidbody2D.
                    CH1.transform.position = Stone.transform.position + new Vector3(checkDirection.normalized.x*0.2f, 0.1f, 0);
                    Squash(CH1.transform.gameObject);
                }
                else if (CH2 && CH2.collider != null)
                {
                    CH2.transform.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                    CH2.transform.position = Stone.transform.position + new Vector3(checkDirection.normalized.x * 0.2f, 0.1f, 0);
                    Squash(CH2.transform.gameObject);
                }
            }
            
        }
    }

    /// <summary>
    /// Plays the squish sound, then dispatches by tag. An object with any other tag only gets the
    /// sound, and each listed tag needs its matching component.
    /// </summary>
    void Squash(GameObject victim)
    {
        PSS.PlaySound(PSS.audi01, PSS.Squish, 1, 0.23f);
        if (victim.tag == "Player")
        {
            victim.GetComponent<PlayerScript>().Squish();
        }
        else if(victim.tag=="Enemy")
        {
            victim.GetComponent<EnemyScript>().Squish();
        }
        else if(victim.tag=="Props")
        {
            victim.GetComponent<Cactus>().Squish();
        }
    }

    IEnumerator ShakeWall()
    {
        // The flag turns calls within 0.5 s into no-ops, so repeated hits in FixedUpdate give one
        // sound and one shake per half second.
        if (!shake)
        {
            PSS.PlaySound(PSS.audi01, PSS.hitWall, 1, 0.2f);
            shake = true;
            cam.StartScreenShake(0.07f, 0.1f);
            yield return new WaitForSeconds(0.5f);
            shake = false;
        }
    }

    IEnumerator GoThere(Transform there)
    {
        // On the first step of a move the two ray origins are reflected, so the rays point ahead
        // in the new direction.
        if (!moving)
        {
            Stone.transform.GetChild(0).localPosition = -Stone.transform.GetChild(0).localPosition;
            Stone.transform.GetChild(1).localPosition = -Stone.transform.GetChild(1).localPosition;
        }
        moving = true;
        // Each step covers a fraction speed of the remaining gap, and speed grows by a third per
        // step, capped at 1 before the next step; with speedStart 0.3: 0.3, 0.4, 0.53...
        if (Vector3.Distance(Stone.transform.position, there.position) > 0.11f)
        {
            rb2d.MovePosition(Stone.transform.position + (there.position-Stone.transform.position)*speed);
            if(speed<1)
            {
                speed = speed + speed / 3;
            }
            if(speed>1)
            {
                speed = 1;
            }
            yield return new WaitForFixedUpdate();
            // Each step starts a fresh coroutine instead of looping. It passes the target field,
            // which MoveStone cannot change while moving is true.
            StartCoroutine(GoThere(target));
        }
        else
        {
            // Within 0.11 units the stone snaps onto the point and clears moving, so MoveStone
            // accepts the next call.
            Stone.transform.position = there.position;
            moving = false;
        }
    }

    public void MoveStone()
    {
        if (!moving)
        {
            pointIndex = pointIndex + 1;
            // Wraps around: with three points the index runs 0, 1, 2, 0.
            if (pointIndex > points.Count - 1)
            {
                pointIndex = 0;
            }
            target = points[pointIndex];
            checkDirection = target.position - Stone.transform.position;
            PSS.PlaySound(PSS.audi01, PSS.Move, 1, 0.2f);
            // Resetting speed here makes every move start slowly and accelerate again.
            speed = speedStart;
            StartCoroutine(GoThere(target));
        }
    }
}
