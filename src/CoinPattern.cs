/*
 * Turns on zero to two of this object's children as coins. It picks at random among children whose
 * spot shows no holeLayer collider in short raycasts. Start gathers the children and the coin
 * count. CoStart waits 0.05 s, then tests the spots and activates the chosen ones.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CoinPattern : MonoBehaviour
{
    public LayerMask holeLayer;

    public List<GameObject> CoinsCluster;

    public List<int> coins;
    public List<GameObject> coinsSelected;

    public int numberOfCoins;

    // Start is called before the first frame update
    void Start()
    {
        for (int i = 0; i < this.transform.childCount; i++)
        {
            CoinsCluster.Add(this.transform.GetChild(i).gameObject);
        }

        // Int Random.Range excludes 3, giving 0 to 2 coins.
        numberOfCoins = Random.Range(0, 3);



        StartCoroutine(CoStart());
    }

    
    IEnumerator CoStart()
    {
        yield return new WaitForSeconds(0.05f);

        //Check how many coins can be place in the level
        for (int i = 0; i < CoinsCluster.Count; i++)
        {
            if (CheckforFreeSpace(CoinsCluster[i].transform))
            {
                coins.Add(i);
            }

        }

        

        //chose the dedicated numer of coins to the level
        for (int i = 0; i < numberOfCoins; i++)
        {
            if (coins.Count > 0)
            {
                // coins holds child indices, so Remove(spot) deletes that index value and the same
                // child can't be chosen twice.
                int spot = coins[Random.Range(0, coins.Count)];
                CoinsCluster[spot].SetActive(true);
                coins.Remove(spot);
            }

            // Stops early when there are fewer free spots than numberOfCoins.
            if (coins.Count == 0)
                yield break;
        }
    }

    /// <summary>
    /// A spot is free only if none of six rays hits holeLayer: 0.1 down, 0.3 up, left and right,
    /// and 0.3 along the two lower diagonals. The upper diagonals aren't tested.
    /// </summary>
    bool CheckforFreeSpace(Transform obj)
    {

            RaycastHit2D hit = Physics2D.Raycast(obj.position, Vector2.down, 0.1f, holeLayer);

            if (hit)
                return false;

            hit = Physics2D.Raycast(obj.position, Vector2.up, 0.3f, holeLayer);

            if (hit)
                return false;

            hit = Physics2D.Raycast(obj.position, Vector2.left, 0.3f, holeLayer);

            if (hit)
                return false;

            hit = Physics2D.Raycast(obj.position, Vector2.right, 0.3f, holeLayer);

            if (hit)
                return false;


            hit = Physics2D.Raycast(obj.position, new Vector2(-1, -1), 0.3f, holeLayer);

            if (hit)
                return false;

            hit = Physics2D.Raycast(obj.position, new Vector2(1, -1), 0.3f, holeLayer);

            if (hit)
                return false;


        return true;
    }
}
