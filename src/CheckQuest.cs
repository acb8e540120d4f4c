using UnityEngine;

/// <summary>
/// Quest of one item button on the in-level select screen. Progress is the lifetime distance
/// climbed, read on each enable. Once it reaches Goal while the item is still locked, the item's
/// quest-done badge (child 1 on a character, child 2 on a weapon) is switched on, which lets the
/// button unlock it. A Goal of -1 means no counter: only questString is shown.
/// </summary>
public class CheckQuest : MonoBehaviour
{
    public int Goal;
    public int questValue;
    public string questString;
    DataScript data;

    void OnEnable()
    {
        if (data == null)
        {
            data = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();
        }
        questValue = data.metersTraveled;

        // The button's place in the screen's lists tells whether it is a character or a weapon.
        SelectCharacterLevel select = transform.root.GetComponent<SelectCharacterLevel>();
        int chara = select.Characters.IndexOf(gameObject);
        int weapon = select.Weapons.IndexOf(gameObject);
        if (Goal >= 0 && questValue >= Goal)
        {
            if (chara >= 0 && !data.CharactersUnlocked[chara])
            {
                transform.GetChild(1).gameObject.SetActive(true);
            }
            else if (weapon >= 0 && !data.WeaponUnlocked[weapon])
            {
                transform.GetChild(2).gameObject.SetActive(true);
            }
        }
    }
}
