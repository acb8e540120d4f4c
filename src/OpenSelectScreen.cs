using UnityEngine;

/// <summary>
/// Opens and closes the in-level select screen. isOpen is true while it shows, so previews keep
/// their particles and the start banner ignores taps. A choice made on the screen sets
/// changeChara, and closing then rebuilds the player with the new character and weapon.
/// </summary>
public class OpenSelectScreen : MonoBehaviour
{
    public GameObject selectScreen;
    public CreateSword playerChara;
    public static bool isOpen;
    public static bool changeChara;

    public void Open()
    {
        isOpen = true;
        selectScreen.SetActive(true);
    }

    public void Close()
    {
        selectScreen.SetActive(false);
        // Cleared before the rebuild, so the new character hands its particle to the player.
        isOpen = false;
        if (changeChara)
        {
            playerChara.ChangeChara();
            // Re-enabling reloads the sounds of the saved character and weapon.
            PlayerAudioScript audioScript = GameObject.FindGameObjectWithTag("PlayerAudio").GetComponent<PlayerAudioScript>();
            audioScript.enabled = false;
            audioScript.enabled = true;
            changeChara = false;
        }
    }
}
