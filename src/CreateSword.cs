/*
 * Builds the visible sword, shield or character under this transform from prefab lists held by the
 * UpgradeScript on the object tagged UpgradeSheet. The flags choose the list and the index: saved
 * PlayerPrefs counts for equipped gear, or SelectCharacter or LevelGacha for the unlock screens.
 * Start builds once for most modes, while the unlock modes and DungeonChara build in OnEnable each
 * time the object is shown. Most builds destroy the previous first child and then instantiate a
 * prefab at local zero. Sorting and colour changes to nested sprites are deferred one fixed step
 * through coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CreateSword : MonoBehaviour
{
    public bool UI;
    public int UIorder;
    public bool marker;
    public bool DungeonChara;

    public bool sword;
    public bool shield;

    public bool character;
    public bool characterUnlock;
    public SelectCharacter selectChara;
    public bool characterUnlockLevel;
    public bool hidden;

    LevelGacha levelGachaScript;

    /// <summary>
    /// The prefab list the current build indexes into. It is overwritten from UpgradeScript or
    /// SelectCharacter, except where marker keeps the inspector list.
    /// </summary>
    public List<GameObject> Item;
    public List<GameObject> SpriteList;
    public int itemCount;
    void Start()
    {
        // characterUnlock items are built only in OnEnable. Unity calls OnEnable before Start, so
        // levelGachaScript is already set when a characterUnlockLevel item is built here.
        if (!characterUnlock)
        {
            CreateGear();
        }
    }

    public void ChangeChara()
    {
        StartCoroutine(CoChangeChara());
    }

    private void OnEnable()
    {
        // Runs on every activation. DungeonChara adds a character through CreateChara, and the
        // unlock modes rebuild from the current selection; the level unlock looks up LevelGacha by
        // tag each time.
        if (DungeonChara)
        {
            CreateChara();
        }
        if (characterUnlock)
        {
            CreateGear();
        }
        if (characterUnlockLevel)
        {
            levelGachaScript = GameObject.FindGameObjectWithTag("LevelGacha").GetComponent<LevelGacha>();
            CreateGear();
        }
    }

    IEnumerator CoChangeChara()
    {
        // The old character is hidden first and the new one is instantiated as the last child.
        // Child 0 is destroyed only after that, and it is still the old one because new children
        // are appended.
        transform.GetChild(0).gameObject.SetActive(false);
        yield return new WaitForFixedUpdate();
        CreateChara();
        yield return new WaitForFixedUpdate();
        Destroy(transform.GetChild(0).gameObject);
    }



    public void CreateChara()
    {
        // Instantiates the saved character at local zero without removing an existing child. The
        // saved CharaCount is used directly as the index, so it must lie within the Characters
        // list.
        Item = GameObject.FindGameObjectWithTag("UpgradeSheet").GetComponent<UpgradeScript>().Characters;
        itemCount = PlayerPrefs.GetInt("CharaCount");
        GameObject prefab = Instantiate(Item[itemCount], new Vector3(), Quaternion.identity, this.gameObject.transform);
        prefab.transform.localPosition = new Vector3();
        prefab.transform.localRotation = Quaternion.identity;

    }



    public void CreateGear()
    {
        if (sword)
        {
            // Only UI holders replace their first child. Destroy takes effect at the end of the
            // frame, so the old and new items briefly coexist.
            if (transform.childCount > 0 && UI)
            {
                Destroy(transform.GetChild(0).gameObject);
            }
            Item = GameObject.FindGameObjectWithTag("UpgradeSheet").GetComponent<UpgradeScript>().Swords;
            itemCount = PlayerPrefs.GetInt("SwordCount");
            GameObject prefab = Instantiate(Item[itemCount], new Vector3(), Quaternion.identity, this.gameObject.transform);
            prefab.transform.localPosition = new Vector3();
            prefab.transform.localRotation = Quaternion.identity;
            // UI copies move their own sprite and each direct child's sprite to the UI sorting
            // layer at UIorder. Every child needs a SpriteRenderer.
            if (UI)
            {
                prefab.GetComponent<SpriteRenderer>().sortingLayerName = "UI";
                prefab.GetComponent<SpriteRenderer>().sortingOrder = UIorder;
                if (prefab.transform.childCount > 0)
                {
                    for(int i = 0; i < prefab.transform.childCount; i++)
                    {
                        prefab.transform.GetChild(i).GetComponent<SpriteRenderer>().sortingLayerName = "UI";
                        prefab.transform.GetChild(i).GetComponent<SpriteRenderer>().sortingOrder = UIorder;
                    }
                }
            }
        }
        else if (shield)
        {
            if (transform.childCount > 0 && UI)
            {
                Destroy(transform.GetChild(0).gameObject);
            }
            Item = GameObject.FindGameObjectWithTag("UpgradeSheet").GetComponent<UpgradeScript>().Shields;
            // The shield follows the saved sword: ShieldSelect maps a sword index to a shield
            // index, so SwordCount 3 shows Shields[ShieldSelect[3]].
            itemCount = GameObject.FindGameObjectWithTag("UpgradeSheet").GetComponent<UpgradeScript>().ShieldSelect[PlayerPrefs.GetInt("SwordCount")];
            GameObject prefab = Instantiate(Item[itemCount], new Vector3(), Quaternion.identity, this.gameObject.transform);
            prefab.transform.localPosition = new Vector3();
            prefab.transform.localRotation = Quaternion.identity;
            if (UI)
            {
                prefab.GetComponent<SpriteRenderer>().sortingLayerName = "UI";
                prefab.GetComponent<SpriteRenderer>().sortingOrder = UIorder;
            }
        }
        //character section
        else if (character)
        {
            // Character holders always replace their first child, whether or not UI is set.
            if (transform.childCount > 0)
            {
                Destroy(transform.GetChild(0).gameObject);
            }
            if (!marker)
            {
                Item = GameObject.FindGameObjectWithTag("UpgradeSheet").GetComponent<UpgradeScript>().CharaUI;
            }
            itemCount = PlayerPrefs.GetInt("CharaCount");
            GameObject prefab = Instantiate(Item[itemCount], new Vector3(), Quaternion.identity, this.gameObject.transform);
            prefab.transform.localPosition = new Vector3();
            prefab.transform.localRotation = Quaternion.identity;
            // For the selectable character, each nested CreateSword under the prefab's first child
            // is stored on the ChangeGear of this transform's root, in its shield or sword field
            // depending on that child's flag.
            if (!marker)
            {
                prefab = prefab.transform.GetChild(0).gameObject;
                for (int i = 0; i < prefab.transform.childCount; i++)
                {
                    if (prefab.transform.GetChild(i).GetComponent<CreateSword>() != null)
                    {
                        if (prefab.transform.GetChild(i).GetComponent<CreateSword>().shield)
                        {
                            transform.root.GetComponent<ChangeGear>().shield = prefab.transform.GetChild(i).GetComponent<CreateSword>();
                        }
                        else if (prefab.transform.GetChild(i).GetComponent<CreateSword>().sword)
                        {
                            transform.root.GetComponent<ChangeGear>().sword = prefab.transform.GetChild(i).GetComponent<CreateSword>();
                        }
                    }
                }
            }
        }
        //Unlock Character
        else if ( characterUnlock)
        {
            // charaWeaponNumber chooses what is built: 0 a character from the CharaUI list, 1 a
            // weapon from SelectCharacter's list. Each case first repositions and rescales this
            // holder.
            if (selectChara.charaWeaponNumber == 0)
            {
                transform.localPosition = new Vector3(0, 0.4f, 0);
                transform.localScale = new Vector3(0.5f, 0.5f, 1);
                if (transform.childCount > 0)
                {
                    Destroy(transform.GetChild(0).gameObject);
                }
                if (!marker)
                {
                    Item = GameObject.FindGameObjectWithTag("UpgradeSheet").GetComponent<UpgradeScript>().CharaUI;
                }
                // UnlockNumber is the index here, and the built character also gets sorting order
                // 100 and its gear hidden.
                itemCount = selectChara.UnlockNumber;
                GameObject prefab = Instantiate(Item[itemCount], new Vector3(), Quaternion.identity, this.gameObject.transform);
                prefab.transform.localPosition = new Vector3();
                prefab.transform.localRotation = Quaternion.identity;
                ChangeUILayer(prefab, 100);
                RemoveGear(prefab);
            }
            else if (selectChara.charaWeaponNumber == 1)
            {
                transform.localPosition = new Vector3(0, 0.5f, 0);
                transform.localScale = new Vector3(0.11f, 0.11f, 1);
                if (transform.childCount > 0)
                {
                    Destroy(transform.GetChild(0).gameObject);
                }
                if (!marker)
                {
                    Item = selectChara.Weapons;
                }
                itemCount = selectChara.UnlockNumber;
                // Only the first child of the weapon prefab is copied, and its Animator is
                // switched on. hidden shows it as a black silhouette; otherwise it is set to
                // white.
                GameObject prefab = Instantiate(Item[itemCount].transform.GetChild(0).gameObject, new Vector3(), Quaternion.identity, this.gameObject.transform);
                prefab.transform.localPosition = new Vector3();
                prefab.transform.localRotation = Quaternion.identity;
                prefab.GetComponent<Animator>().enabled = true;
                if (hidden)
                {
                    prefab.GetComponent<SpriteRenderer>().color = Color.black;
                }
                else
                {
                    prefab.GetComponent<SpriteRenderer>().color = Color.white;
                }
                prefab.GetComponent<SpriteRenderer>().sortingOrder = 100;
            }
        }
        else if (characterUnlockLevel)
        {
            // The same two cases, indexed by LevelGacha.allNum. Here the character's gear is not
            // hidden, and weapons come from WeaponsUI and are always shown white.
            if (levelGachaScript.charaWeaponNumber == 0)
            {
                transform.localPosition = new Vector3(0, 0.4f, 0);
                transform.localScale = new Vector3(0.5f, 0.5f, 1);
                if (transform.childCount > 0)
                {
                    Destroy(transform.GetChild(0).gameObject);
                }
                if (!marker)
                {
                    Item = GameObject.FindGameObjectWithTag("UpgradeSheet").GetComponent<UpgradeScript>().CharaUI;
                }
                itemCount = levelGachaScript.allNum;
                GameObject prefab = Instantiate(Item[itemCount], new Vector3(), Quaternion.identity, this.gameObject.transform);
                prefab.transform.localPosition = new Vector3();
                prefab.transform.localRotation = Quaternion.identity;
                prefab.transform.localScale = new Vector3(1, 1, 10);
                ChangeUILayer(prefab, 112);
            }
            else if (levelGachaScript.charaWeaponNumber == 1)
            {
                transform.localPosition = new Vector3(0, 0.5f, 0);
                transform.localScale = new Vector3(0.11f, 0.11f, 1);
                if (transform.childCount > 0)
                {
                    Destroy(transform.GetChild(0).gameObject);
                }
                if (!marker)
                {
                    Item = GameObject.FindGameObjectWithTag("UpgradeSheet").GetComponent<UpgradeScript>().WeaponsUI;
                }
                itemCount = levelGachaScript.allNum;
                GameObject prefab = Instantiate(Item[itemCount].transform.GetChild(0).gameObject, new Vector3(), Quaternion.identity, this.gameObject.transform);
                prefab.transform.localPosition = new Vector3();
                prefab.transform.localRotation = Quaternion.identity;
                prefab.GetComponent<Animator>().enabled = true;
                prefab.GetComponent<SpriteRenderer>().color = Color.white;
                prefab.GetComponent<SpriteRenderer>().sortingOrder = 112;
            }
        }
    }

    public void RemoveGear(GameObject chara)
    {
        StartCoroutine(CoRemoveGear(chara));
    }

    IEnumerator CoRemoveGear(GameObject chara)
    {
        // Works on the character's first child. The wait gives nested CreateSword components time
        // to run Start and build their gear, which is then hidden by deactivating each one's first
        // child.
        chara = chara.transform.GetChild(0).gameObject;
        yield return new WaitForFixedUpdate();
        for (int i = 0; i < chara.transform.childCount; i++)
        {
            if (chara.transform.GetChild(i).GetComponent<CreateSword>() != null)
            {
                chara.transform.GetChild(i).GetChild(0).gameObject.SetActive(false);
            }
        }
    }

    public void ChangeUILayer(GameObject chara, int sortingOrder)
    {
        StartCoroutine(CoChangeUILayer(chara,sortingOrder));
    }

    IEnumerator CoChangeUILayer(GameObject chara, int sortingOrder)
    {
        // Expects a Flash component two levels down, whose Sprites list is captured now. After one
        // fixed step, every listed sprite gets the given sorting order, and hidden turns each
        // black.
        chara = chara.transform.GetChild(0).GetChild(0).gameObject;
        SpriteList = chara.GetComponent<Flash>().Sprites;
        yield return new WaitForFixedUpdate();
        for (int i = 0; i < SpriteList.Count; i++)
        {
            SpriteList[i].GetComponent<SpriteRenderer>().sortingOrder = sortingOrder;
            if (hidden)
            {
                SpriteList[i].GetComponent<SpriteRenderer>().color = Color.black;
            }
        }
    }
}
