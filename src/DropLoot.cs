/*
 * Turns the end of an enemy or breakable object into rewards. Score goes to HighScore with a combo
 * multiplier, a kill or break is counted by type, pooled coins scatter around the object, and a
 * pooled floating label shows the points. DropDeath, DropSquish and DropFall are the entry points
 * and share the drop flag, so only the first one to run in a life scores and drops. SendPoints
 * also has its own pointing guard. OnEnable resets these per-life flags for reuse. Start must have
 * found the tagged HighScore, LootList and PointsList objects before any drop runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DropLoot : MonoBehaviour
{
    /// <summary>
    /// These are type flags. SendScoreDeath checks them in a fixed order and counts only the first
    /// one that is set. EightBall and GoldenKaktus also add special unlocks.
    /// </summary>
    public bool EightBall;
    public bool GoldenKaktus;
    public bool Blob;
    public bool Goblin;
    public bool Wizard;
    public bool Kaktus;
    public bool Pot;
    public bool Barrel;
    public bool Bomb;
    /// <summary>
    /// DropFall reads Pit together with damaged to choose the scoring. OnEnable clears it for each
    /// life.
    /// </summary>
    public bool Pit;
    public bool damaged;
    private HighScore scoreScript;

    public List<GameObject> Loot;
    private GameObject LootList;

    public GameObject PointDrop;
    /// <summary>
    /// Limits a life to one point award, shared between RibbonPoints and the drop methods.
    /// </summary>
    private bool pointing;
    public int points;
    private GameObject PointsList;
    /// <summary>
    /// The coin tier read by the drop methods. A value of 5 or more gives five coins on death, and
    /// 1 or less gives one coin.
    /// </summary>
    public int numberToDrop;
    /// <summary>
    /// Coins drop only when this is 0 or when Random.value exceeds it. With 0.25, about three kills
    /// in four drop coins.
    /// </summary>
    public float dropChance;
    /// <summary>
    /// The score multiplier. It is reset to 1 on enable and is otherwise set from outside this
    /// class.
    /// </summary>
    public int combo;

    /// <summary>
    /// drop marks that this life has already paid out. squish makes CoDrop call OnSquish on every
    /// coin it places.
    /// </summary>
    private bool drop;
    private bool squish;

    private void Start()
    {
        scoreScript = GameObject.FindGameObjectWithTag("Generation").GetComponent<HighScore>();
        PointsList = GameObject.FindGameObjectWithTag("PointsList");
        LootList = GameObject.FindGameObjectWithTag("LootList");
    }

    private void OnEnable()
    {
        // Resets every per-life flag so a pooled object scores and drops again after reactivation.
        combo = 1;
        pointing = false;
        squish = false;
        drop = false;
        Pit = false;
    }

    void SendPoints(bool hole)
    {
        if (!pointing)
        {
            pointing = true;
            StartCoroutine(CoSendPoints(hole));
        }
    }

    /// <summary>
    /// Awards normal points without a death. The pointing guard still limits this to once per life.
    /// </summary>
    public void RibbonPoints()
    {
        SendPoints(false);
    }

    IEnumerator CoSendPoints(bool hole)
    {
        // A fall into a hole adds two to the multiplier: 10 points at combo 1 give 30. The short
        // wait happens only on this path, before the label appears.
        if (hole)
        {
            scoreScript.pointScore = scoreScript.pointScore + (points * (combo + 2));
            yield return new WaitForSeconds(0.07f);
        }
        else
        {
            // A combo of 1 or less, including 0, gives plain points. At combo 3, 10 points add 30.
            if (combo > 1)
            {
                scoreScript.pointScore = scoreScript.pointScore + (points * combo);
            }
            else
            {
                scoreScript.pointScore = scoreScript.pointScore + points;
            }
        }
        // The label appears 0.1 units above the object. It uses the same hole flag, so its text
        // matches the score just added.
        StartCoroutine(CoPointDrop(new Vector3(0, 0.1f, 0), hole));
    }

    void SendScoreDeath()
    {
        // Only the first flag that is set counts. An object with none of these flags adds to no
        // statistic.
        if(Goblin)
        {
            scoreScript.GoblinDefeated += 1;
        }
        else if(Blob)
        {
            scoreScript.BlobDefeated += 1;
        }
        else if(Wizard)
        {
            scoreScript.WizardDefeated += 1;
        }
        else if (Kaktus)
        {
            scoreScript.KaktusDefeated += 1;
        }
        else if (Pot)
        {
            scoreScript.PotBroken += 1;
        }
        else if (Barrel)
        {
            scoreScript.BarrelBroken += 1;
        }
    }

    public void DropDeath()
    {
        if (!drop)
        {
            // Bombs give no points but still go through statistics and drops.
            if (!Bomb)
            {
                SendPoints(false);
            }
            SendScoreDeath();
            if(GoldenKaktus)
            {
                // Unlocks weapon 36 only the first time. It then writes PlayerPrefs so SwordCount
                // is 36 and WeaponRandom is 0.
                if(!GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>().WeaponUnlocked[36])
                {
                    GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>().WeaponUnlocked[36] = true;
                    PlayerPrefs.SetInt("WeaponRandom", 0);
                    PlayerPrefs.SetInt("SwordCount", 36);
                }
            }
            // Set before the roll, so a later squish or fall cannot count this kill again.
            drop = true;
            // Tiers by numberToDrop: values of 5 or more, 4, 3 and 2 give that many coins. A value
            // of 1, 0 or less still drops one coin 0.2 units above the object.
            if (dropChance == 0 || Random.value > dropChance)
            {
                if (numberToDrop >= 5)
                {
                    StartCoroutine(Drop5());
                }
                else if (numberToDrop >= 4)
                {
                    StartCoroutine(Drop4());
                }
                else if (numberToDrop >= 3)
                {
                    StartCoroutine(Drop3());
                }
                else if (numberToDrop >= 2)
                {
                    StartCoroutine(Drop2());
                }
                else
                {
                    StartCoroutine(CoDrop(new Vector3(0, 0.2f, 0)));
                }
            }
        }
    }


    public void DropSquish()
    {
        if (!drop)
        {
            if (!Bomb)
            {
                SendPoints(false);
            }
            SendScoreDeath();
            drop = true;
            // A squish pays one tier up, capped at five. numberToDrop of 4 or 5 gives five coins,
            // 3 gives four, 2 gives three, and anything lower gives two. squish is set only when
            // the roll passes.
            if (dropChance == 0 || Random.value > dropChance)
            {
                squish = true;
                if (numberToDrop >= 5)
                {
                    StartCoroutine(Drop5());
                }
                else if (numberToDrop >= 4)
                {
                    StartCoroutine(Drop5());
                }
                else if (numberToDrop >= 3)
                {
                    StartCoroutine(Drop4());
                }
                else if (numberToDrop >= 2)
                {
                    StartCoroutine(Drop3());
                }
                else
                {
                    StartCoroutine(Drop2());
                }
            }
        }
    }

    public void DropFall()
    {
        if (!drop)
        {
            // There are three cases. A damaged object falling into the Pit gives normal points. An
            // object not in the Pit gives hole points with combo + 2. An undamaged object in the
            // Pit, or an EightBall in the Pit, scores and counts nothing but still sets drop.
            if(Pit && damaged && !EightBall)
            {
                SendPoints(false);
                SendScoreDeath();
                scoreScript.EnemiesFall += 1;
            }
            else if(!Pit)
            {
                SendPoints(true);
                SendScoreDeath();
                scoreScript.EnemiesFall += 1;
            }
            drop = true;
            // An EightBall outside the Pit spawns one fresh Loot[0] instance outside the pool and
            // unlocks weapon 37 once. An EightBall in the Pit drops nothing.
            if(EightBall && !Pit)
            {
                Instantiate(Loot[0], this.transform.position, Quaternion.identity, LootList.transform);
                if (!GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>().WeaponUnlocked[37])
                {
                    GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>().WeaponUnlocked[37] = true;
                    PlayerPrefs.SetInt("WeaponRandom", 0);
                    PlayerPrefs.SetInt("SwordCount", 37);
                }
            }
            else if (!EightBall)
            {
                // Other objects use the same one-tier-up table as DropSquish, with no dropChance
                // roll, whether or not they fell into the Pit.
                if (numberToDrop >= 5)
                {
                    StartCoroutine(Drop5());
                }
                else if (numberToDrop >= 4)
                {
                    StartCoroutine(Drop5());
                }
                else if (numberToDrop >= 3)
                {
                    StartCoroutine(Drop4());
                }
                else if (numberToDrop >= 2)
                {
                    StartCoroutine(Drop3());
                }
                else
                {
                    StartCoroutine(Drop2());
                }
            }
        }
    }

    /// <summary>
    /// Each pattern starts its coins one physics step apart at fixed offsets from the object. This
    /// one places a coin on top, two to the sides and two below.
    /// </summary>
    private IEnumerator Drop5()
    {
        StartCoroutine(CoDrop(new Vector3(0, 0.35f, 0)));
        yield return new WaitForFixedUpdate();
        StartCoroutine(CoDrop(new Vector3(0.3f, 0.15f, 0)));
        yield return new WaitForFixedUpdate();
        StartCoroutine(CoDrop(new Vector3(-0.3f, 0.15f, 0)));
        yield return new WaitForFixedUpdate();
        StartCoroutine(CoDrop(new Vector3(0.2f, -0.15f, 0)));
        yield return new WaitForFixedUpdate();
        StartCoroutine(CoDrop(new Vector3(-0.2f, -0.15f, 0)));
    }

    private IEnumerator Drop4()
    {
        StartCoroutine(CoDrop(new Vector3(0.2f, 0.25f, 0)));
        yield return new WaitForFixedUpdate();
        StartCoroutine(CoDrop(new Vector3(-0.2f, 0.25f, 0)));
        yield return new WaitForFixedUpdate();
        StartCoroutine(CoDrop(new Vector3(0.2f, -0.2f, 0)));
        yield return new WaitForFixedUpdate();
        StartCoroutine(CoDrop(new Vector3(-0.2f, -0.2f, 0)));
    }

    private IEnumerator Drop3()
    {
        StartCoroutine(CoDrop(new Vector3(0, 0.25f, 0)));
        yield return new WaitForFixedUpdate();
        StartCoroutine(CoDrop(new Vector3(0.25f, -0.15f, 0)));
        yield return new WaitForFixedUpdate();
        StartCoroutine(CoDrop(new Vector3(-0.25f, -0.15f, 0)));
    }

    private IEnumerator Drop2()
    {
        StartCoroutine(CoDrop(new Vector3(0.2f, 0.15f, 0)));
        yield return new WaitForFixedUpdate();
        StartCoroutine(CoDrop(new Vector3(-0.2f, -0.15f, 0)));
    }

    IEnumerator CoDrop(Vector3 pos)
    {
        // Waits one physics step first, so the coin is placed relative to where the object stands
        // after that wait.
        yield return new WaitForFixedUpdate();
        // Reuses the first inactive child of LootList whose name equals the prefab's name. A new
        // coin is instantiated only when none is free.
        for (int i = 0; i < LootList.transform.childCount; i++)
        {
            if (LootList.transform.GetChild(i).name == Loot[0].name && LootList.transform.GetChild(i).gameObject.activeSelf == false)
            {
                // Pooled coins are placed at z 0 plus the offset.
                LootList.transform.GetChild(i).position = new Vector3(this.transform.position.x, this.transform.position.y, 0) + pos;
                // Mirrors the coin when the root object is flipped on x, else gives it the prefab's scale back.
                if (transform.root.localScale.x < 0)
                {
                    LootList.transform.GetChild(i).localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
                }
                else
                {
                    LootList.transform.GetChild(i).localScale = Loot[0].transform.localScale;
                }
                LootList.transform.GetChild(i).gameObject.SetActive(true);
                if (squish)
                {
                    // Child index 1 of the coin holds the GoldScript whose OnSquish is called.
                    LootList.transform.GetChild(i).GetChild(1).GetComponent<GoldScript>().OnSquish();
                }
                yield break;
            }
        }
        // Renamed to the exact prefab name, because Instantiate adds "(Clone)". This lets the pool
        // search above find it later.
        GameObject gold = Instantiate(Loot[0], this.transform.position + pos, Quaternion.identity, LootList.transform);
        gold.name = Loot[0].name;
        if (squish)
        {
            gold.transform.GetChild(1).GetComponent<GoldScript>().OnSquish();
        }
    }


    IEnumerator CoPointDrop(Vector3 pos, bool hole)
    {
        yield return new WaitForFixedUpdate();
        // Uses the same pooling as CoDrop: an inactive PointsList child named like PointDrop is
        // reused before a new one is made.
        for (int i = 0; i < PointsList.transform.childCount; i++)
        {
            if (PointsList.transform.GetChild(i).name == PointDrop.name && PointsList.transform.GetChild(i).gameObject.activeSelf == false)
            {
                PointsList.transform.GetChild(i).position = this.transform.position + pos;
                PointsList.transform.GetChild(i).gameObject.SetActive(true);
                GetPointText(PointsList.transform.GetChild(i), hole);
                yield break;
            }
        }
        GameObject point = Instantiate(PointDrop, this.transform.position + pos, Quaternion.identity, PointsList.transform);
        point.name = PointDrop.name;
        point.transform.position = this.transform.position + pos;
        GetPointText(point.transform, hole);
    }

    void GetPointText(Transform point, bool hole)
    {
        // Writes the same pair of values into two Text and two TextMeshProUGUI objects at fixed
        // child paths, so the label prefab must keep that hierarchy. Example: 10 points at combo 1
        // in a hole shows "+30", with 3 in place of {0} in the COMBO text.
        if (hole)
        {
            point.GetChild(0).GetComponent<Text>().text = "+" + (points * (combo + 2)).ToString();
            point.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = Language.Get("COMBO").Replace("{0}", (combo + 2).ToString());
            point.GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().text = "+" + (points * (combo + 2)).ToString();
            point.GetChild(0).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = Language.Get("COMBO").Replace("{0}", (combo + 2).ToString());
        }
        else
        {
            // Combo text appears only above combo 1. Otherwise both combo fields are emptied,
            // which also clears text left over from the pooled label's last use.
            if (combo > 1)
            {
                point.GetChild(0).GetComponent<Text>().text = "+" + (points * combo).ToString();
                point.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = Language.Get("COMBO").Replace("{0}", combo.ToString());
                point.GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().text = "+" + (points * combo).ToString();
                point.GetChild(0).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = Language.Get("COMBO").Replace("{0}", combo.ToString());
            }
            else
            {
                point.GetChild(0).GetComponent<Text>().text = "+" + points.ToString();
                point.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = string.Empty;
                point.GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().text = "+" + points.ToString();
                point.GetChild(0).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = string.Empty;
            }
        }
        
    }
}
