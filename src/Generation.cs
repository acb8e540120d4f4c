using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the floor of a castle dungeon: one block per entry of level_01, from the bottom up, each
/// entry an index into Blocks. CloudDungeon sets level_01 and chooselevel between Instantiate and
/// activation, so they are read in Start.
/// </summary>
public class Generation : MonoBehaviour
{
    public int chooselevel;
    public List<int> level_01;
    public List<GameObject> Blocks;

    void Start()
    {
        for (int i = 0; i < level_01.Count; i++)
        {
            // Blocks are 10 units tall, the height HighScore.MaxNumber counts in.
            Instantiate(Blocks[level_01[i]], transform.position + new Vector3(0, i * 10, 0), Quaternion.identity, transform);
        }
    }
}
