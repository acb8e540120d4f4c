/*
 * Builds the floor-by-floor tower map shown between levels and animates the progress marker.
 * CoStart reads the level, floor count and tower from PlayerPrefs, shows that tower's scenery and
 * spawns labelled floor and path copies upward from the prefab path object. Labels are sprites
 * from numbers, written with one or two digits. From level 8 on, the map works in windows of 8
 * floors whose base is stored in pallier. On an exact multiple of 8, the map is built one window
 * lower and then slid down 8 units. MoveMarker and MoveDown only set targets, and Update eases the
 * marker and the floor stack toward them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TowerMap : MonoBehaviour
{
    public GameObject floorObj;
    public GameObject finalFloor;
    public GameObject pathObj;
    public GameObject UIFloor;
    public GameObject marker;
    public GameObject Background;

    public List<GameObject> Clouds;
    public List<GameObject> Backgrounds;
    public List<GameObject> Foregrounds;
    public List<Sprite> numbers;
    public float minDist;

    bool middle = false;

    int pallier;
    /// <summary>
    /// If set above zero in the inspector, the saved level is not read.
    /// </summary>
    public int lvl;
    /// <summary>
    /// Total floor count; a saved value of -1 means lvl + 10.
    /// </summary>
    int numberFloors;
    Vector3 markerTarget;
    Vector3 floorsTarget;

    AudioSource audi;
    void Start()
    {
        audi = this.GetComponent<AudioSource>();
        StartCoroutine(CoStart());
    }

    IEnumerator CoStart()
    {
        if (lvl == 0)
        {
            lvl = PlayerPrefs.GetInt("Level");
        }
        if (PlayerPrefs.GetInt("NumberFloors") == -1)
        {
            numberFloors = lvl + 10;
        }
        else
        {
            numberFloors = PlayerPrefs.GetInt("NumberFloors");
        }
        // The tower index picks the same slot in all three lists, so each list needs an entry for
        // every tower.
        Backgrounds[PlayerPrefs.GetInt("Tower")].gameObject.SetActive(true);
        Foregrounds[PlayerPrefs.GetInt("Tower")].gameObject.SetActive(true);
        Clouds[PlayerPrefs.GetInt("Tower")].gameObject.SetActive(true);
        Background = Backgrounds[PlayerPrefs.GetInt("Tower")].gameObject;
        pathObj.transform.GetChild(1).GetComponent<SpriteRenderer>().sprite = numbers[PlayerPrefs.GetInt("Tower")+1];
        if(lvl>8)
        {
            Background.SetActive(false);
        }
        // Past the last floor the whole map is deactivated and nothing else is built.
        if (lvl > numberFloors)
        {
            this.gameObject.SetActive(false);
        }
        else
        {
            if (lvl >= 8)
            {

                // lvl / 8 is already integer division, so this rounds lvl down to a multiple of 8:
                // 19 gives 16 and 16 stays 16.
                pallier = (int)(Mathf.Floor(lvl / 8)*8);
                if (lvl == pallier)
                {
                    pathObj.transform.GetChild(1).GetComponent<SpriteRenderer>().sprite = numbers[PlayerPrefs.GetInt("Tower") + 1];
                    // For an exact multiple, the base path is labelled as the first floor of the
                    // previous window: lvl 16 gives 9, and lvl 24 gives 17, shown as digits 1 and
                    // 7.
                    if ((1 + pallier - 8) > 9)
                    {
                        pathObj.transform.GetChild(2).GetComponent<SpriteRenderer>().sprite = numbers[(int)Mathf.Floor((1 + pallier - 8) / 10)];
                        pathObj.transform.GetChild(3).gameObject.SetActive(true);
                        pathObj.transform.GetChild(3).GetComponent<SpriteRenderer>().sprite = numbers[(1 + pallier - 8) % 10];
                    }
                    else
                    {
                        pathObj.transform.GetChild(2).GetComponent<SpriteRenderer>().sprite = numbers[(1 + pallier - 8) % 10];
                    }
                }
                else if (lvl > 8)
                {
                    pathObj.transform.GetChild(1).GetComponent<SpriteRenderer>().sprite = numbers[PlayerPrefs.GetInt("Tower") + 1];
                    // Otherwise the base path is labelled one above the window base: lvl 19 with
                    // pallier 16 gives 17.
                    if ((1 + pallier) > 9)
                    {
                        pathObj.transform.GetChild(2).GetComponent<SpriteRenderer>().sprite = numbers[(int)Mathf.Floor((1 + pallier) / 10)];
                        pathObj.transform.GetChild(3).gameObject.SetActive(true);
                        pathObj.transform.GetChild(3).GetComponent<SpriteRenderer>().sprite = numbers[(1 + pallier) % 10];
                    }
                    else
                    {
                        pathObj.transform.GetChild(2).GetComponent<SpriteRenderer>().sprite = numbers[(1 + pallier) % 10];
                    }
                }
                // Two extra floors are placed below the base at heights -1 and -2, labelled n and
                // n - 1. For lvl 16 that is 8 and 7, and they come into view after MoveDown.
                if (lvl == pallier && lvl > 8)
                {
                    int n = pallier - 8;
                    for (int i = 1; i < 3; i++)
                    {
                        GameObject fl = Instantiate(floorObj, this.transform.position, Quaternion.identity, UIFloor.transform);
                        fl.transform.localPosition = new Vector3(0, -1 * i, i);
                        GameObject path = Instantiate(pathObj, this.transform.position, Quaternion.identity, UIFloor.transform);
                        path.transform.localPosition = new Vector3(0, -1 * i, (i / 1000));
                        path.transform.GetChild(0).localPosition = new Vector3(path.transform.GetChild(0).localPosition.x, path.transform.GetChild(0).localPosition.y, -i);
                        path.transform.GetChild(1).GetComponent<SpriteRenderer>().sprite = numbers[PlayerPrefs.GetInt("Tower") + 1];
                        if ((-i + 1 + n) > 9)
                        {
                            path.transform.GetChild(2).GetComponent<SpriteRenderer>().sprite = numbers[(int)Mathf.Floor((-i + 1 + n) / 10)];
                            path.transform.GetChild(3).gameObject.SetActive(true);
                            path.transform.GetChild(3).GetComponent<SpriteRenderer>().sprite = numbers[(-i + 1 + n) % 10];
                        }
                        else
                        {
                            path.transform.GetChild(2).GetComponent<SpriteRenderer>().sprite = numbers[(-i + 1 + n) % 10];
                        }
                    }
                }
                else if (lvl == 8)
                {
                    pallier = (int)(Mathf.Floor(lvl / 8) * 8);
                }
                else
                {
                    pallier = (int)(Mathf.Floor(lvl / 8) * 8);
                    // Inside a window, the two floors below the base get labels pallier and
                    // pallier - 1; for lvl 19 that is 16 and 15.
                    for (int i = 1; i < 3; i++)
                    {
                        GameObject fl = Instantiate(floorObj, this.transform.position, Quaternion.identity, UIFloor.transform);
                        fl.transform.localPosition = new Vector3(0, 0 - 1 * i, i);
                        GameObject path = Instantiate(pathObj, this.transform.position, Quaternion.identity, UIFloor.transform);
                        path.transform.localPosition = new Vector3(0, 0 - 1 * i, 0);
                        path.transform.GetChild(0).localPosition = new Vector3(path.transform.GetChild(0).localPosition.x, path.transform.GetChild(0).localPosition.y, -i);
                        path.transform.GetChild(1).GetComponent<SpriteRenderer>().sprite = numbers[PlayerPrefs.GetInt("Tower") + 1];
                        if ((-i + 1 + pallier) > 9)
                        {
                            path.transform.GetChild(2).GetComponent<SpriteRenderer>().sprite = numbers[(int)Mathf.Floor((-i + 1 + pallier) / 10)];
                            path.transform.GetChild(3).gameObject.SetActive(true);
                            path.transform.GetChild(3).GetComponent<SpriteRenderer>().sprite = numbers[(-i + 1 + pallier) % 10];
                        }
                        else
                        {
                            path.transform.GetChild(2).GetComponent<SpriteRenderer>().sprite = numbers[(-i + 1 + pallier) % 10];
                        }
                    }
                }

            }
            int floorNumber;
            // At most 20 floors are spawned when many remain, and the final floor is left where it
            // is. Otherwise it is placed at the top. For 30 floors at lvl 19 with pallier 16,
            // floorNumber is 14 and the highest spawned label is 30.
            if ((numberFloors - lvl) > 20)
            {
                floorNumber = 20;
            }
            else if (numberFloors > 8 && lvl == pallier && lvl >= 8)
            {
                floorNumber = numberFloors - pallier+8;
                finalFloor.transform.localPosition = new Vector3(0, 1 * (numberFloors - pallier +8), 0);
            }
            else if (numberFloors > 8)
            {
                floorNumber = numberFloors - pallier;
                finalFloor.transform.localPosition = new Vector3(0, 1 * (numberFloors - pallier), 0);
            }
            else
            {
                floorNumber = numberFloors;
                finalFloor.transform.localPosition = new Vector3(0, 1 * numberFloors, 0);
            }
            // Shifts the window base down 8 so labels and marker match the lower build. Below 8,
            // pallier is still 0 and this branch is skipped.
            if (lvl == pallier && lvl >= 8)
            {
                pallier = pallier - 8;
                StartCoroutine(MoveDown());
            }
            // Floor i sits at height i and is labelled i + 1 + pallier; the prefab path at height
            // 0 is floor pallier + 1.
            for (int i = 1; i < floorNumber; i++)
            {
                GameObject fl = Instantiate(floorObj, this.transform.position, Quaternion.identity, UIFloor.transform);
                fl.transform.localPosition = new Vector3(0, 1 * i, -i);
                if (i < floorNumber)
                {
                    GameObject path = Instantiate(pathObj, this.transform.position, Quaternion.identity, UIFloor.transform);
                    path.transform.localPosition = new Vector3(0, 1 * i, i / 1000);
                    path.transform.GetChild(0).localPosition = new Vector3(path.transform.GetChild(0).localPosition.x, path.transform.GetChild(0).localPosition.y, i);
                    path.transform.GetChild(1).GetComponent<SpriteRenderer>().sprite = numbers[PlayerPrefs.GetInt("Tower") + 1];
                    if ((i + 1 + pallier) > 9)
                    {
                        path.transform.GetChild(2).GetComponent<SpriteRenderer>().sprite = numbers[(int)Mathf.Floor((i + 1 + pallier) / 10)];
                        path.transform.GetChild(3).gameObject.SetActive(true);
                        path.transform.GetChild(3).GetComponent<SpriteRenderer>().sprite = numbers[(i + 1 + pallier) % 10];
                    }
                    else
                    {
                        path.transform.GetChild(2).GetComponent<SpriteRenderer>().sprite = numbers[(i + 1 + pallier) % 10];
                    }
                }
            }
            if (lvl > 0)
            {
                // The marker starts lvl - 1 - pallier units up, beside the label for lvl, and
                // MoveMarker then aims one floor higher. For lvl 19 with pallier 16, it moves from
                // height 2 (label 19) to height 3 (label 20).
                marker.transform.localPosition = new Vector3(marker.transform.localPosition.x, marker.transform.localPosition.y + 1 * (lvl - 1 - pallier), marker.transform.localPosition.z);
                StartCoroutine(MoveMarker());
            }
            yield return null;
        }
    }

    IEnumerator MoveMarker()
    {
        Vector3 pos = new Vector3(marker.transform.localPosition.x, marker.transform.localPosition.y + 1, marker.transform.localPosition.z);
        yield return new WaitForSeconds(0.05f);
        // VolumeSound is an int defaulting to 1, so a stored 0 mutes this sound.
        audi.volume = audi.volume * PlayerPrefs.GetInt("VolumeSound", 1);
        audi.Play();
        markerTarget = pos;
    }

    IEnumerator MoveDown()
    {
        Vector3 pos = new Vector3(UIFloor.transform.localPosition.x, UIFloor.transform.localPosition.y - 8, UIFloor.transform.localPosition.z);
        yield return new WaitForSeconds(0.3f);
        floorsTarget = pos;
    }

    // Update is called once per frame
    void Update()
    {
        // Vector3.zero means no target has been set yet. Each frame covers 20% of the remaining
        // gap for the marker and 10% for the floors.
        if (marker.transform.localPosition != markerTarget && markerTarget != Vector3.zero)
        {
            marker.transform.localPosition = Vector3.Lerp(marker.transform.localPosition, markerTarget, .2f);
        }
        if (UIFloor.transform.localPosition != floorsTarget && floorsTarget != Vector3.zero)
        {
            UIFloor.transform.localPosition = Vector3.Lerp(UIFloor.transform.localPosition, floorsTarget, .1f);
        }
    }
}
