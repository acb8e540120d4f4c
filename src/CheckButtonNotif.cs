using UnityEngine;

/// <summary>
/// Shows the badge of the select screen button while some locked character or weapon can be
/// bought with the gold the player has, by the rule of SelectCharacterLevel.ActivateNotif.
/// </summary>
public class CheckButtonNotif : MonoBehaviour
{
    public SelectCharacterLevel selectScript;
    public GameObject notif;
    private DataScript data;

    private void Start()
    {
        data = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();
    }

    public void Check()
    {
        bool canBuy = false;
        for (int i = 0; i < selectScript.characterPrice.Count; i++)
        {
            if (selectScript.characterPrice[i] > 0 && selectScript.characterPrice[i] <= data.Gold && !data.CharactersUnlocked[i])
            {
                canBuy = true;
            }
        }
        for (int i = 0; i < selectScript.weaponPrice.Count; i++)
        {
            if (selectScript.weaponPrice[i] > 0 && selectScript.weaponPrice[i] <= data.Gold && !data.WeaponUnlocked[i])
            {
                canBuy = true;
            }
        }
        notif.SetActive(canBuy);
    }
}
