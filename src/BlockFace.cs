/*
 * Each time the block is enabled, it reads the theme from the HighScore on the Generation object
 * and shows or hides Faces according to that theme's bool list. A theme outside 0 to 3 leaves the
 * faces as they were.
 */
using System.Collections.Generic;
using UnityEngine;

public class BlockFace : MonoBehaviour
{
    public List<GameObject> Faces;
    public List<bool> FacePrairie;
    public List<bool> FaceForest;
    public List<bool> FaceDesert;
    public List<bool> FaceNight;
    HighScore gen;

    /// <summary>
    /// Entry i of the list sets Faces[i] active or inactive. Faces beyond the list's length are
    /// left alone, so Faces needs at least as many entries as the list.
    /// </summary>
    void SetFace(List<bool> boolist)
    {
        for(int i = 0; i < boolist.Count; i++)
        {
            if(boolist[i])
            {
                Faces[i].SetActive(true);
            }
            else if(!boolist[i])
            {
                Faces[i].SetActive(false);
            }
        }
    }

    void OnEnable()
    {
        gen = GameObject.FindGameObjectWithTag("Generation").GetComponent<HighScore>();
        if (gen.theme == 0)
        {
            SetFace(FacePrairie);
        }
        else if (gen.theme == 1)
        {
            SetFace(FaceForest);
        }
        else if (gen.theme == 2)
        {
            SetFace(FaceDesert);
        }
        else if (gen.theme == 3)
        {
            SetFace(FaceNight);
        }
    }

}
