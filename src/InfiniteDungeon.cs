using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each call instantiates the next prefab in list order, as a child at this position.
/// </summary>
public class InfiniteDungeon : MonoBehaviour
{
    public List<GameObject> InfiniteDungeons;
    int number;
    // Start is called before the first frame update
    void Start()
    {
        Instantiate(InfiniteDungeons[0], transform.position, Quaternion.identity, transform);
        number++;
    }

    public void OneMoreDungeon()
    {
        // Calling this after every entry has been used goes past the end of the list.
        Instantiate(InfiniteDungeons[number], transform.position, Quaternion.identity, transform);
        number++;
    }


}
