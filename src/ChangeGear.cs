/*
 * Saves the chosen sword or ball number to PlayerPrefs and then asks the matching CreateSword
 * component to rebuild its gear; choosing a sword also triggers a shield rebuild.
 */
using UnityEngine;


public class ChangeGear : MonoBehaviour
{

   public CreateSword sword;
   public CreateSword shield;
   public CreateSword chara;
    

    void Start()
    {
       
        
       
    }

    public void SetSword(int x) //Aktuell Schwert ändern und gucken, welche Schild man damit benutzen kann
    {
       
        //Ändere Schwert
        PlayerPrefs.SetInt("SwordCount", x);


        //Ändere Schild, basierend auf Schwert
        if (x == 31)
        {
          // Swords 31 to 35 give shields 2 to 6; 27 is tested before the 24 to 30 range, so it
          // gives shield 7 instead of 1; anything outside 24 to 35 gives 0.
          SetShield(2);
        }
        else if (x == 32)
        {
            SetShield(3);
        }
        else if (x == 33)
        {
            SetShield(4);
        }
        else if (x == 34)
        {
            SetShield(5);
        }
        else if (x == 35)
        {
            SetShield(6);
        }
        else if (x == 27)
        {
            SetShield(7);
        }
        else if (x >= 24 && x < 31)
        {
            SetShield(1);
        }
        else
        {
            SetShield(0);
        }

        sword.CreateGear();
    }

    public void SetShield(int x)
    {

        shield.CreateGear();
    }
    public void SetChara(int x)
    {

        //Ändere Aktuelle Ball
        PlayerPrefs.SetInt("CharaCount", x);
        chara.CreateGear();
    }
}
