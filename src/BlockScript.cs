/*
 * Sets up one level block: it takes the background prefab from BackgroundSelect, activates one
 * trap child and gives every "Hole" child two background copies. It also starts a check, once a
 * second, that hides the block after the player has climbed more than 17 units above it. The trap
 * index is forced when CHOOSETRAP is set; otherwise it may be drawn from a quest list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BlockScript : MonoBehaviour
{
    public bool CHOOSETRAP;
    public int choosetrap;
    public GameObject background;
    public List<GameObject> Traps;
    public List<int> GoblinQuest;
    public List<int> BlobQuest;
    public List<int> WizardQuest;
    DataScript data;
    int rdm;
    bool timerIsActive;
    // Start is called before the first frame update
    void Start()
    {
        background = GameObject.FindGameObjectWithTag("Generation").GetComponent<BackgroundSelect>().background;
        data = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();
        {
            // When LastLogin is earlier than ResetDailyChestDate, timerIsActive skips the
            // quest-based trap choice below.
            if (data.LastLogin < data.ResetDailyChestDate)
            {
                timerIsActive = true;
            }
        }
        // Shared by both background copies, so both halves of a hole use the same variant.
        rdm = Random.Range(0, 2);
        if (CHOOSETRAP)
        {
            Traps[choosetrap].SetActive(true);
        }
        else if (Traps.Count > 0)
        {
            if(timerIsActive == false)
            {
                // For quests 5, 6 and 7, a 70% roll picks a Traps index from the matching quest
                // list. The roll is made only when the quest matches. Any other case draws from
                // index 1 up to Count − 1, so Traps[0] comes up only through CHOOSETRAP or a quest
                // list that contains 0.
                if (data.QuestSelected == 5 && Random.value < 0.7f)
                {
                    Traps[GoblinQuest[Random.Range(0, GoblinQuest.Count)]].SetActive(true);
                }
                else if (data.QuestSelected == 6 && Random.value < 0.7f)
                {
                    Traps[BlobQuest[Random.Range(0, BlobQuest.Count)]].SetActive(true);
                }
                else if (data.QuestSelected == 7 && Random.value < 0.7f)
                {
                    Traps[WizardQuest[Random.Range(0, WizardQuest.Count)]].SetActive(true);

                }
                else
                {
                    Traps[Random.Range(1, Traps.Count)].SetActive(true);
                }
            }
            else
            {
                Traps[Random.Range(1, Traps.Count)].SetActive(true);
            }

        }
        StartCoroutine(Disappear());
        for (int i = 0; i < transform.childCount; i++)
        {
            if (transform.GetChild(i).tag == "Hole")
            {
                GameObject bg = Instantiate(background, transform.position, Quaternion.identity);
                bg.GetComponent<RandomBackground>().rdm = rdm;
                // The copies are mirrored when the block's root is flipped on x.
                if (transform.root.lossyScale.x < 0)
                {
                    bg.transform.localScale = new Vector3(-1, 1, 1);
                }
                GameObject bg2 = Instantiate(background, transform.position, Quaternion.identity);
                bg2.GetComponent<RandomBackground>().rdm = rdm;
                if (transform.root.lossyScale.x < 0)
                {
                    bg2.transform.localScale = new Vector3(-1, 1, 1);
                    bg.transform.localScale = new Vector3(-1, 1, 1);
                }

                // The copies go under the hole's first and second children and are moved to local
                // z −0.001, just off the parent's plane.
                bg.transform.parent = transform.GetChild(i).transform.GetChild(0);
                bg2.transform.parent = transform.GetChild(i).transform.GetChild(1);
                bg.transform.localPosition = new Vector3(bg.transform.localPosition.x, bg.transform.localPosition.y, -0.001f);
                bg2.transform.localPosition = new Vector3(bg2.transform.localPosition.x, bg2.transform.localPosition.y, -0.001f);
            }
        }
    }

    /// <summary>
    /// Checks once a second. Example: a block at y 10 with the player at y 28 gives 18 &gt; 17, so
    /// the block is deactivated. The shared EmptyFloor object then moves to this block's position
    /// and shows BG[1] on its two children; otherwise the check schedules itself again.
    /// </summary>
    IEnumerator Disappear()
    {
        yield return new WaitForSeconds(1);
        if (PlayerScript._PlayerInstance.transform.position.y - transform.position.y > 17)
        {
            gameObject.SetActive(false);
            enabled = false;
            GameObject.FindGameObjectWithTag("EmptyFloor").transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = background.GetComponent<RandomBackground>().BG[1];
            GameObject.FindGameObjectWithTag("EmptyFloor").transform.GetChild(1).GetComponent<SpriteRenderer>().sprite = background.GetComponent<RandomBackground>().BG[1];
            GameObject.FindGameObjectWithTag("EmptyFloor").transform.position = transform.position;

            yield break;
        }
        StartCoroutine(Disappear());
    }
}
