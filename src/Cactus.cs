using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class Cactus : MonoBehaviour
{
    //Animator
    public Animator Anim;
    //Flash Scritp
    public Flash flash;
    //Baues für Schaden/Schock
    public bool damaged;
    public int comboDamaged;
    //Objekt lässt sich nicht schaden
    public bool invicible;
    //Baum
    public bool EightBall;
    //Flamme
    public bool flame;
    //Projektile
    public bool projectile;
    //Zeit bis man Schaden bekommt
    public float disTime;
    //Schadensstärke (alle ausser Flamme)
    public int strengh;
    //Baum
    public bool Kaktus;
    //Objektleben
    public int health;
    public int healthStart;
    //HealthScript (für Gegnerhealthbar)
    public HealthScript healthScript;
    //Runterfallen
    public bool fall;
    public bool squish;

    Rigidbody2D rb2d;
    float fallspeed;
    //Objekt erneut aktiviert
    public int enab;

    //Bomb
    public bool Bomb;
    public GameObject range;
    bool exploding;
    bool blowing;
    public float bombwait;
    float bombwaitstart;
    //Gameobjekte fuer KnockBack
    public GameObject[] Enemies;
    public GameObject[] Props;
    GameObject cam;
    //Drop Script (Optional)
    public DropLoot dropScript;
    //Geraeusche ausstrahlen
    public bool loopSound;
    AudioSource audi01;
    AudioSource audi02;
    public AudioClip audioDamaged;
    public List<AudioClip> audioDestroyed;
    public List<AudioClip> audioDisappear;
    public AudioClip fuse;
    public AudioClip Explode;
    public static float soundMultiplier;
    private HighScore scoreScript;
    private bool bounce;

    void PlaySound(AudioSource source, AudioClip sound, float pitch, float volume)
    {
        source.clip = sound;
        source.volume = volume * soundMultiplier;
        source.pitch = pitch;
        source.Play();
    }

    /// <summary>
    /// Re-runs itself every second for as long as the object is active: the child source plays
    /// while the object is between 7 units below and 10 units above the camera, and pauses outside
    /// that band.
    /// </summary>
    IEnumerator StartSound()
    {
        
        //Ob sich sichtfeld der Kamera gerade unter oder über dem Gegner befindet
        if (transform.position.y < (cam.transform.position + new Vector3(0, 10, 0)).y)
        {
            if (transform.position.y > (cam.transform.position + new Vector3(0, -7, 0)).y)
            {
                //Ton starten (wenn er grade nicht spielt)
                if (audi02.isPlaying == false)
                {
                    //Ton der aus dem Gegner kommt mit Lautstaerke davon mutiplizieren
                    audi02.volume *= soundMultiplier;
                    audi02.Play();
                }
            }
        }
        if (transform.position.y > (cam.transform.position + new Vector3(0, 10, 0)).y || transform.position.y < (cam.transform.position + new Vector3(0, -7, 0)).y)
        {
            if (audi02.isPlaying)
            {
                audi02.Pause();
            }
        }

        yield return new WaitForSeconds(1);

        StartCoroutine(StartSound());
        
    }

    //Schaden bekommen
    public void GetDamaged(int combo)
    {
        // Only objects with a Rigidbody2D, or a Kaktus, can enter the damaged state.
        if (rb2d != null || Kaktus)
        {
         
            // The first hit sets the combo. Further hits while still damaged keep the original
            // chain value.
            if (!damaged)
            {
                comboDamaged = combo;
                if (dropScript != null)
                {
                    dropScript.combo = comboDamaged;
                }
            }

            StartCoroutine(CoGetDamaged());
            
        }
    }

    /// <summary>
    /// damaged stays true at least 0.05 s and then until neither x nor y velocity exceeds 3. A
    /// Kaktus holds it 0.3 s longer. A bomb that is blowing keeps damaged true so it keeps hurting
    /// what it touches.
    /// </summary>
    IEnumerator CoGetDamaged()
    {
        
        damaged = true;
        yield return new WaitForSeconds(0.05f);
        if (rb2d != null)
        {
            // Fast movement in any direction extends the damaged state.
            while (Mathf.Abs(rb2d.velocity.y) > 3 || Mathf.Abs(rb2d.velocity.x) > 3)
            {
                yield return null;
            }
        }

        if (Kaktus)
        {
            yield return new WaitForSeconds(0.3f);
        }
        
        if (!blowing)
        {
            damaged = false;
        }

    }

    void Start()
    {
            audi01 = GetComponent<AudioSource>();
            // This is static, so the last prop to start sets the same value for every prop. A
            // stored 0 mutes all prop sounds.
            soundMultiplier = PlayerPrefs.GetInt("VolumeSound", 1);
            if (transform.childCount > 0)
            {
                // The child's AudioSource carries the loop and the bomb sounds. Without a child it
                // stays null.
                audi02 = transform.GetChild(0).GetComponent<AudioSource>();
            }
            bombwaitstart = bombwait;
        dropScript = GetComponent<DropLoot>();
        healthStart = health;
        rb2d = GetComponent<Rigidbody2D>();
        cam = GameObject.FindGameObjectWithTag("MainCamera");
        scoreScript = GameObject.FindGameObjectWithTag("Generation").GetComponent<HighScore>();


        if (loopSound)
        {
            StartCoroutine(StartSound());
        }
        

    }

    //Objekt unsichtbar?
    void OnEnable()
    {
        damaged = false;
        fall = false;
        
        if (enab > 0)
        {
            //Animationen falsch
            if (Anim != null)
            {
                if (transform.tag == "Props")
                {
                    FalseAnim();
                    Anim.SetTrigger("Restart");
                }
            }
            //Flash starten
            if (flash != null)
            {
                if (flash.gameObject.activeSelf)
                {
                    flash.StartCoroutine("Flashing");
                }
            }
            //Explosion "range" unsichtbar
            if (range != null)
            {
                range.SetActive(false);
            }
            //keine Bombe am explodieren
            blowing = false;
            //Explosions Timer
            bombwait = bombwaitstart;
            //Health zurück setzen
            health = healthStart;
            if (healthScript != null)
            {
                healthScript.ResetHearts();
            }
            //Objekt auf aktivierungs position setzen
            transform.localPosition = Vector3.zero;
            //Fall Geschwindigkeit  0
            fallspeed = 0;
            //Bool falsch
            fall = false;
            squish = false;
            //Alle Collider rein
            if (GetComponent<CircleCollider2D>() != null)
            {
                // Only one collider type is re-enabled: the circle if present, otherwise the box.
                GetComponent<CircleCollider2D>().enabled = true;
            }
            else if (GetComponent<BoxCollider2D>() != null)
            {
                GetComponent<BoxCollider2D>().enabled = true;
            }

            //Bombe ist nicht kinematic und explodiert
            if (Bomb)
            {
                exploding = false;
                GetComponent<Rigidbody2D>().isKinematic = false;
            }
            // The sound loop stopped when the object was deactivated.
            if (loopSound)
            {
                StartCoroutine(StartSound());
            }
        }

        //Mehr als ein mal aktivzert
        enab++;

    }

    /// <summary>
    /// Gives a small sideways push if the object is still touching the masked layer 0.1 s later,
    /// then allows the next bounce 0.1 s after that.
    /// </summary>
    IEnumerator BounceIt()
    {
        yield return new WaitForSeconds(0.1f);
        if (GetComponent<CircleCollider2D>().IsTouchingLayers(16384))
        {
            GetComponent<Rigidbody2D>().AddForce(new Vector2(1, 0));
        }
        
        yield return new WaitForSeconds(0.1f);
        bounce = false;
    }

    

    /// <summary>
    /// Caps velocity by halving any axis above 30 on each physics step, for example 40 becomes 20.
    /// </summary>
    void FixedUpdate()
    {
        //brechbarer Baum "8ball" (mit nur einer Zeile)
        if (EightBall)
        {
            if (GetComponent<CircleCollider2D>().IsTouchingLayers(16384))
            {
                if (bounce == false)
                {
                    bounce = true;
                    StartCoroutine(BounceIt());
                    
                }
            }
        }
        if (rb2d != null)
        {
            //velocity begrenzen
            if (Mathf.Abs(rb2d.velocity.y) > 30)
            {
                rb2d.velocity = new Vector2(rb2d.velocity.x, rb2d.velocity.y - rb2d.velocity.y / 2);
            }
            if (Mathf.Abs(rb2d.velocity.x) > 30)
            {
                rb2d.velocity = new Vector2(rb2d.velocity.x - rb2d.velocity.x / 2, rb2d.velocity.y);
            }

            // While falling, fallspeed is a growing downward push: it drops by 0.1 each step, added to y.
            // Velocity is damped by half above 7 sideways or 5 upward, and by a tenth otherwise.
            if (fall)
            {
                if (Mathf.Abs(rb2d.velocity.x) > 7 || rb2d.velocity.y > 5)
                {
                    rb2d.velocity = new Vector2(rb2d.velocity.x - rb2d.velocity.x / 2, rb2d.velocity.y - rb2d.velocity.y / 2 + fallspeed);
                    fallspeed -= 0.1f;
                }
                else
                {
                    rb2d.velocity = new Vector2(rb2d.velocity.x - rb2d.velocity.x / 10, rb2d.velocity.y - rb2d.velocity.y / 10 + fallspeed);
                    fallspeed -= 0.1f;
                }
            }
        }
        // Wenn es keinen rb2d gibt
        else if (fall)
        {
            // Without a Rigidbody2D, the transform moves directly, accelerating by 0.01 per step.
            transform.position = transform.position + new Vector3(0, fallspeed, 0);
            fallspeed -= 0.01f;
        }

    }

    /// <summary>
    /// Runs every physics step while overlapping, so flames deal strengh on every step of contact.
    /// </summary>
    void OnTriggerStay2D(Collider2D coll)
    {
        //Wenn es eine Flamme ist
        if (flame)
        {
            //auf Spieler
            if (coll.transform.tag == "Player")
            {
                //Richtung bestimmen und Knockback
                Vector2 force = coll.transform.position - transform.position;
                force.Normalize();
                coll.transform.GetComponent<Rigidbody2D>().AddForce(force * 100);
                coll.transform.GetComponent<PlayerScript>().Damage(strengh);
            }
            //auf Gegner
            else if (coll.transform.tag == "Enemy")
            {
                //Richtung bestimmen und Knockback
                Vector2 force = coll.transform.position - transform.position;
                force.Normalize();
                coll.transform.GetComponent<Rigidbody2D>().AddForce(force * 50);
                //wenn der Gegner nicht brennt
                if (coll.GetComponent<EnemyScript>().OnFire == false)
                {
                    coll.transform.GetComponent<EnemyScript>().Damage(strengh);
                    coll.transform.GetComponent<EnemyScript>().dropScript.combo++;
                }
                //Gegner brennt
                coll.GetComponent<EnemyScript>().OnFire = true;
            }
            //auf Props (Baum falls breakable)
            else if (coll.transform.tag == "Props")
            {
                //Richtung bestimmen und Knockback (falls es Rigidbody gibt
                if (projectile == false && coll.transform.GetComponent<Rigidbody2D>() != null)
                {
                    Vector2 force = coll.transform.position - transform.position;
                    force.Normalize();
                    coll.transform.GetComponent<Rigidbody2D>().AddForce(force * 50);
                }
                if (coll.GetComponent<Cactus>().Bomb)
                {
                    coll.GetComponent<Cactus>().Squish();
                }
                //Schaden falls es leben gibt (falls Health 0 wann ist Props inaktiv und bewegt nicht)
                if (coll.GetComponent<Cactus>().health > 0)
                {
                    coll.transform.GetComponent<Cactus>().Damage(strengh);
                    if (coll.transform.GetComponent<Cactus>().dropScript != null)
                    {
                        coll.transform.GetComponent<Cactus>().dropScript.combo++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// A Kaktus always deals strengh and a hard knockback. Any other prop only while damaged,
    /// dealing 1 damage and passing the combo on as comboDamaged + 1 so chain hits count up.
    /// </summary>
    void OnCollisionEnter2D(Collision2D coll)
    {
        
        //wenn es brennt oder etwas geschluck hat (Kaktus Spezial) auf alles, ausser Waende
        if (Kaktus || damaged)
        {
            //Schaden auf Spieler
            if (coll.transform.tag == "Player" && Kaktus)
            {
                //Wenn es kein projectil ist auf Rigidbodys
                if (projectile == false)
                {
                    Vector2 force = coll.transform.position - transform.position;
                    force.Normalize();
                    // Velocity is zeroed before the push so the knockback is the same regardless
                    // of prior motion.
                    coll.transform.GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
                    coll.transform.GetComponent<Rigidbody2D>().AddForce(force * 600);
                }
                coll.transform.GetComponent<PlayerScript>().Damage(strengh);
            }
            //Schaden auf Gegner
            else if (coll.transform.tag == "Enemy")
            {
                //Wenn es kein projectil ist auf Rigidbodys
                if (projectile == false)
                {
                    Vector2 force = coll.transform.position - transform.position;
                    force.Normalize();
                    //Falls verschlungen (sehr grosser Schaden) bseonderen Knockback
                    if (Kaktus)
                    {
                        coll.transform.GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
                        coll.transform.GetComponent<Rigidbody2D>().AddForce(force * 400);
                    }
                    else
                    {
                        coll.transform.GetComponent<Rigidbody2D>().AddForce(force * 50);
                    }
                }
                //Falls Verschlungen voller Schaden
                if (Kaktus)
                {
                    coll.transform.GetComponent<EnemyScript>().Damage(strengh);
                    coll.transform.GetComponent<EnemyScript>().dropScript.combo++;
                }
                else
                {
                    coll.transform.GetComponent<EnemyScript>().Damage(1);
                    coll.transform.GetComponent<EnemyScript>().GetDamaged(comboDamaged + 1);
                }
            }
            //Schaden auf Props (Baum falls breakable) ISt gleiche wie Schaden auf Gegner
            else if (coll.transform.tag == "Props")
            {
                // Props may lack a Rigidbody2D, so knockback is skipped for them, but damage still
                // applies.
                if (projectile == false && coll.transform.GetComponent<Rigidbody2D>() != null)
                {
                    Vector2 force = coll.transform.position - transform.position;
                    force.Normalize();
                    if (Kaktus)
                    {
                        coll.transform.GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
                        coll.transform.GetComponent<Rigidbody2D>().AddForce(force * 400);
                    }
                    else
                    {
                        coll.transform.GetComponent<Rigidbody2D>().AddForce(force * 50);
                    }
                }
                if (Kaktus)
                {
                    coll.transform.GetComponent<Cactus>().Damage(strengh);
                    if (coll.transform.GetComponent<Cactus>().dropScript != null)
                    {
                        coll.transform.GetComponent<Cactus>().dropScript.combo++;
                    }
                }
                else
                {
                    coll.transform.GetComponent<Cactus>().Damage(1);
                    coll.transform.GetComponent<Cactus>().GetDamaged(comboDamaged + 1);
                }
            }
        }


        if (invicible && audi01 != null)
        {
            PlaySound(audi01, audioDamaged, 1, 0.2f);
        }
    }

    public void ExplodeNOW()
    {
        StartCoroutine(BlowUp());
    }
    public void Squish()
    {
        // Once per life: a flame or stone that keeps touching would otherwise restart the blow-up every step.
        if (!squish)
        {
            StartCoroutine(CoSquish());
        }
    }
    /// <summary>
    /// A bomb squished by something lying on it explodes at once with no fuse wait. Other props
    /// collapse, are moved far off-screen so they vanish, then get deactivated for reuse.
    /// </summary>
    IEnumerator CoSquish()
    {
        squish = true;
        //Falls der Baum auf der Bombe liegt soll sie explodieren
        if (Bomb)
        {
            bombwait = 0;
            StopCoroutine("BlowUp");
            StartCoroutine("BlowUp");
        }
        else
        {
            //Schlauch Animation
            Anim.SetBool("Squish", true);
            //Baum schieben
            if (GetComponent<CircleCollider2D>() != null)
            {
                GetComponent<CircleCollider2D>().enabled = false;
            }
            else if (GetComponent<BoxCollider2D>() != null)
            {
                GetComponent<BoxCollider2D>().enabled = false;
            }
            yield return new WaitForSeconds(0.7f);
            // The x position is random, 200000 to 999000, so several hidden objects do not stack.
            transform.parent.position = new Vector3(1000 * Random.Range(200, 1000), -1000, 0);
            if (Anim != null)
            {
                Anim.SetTrigger("Restart");
            }
            yield return new WaitForSeconds(1);
            transform.parent.gameObject.SetActive(false);
        }
    }
    //falls Baum fallen gelassen wird
    public void Fall()
    {
        fall = true;
        //Nach 3 Sekunden soll der fall aufhoeren
        StartCoroutine(FallDeactivate());

        if (EightBall)
        {
            dropScript.DropFall();
        }
        
    }

    /// <summary>
    /// Falling lasts 3 s, after which the whole parent is returned to the pool.
    /// </summary>
    IEnumerator FallDeactivate()
    {
        yield return new WaitForSeconds(3);
        fall = false;

        if (Anim != null)
        {
            Anim.SetTrigger("Restart");
        }
        //falls projectile: die Flamme erneut auf das startfeuer setzen (damit das "flame"-script dieselbe ist)
        if (GetComponent<FlameScript>() != null)
        {
            GetComponent<FlameScript>().Restart();
            yield return new WaitForSeconds(0.5f);
        }

        transform.parent.gameObject.SetActive(false);
    }
    //Schaden (Explodierende Baeue erhalten somit ehnalls Schaden)
    public void Damage(int x)
    {
        //falls es nicht unverwundbar ist und noch nicht explodiert ist
        if (!invicible && !exploding)
        {
            //Flash starten
            if (flash.gameObject.activeSelf)
            {
                flash.StartCoroutine("Flashing");
            }
            //Schaden
            health -= x;
            healthScript.TakingDamage();
            if (audi01 != null)
            {
                PlaySound(audi01, audioDamaged, 1, 0.2f);
            }
            //Schlauch Animation
            if (Kaktus == false)
            {
                Anim.SetBool("Damaged", true);
            }
            //bei 0 Leben
            if (health <= 0)
            {
                //Falls Bombe und gerade nicht am explodieren
                if (Bomb && blowing == false)
                {
                    StartCoroutine("BlowUp");
                }
                else
                {
                    if (squish == false)
                    {
                        StartCoroutine("Death");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Loot drops only when the object is not falling. A falling or bomb object keeps its animation
    /// and is removed by FallDeactivate or BlowUp instead.
    /// </summary>
    IEnumerator Death()
    {
            
            //Zerbrech Animation
            Anim.SetBool("Damaged_Broken", true);
            if (audi01 != null)
            {
                // Random.Range with int arguments excludes the upper bound, so Count is a valid
                // limit, but an empty list throws.
                PlaySound(audi01, audioDestroyed[Random.Range(0, audioDestroyed.Count)], Random.Range(0.7f, 1), 0.2f);
            }
            yield return new WaitForSeconds(0.5f);
            if (dropScript != null)
            {
                if (fall == false)
                {
                    dropScript.DropDeath();
                }
            }
        //Collider aus; falls nicht fällt und keine Bombe verschwinden lassen
        if (GetComponent<CircleCollider2D>() != null)
        {
            GetComponent<CircleCollider2D>().enabled = false;
        }
        else if (GetComponent<BoxCollider2D>() != null)
        {
            GetComponent<BoxCollider2D>().enabled = false;
        }
            if (!fall && !Bomb)
            {

                //disrupted-Animation
                Anim.SetBool("Destroyed", true);
                if (audi01 != null)
                {
                    PlaySound(audi01, audioDisappear[Random.Range(0, audioDisappear.Count)], Random.Range(0.7f, 1), 0.1f);
                }
                yield return new WaitForSeconds(0.7f);
                transform.parent.position = new Vector3(1000 * Random.Range(200, 1000), -1000, 0);
                //Animationen falsch
                if (Anim != null)
                {
                    FalseAnim();
                    Anim.SetTrigger("Restart");
                }
                yield return new WaitForSeconds(1);
                transform.parent.gameObject.SetActive(false);
            }
    }

    void FalseAnim()
    {
        Anim.SetBool("Destroyed", false);
        Anim.SetBool("Damaged", false);
        Anim.SetBool("Damaged_Broken", false);
        Anim.SetBool("Squish", false);
    }

    //Wenn bombe am explodieren ist
    IEnumerator BlowUp()
    {
            // Counted when the fuse first starts, so a bomb that is caught by Fall still counts and a
            // squish restarting a lit fuse does not count it again.
            if (!blowing)
            {
                scoreScript.BombBroken++;
            }
            //Bomben-Radius aktivieren
            range.SetActive(true);
            //blowing wird benutzt damit der Schaden nicht von selbst aufhoert
            blowing = true;
            //Pffeisound
            if (audi02 != null)
            {
                PlaySound(audi02, fuse, 1, 0.2f);
            }
            //warten bis zur Explosion
            yield return new WaitForSeconds(bombwait);
            //Collider inaktiv
            GetComponent<CircleCollider2D>().enabled = false;
        //Bombe kinematic
        GetComponent<Rigidbody2D>().isKinematic = true;
            //damit der Schaden bleibt solange der Collider aktiv ist
            exploding = true;
            //Explosions Animation
            Anim.SetBool("Explode", true);
            //Explosion geraeuscht
            if (audi02 != null)
            {
                PlaySound(audi02, Explode, 1, 0.4f);
            }
            //bisschen warten (Explosions Animation startet)
            if (!squish)
            {
                // A squished bomb waits less before dealing the blast.
                yield return new WaitForSeconds(0.2f);
            }
            else
            {
                yield return new WaitForSeconds(0.07f);
            }


            cam.GetComponent<CamFollow>().StartScreenShake(0.2f, 0.2f);
            iOSHapticFeedback.Instance.Trigger(iOSHapticFeedback.iOSFeedbackType.ImpactHeavy);
            

        //Knockbacks, falls grade im Spiel
        if (fall == false)
        {
            //Gameobjekte finden
            Enemies = GameObject.FindGameObjectsWithTag("Enemy");
            Props = GameObject.FindGameObjectsWithTag("Props");
            //Knockbacks (wenn mehr als 1.7 entfernt, nichts passiert)
            if (Vector2.Distance(transform.position, PlayerScript._PlayerInstance.transform.position) < 1.7f)
            {
                Vector2 force = PlayerScript._PlayerInstance.transform.position - transform.position;
                force.Normalize();
                PlayerScript._PlayerInstance.transform.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                PlayerScript._PlayerInstance.transform.GetComponent<Rigidbody2D>().AddForce(force * 1000);
                PlayerScript._PlayerInstance.transform.GetComponent<PlayerScript>().Damage(strengh);
            }
            for (int i = 0; i < Enemies.Length; i++)
            {
                if (Vector2.Distance(transform.position, Enemies[i].transform.position) < 1.7f && Enemies[i] != transform.gameObject && Enemies[i].activeSelf)
                {
                    Vector2 force = Enemies[i].transform.position - transform.position;
                    force.Normalize();
                    Enemies[i].transform.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                    Enemies[i].transform.GetComponent<Rigidbody2D>().AddForce(force * 1000);
                    Enemies[i].transform.GetComponent<EnemyScript>().Damage(strengh);
                    Enemies[i].transform.GetComponent<EnemyScript>().GetDamaged(comboDamaged + 1);
                }
            }
            for (int i = 0; i < Props.Length; i++)
            {
                // Includes this bomb itself, which is tagged Props, but Damage does nothing here
                // because exploding is already set.
                if (Vector2.Distance(transform.position, Props[i].transform.position) < 1.7f)
                {
                    Vector2 force = Props[i].transform.position - transform.position;
                    force.Normalize();
                    if (Props[i].transform.GetComponent<Rigidbody2D>() != null)
                    {
                        Props[i].transform.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                        Props[i].transform.GetComponent<Rigidbody2D>().AddForce(force * 1000);
                    }
                    Props[i].transform.GetComponent<Cactus>().Damage(strengh);
                    Props[i].transform.GetComponent<Cactus>().GetDamaged(comboDamaged + 1);
                }
            }
        }
        else
        {
            yield break;
        }
        //kurz warten
        yield return new WaitForSeconds(0.5f);
            transform.parent.position = new Vector3(1000 * Random.Range(200, 1000), -1000, 0);
            FalseAnim();
            Anim.SetTrigger("Restart");
            yield return new WaitForSeconds(0.5f);
            range.SetActive(false);
            transform.parent.gameObject.SetActive(false);

    }
}
