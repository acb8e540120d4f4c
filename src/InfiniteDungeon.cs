using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each call instantiates the next prefab in list order, as a child at this position, cycling through the list.
/// </summary>
public class InfiniteDungeon : MonoBehaviour
{
    public List<GameObject> InfiniteDungeons;
    int spawnedCount;
    // Start is called before the first frame update
    void Start()
    {
        Instantiate(InfiniteDungeons[0], transform.position, Quaternion.identity, transform);
        spawnedCount++;
    }

    public void OneMoreDungeon()
    {
        // After every entry has been used the list starts over from the first.
        Instantiate(InfiniteDungeons[spawnedCount % InfiniteDungeons.Count], transform.position, Quaternion.identity, transform);
        spawnedCount++;
    }


}
