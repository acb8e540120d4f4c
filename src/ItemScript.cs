/*
 * Applies a pickup's stat bonuses once at start: attack, move and push strength go to the player
 * script, and weight goes to the drag of the player's Rigidbody2D.
 */
using UnityEngine;

public class ItemScript : MonoBehaviour
{
    public int attackUp;
    public float speedUp;
    public float weightUp;
    public int pushUp;

    public bool NoDuplicate;
    public int SSC;
    public int DuplicateNumber;

    PlayerScript playerScript;
    GameObject Player;

    Rigidbody2D rb2D;

    // Use this for initialization
    void Start()
    {
        if (NoDuplicate == true)
        {
            GameObject upgradeSheet = GameObject.FindGameObjectWithTag("UpgradeSheet");
            // With NoDuplicate set, destroys the upgrade-sheet entry found by going child 0, then
            // child SSC, then child DuplicateNumber.
            Destroy(upgradeSheet.transform.GetChild(0).GetChild(SSC).GetChild(DuplicateNumber).gameObject);
        }

        Player = GameObject.FindGameObjectWithTag("Player");
        playerScript = Player.GetComponent<PlayerScript>();
        rb2D = Player.GetComponent<Rigidbody2D>();

        playerScript.strenghAttack += attackUp;
        playerScript.strenghMove += speedUp;
        playerScript.strenghPush += pushUp;
        rb2D.drag += weightUp;
    }
}
