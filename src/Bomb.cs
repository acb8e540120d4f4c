/*
 * A bomb with a fuse: its first collision starts BlowUp, which lists the Enemy and Props objects,
 * waits 2 s and then shows the explosion. The player, each listed enemy and each listed prop
 * within 2 units has its velocity zeroed, is pushed directly away with force 1000 and takes
 * strengh damage; 0.1 s later the parent object is deactivated. OnEnable clears blowing, so a
 * reused bomb can go off again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Bomb : MonoBehaviour
{
    public int strengh;
    public GameObject explosion;
    public GameObject[] Enemies;
    public GameObject[] Props;
    bool blowing;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    void OnEnable()
    {
        blowing = false;
    }

    IEnumerator BlowUp()
    {
        // The lists are taken before the fuse delay, so objects that appear during the 2 s are not
        // hit.
        Enemies = GameObject.FindGameObjectsWithTag("Enemy");
        Props = GameObject.FindGameObjectsWithTag("Props");
        yield return new WaitForSeconds(2f);
        explosion.SetActive(true);
        if (Vector2.Distance(transform.position, PlayerScript._PlayerInstance.transform.position) < 2)
        {
            // The normalized direction makes the push the same size at any distance inside the
            // 2-unit radius.
            Vector2 direction = PlayerScript._PlayerInstance.transform.position - transform.position;
            direction.Normalize();
            PlayerScript._PlayerInstance.transform.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
            PlayerScript._PlayerInstance.transform.GetComponent<Rigidbody2D>().AddForce(direction * 1000);
            PlayerScript._PlayerInstance.transform.GetComponent<PlayerScript>().Damage(strengh);
        }
        for (int i = 0; i < Enemies.Length; i++)
        {
            if (Vector2.Distance(transform.position, Enemies[i].transform.position) < 2)
            {
                Vector2 direction = Enemies[i].transform.position - transform.position;
                direction.Normalize();
                Enemies[i].transform.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                Enemies[i].transform.GetComponent<Rigidbody2D>().AddForce(direction * 1000);
                Enemies[i].transform.GetComponent<EnemyScript>().Damage(strengh);
            }
        }
        // Every Props-tagged object is assumed to carry a Cactus; only those with a Rigidbody2D are pushed.
        for (int i = 0; i < Props.Length; i++)
        {
            if (Vector2.Distance(transform.position, Props[i].transform.position) < 2)
            {
                Vector2 direction = Props[i].transform.position - transform.position;
                direction.Normalize();
                if (Props[i].transform.GetComponent<Rigidbody2D>() != null)
                {
                    Props[i].transform.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                    Props[i].transform.GetComponent<Rigidbody2D>().AddForce(direction * 1000);
                }
                Props[i].transform.GetComponent<Cactus>().Damage(strengh);
            }
        }
        yield return new WaitForSeconds(0.1f);
        // The parent is hidden, not this object, so the whole bomb assembly disappears.
        transform.parent.gameObject.SetActive(false);
    }
    /// <summary>
    /// The first collision lights the fuse; later hits before the blow-up start no other.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D coll)
    {
        if (!blowing)
        {
            blowing = true;
            StartCoroutine(BlowUp());
        }
    }
}
