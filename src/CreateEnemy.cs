/*
 * Places one object at this spawner's position inside a shared container, then switches the
 * spawner off. OnEnable picks the container by flag and the object by a single random roll.
 * MakeEnemy reuses an inactive container child whose name matches the chosen prefab, or
 * instantiates a new one. Disable deactivates the spawner, so each later reactivation runs the
 * choice and placement again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CreateEnemy : MonoBehaviour
{
    public bool Coin;
    public LayerMask holeLayer;
    public bool BGlist;
    public bool Enemylist;
    public bool Proplist;
    public bool barrelGen;
    public bool pillarGen;
    public GameObject barrel;
    public GameObject enemy;
    /// <summary>
    /// Parent whose children form the pool. It is set by the first true flag, checked in the order
    /// BGlist, Enemylist, Proplist, Coin.
    /// </summary>
    GameObject containList;
    float multi = 0.9f;
    public float rdm;
    public bool OtherChoice;
    public List<GameObject> choiceList;

    public bool OtherSpecificChoice;
    public float otherSpecificChance;
    public List<GameObject> specificChoiceList;

    public List<GameObject> FlamePillars;

    public bool specialGen;
    public float specialGenChance;
    public GameObject specialObj;

    HighScore gen;
    GameObject enemyStart;

    void OnEnable()
    {
        // Done once per component. enemyStart is captured here, so it keeps the inspector value
        // across reactivations.
        if(gen == null)
        {
            gen = GameObject.FindGameObjectWithTag("Generation").GetComponent<HighScore>();
            enemyStart = enemy;
        }
        // Each reuse starts from the inspector's enemy, so no earlier pick is placed again.
        enemy = enemyStart;
        if (BGlist)
        {
            containList = GameObject.FindGameObjectWithTag("BGList");
        }
        else if (Enemylist)
        {
            containList = GameObject.FindGameObjectWithTag("EnemyList");
        }
        else if (Proplist)
        {
            containList = GameObject.FindGameObjectWithTag("PropList");
        }
        else if (Coin)
        {
            containList = GameObject.FindGameObjectWithTag("LootList");
        }
        else
        {
            print("look AT ME");
        }
        // One roll serves every chance test, and a branch fires when the roll is above its
        // threshold. A threshold is therefore the chance of skipping: specialGenChance 0.9 places
        // specialObj about one time in ten. Only the first passing branch applies.
        var rnd = Random.value;

        if (specialGen && (rnd > specialGenChance) && gen.eightballCreated == false)
        {
            // While this shared HighScore flag stays true, no spawner takes this branch again.
            gen.eightballCreated = true;
            enemy = specialObj;
        }
        else if(OtherSpecificChoice && (rnd > otherSpecificChance))
        {
            enemy = specificChoiceList[Random.Range(0, specificChoiceList.Count)];
        }
        else if (OtherChoice && (rnd > rdm))
        {
            enemy = choiceList[Random.Range(0, choiceList.Count)];
        }
        else if(gen != null && BGlist && OtherChoice && pillarGen)
        {
            enemy = FlamePillars[gen.theme];
        }
        else if (OtherChoice && barrelGen)
        {
            enemy = barrel;
        }
        StartCoroutine(MakeEnemy());
        StartCoroutine(Disable());
    }

    IEnumerator Disable()
    {
        // MakeEnemy waits one fixed step, which at Unity's default 0.02 s timestep ends before
        // this delay. Deactivating the object stops any coroutine still running on it.
        yield return new WaitForSeconds(0.1f);
        this.gameObject.SetActive(false);
    }

    IEnumerator MakeEnemy()
    {
        yield return new WaitForFixedUpdate();
        for (int i = 0; i < containList.transform.childCount; i++)
        {
            // Pool lookup by exact name: the first inactive child named like the chosen prefab is
            // moved here, shown and returned.
            if (containList.transform.GetChild(i).name == enemy.name && !containList.transform.GetChild(i).gameObject.activeSelf)
            {
                containList.transform.GetChild(i).position = new Vector3(this.transform.position.x, this.transform.position.y, 0);
                containList.transform.GetChild(i).localScale = this.transform.localScale;
                if (transform.root.localScale.x < 0)
                {
                    containList.transform.GetChild(i).localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
                }
                containList.transform.GetChild(i).gameObject.SetActive(true);
                if (!OtherChoice)
                {
                    containList.transform.GetChild(i).localScale = containList.transform.GetChild(i).localScale * multi;
                }
                yield break;
            }
        }

        GameObject copy = Instantiate(enemy, transform.position, Quaternion.identity, containList.transform);
        // Instantiate adds a suffix to the clone's name. Resetting it lets the name match above
        // find this copy once it is inactive again.
        copy.name = enemy.name;
        copy.transform.localScale = transform.localScale;
        if (transform.root.localScale.x < 0)
        {
            copy.transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }
        if (!OtherChoice)
        {
            copy.transform.localScale = copy.transform.localScale * multi;
        }
    }
}
