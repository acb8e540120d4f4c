/*
 * On Awake, swaps the logo sprite and scale for Japanese, Korean, Simplified or Traditional
 * Chinese; other languages keep the sprite and transform set in the scene.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChangeLogo : MonoBehaviour
{
    /// <summary>
    /// Order matters: index 0 JA, 1 KO, 2 ZH, 3 ZH_TW, so ZH_TW needs at least four sprites.
    /// </summary>
    public List<Sprite> spriteList;

    void Awake()
    {
        if (Language.CurrentLanguage() == LanguageCode.JA)
        {
            GetComponent<SpriteRenderer>().sprite = spriteList[0];
            transform.localScale = new Vector3(0.54f, 0.54f, 1.0f);
        }

        else if (Language.CurrentLanguage() == LanguageCode.KO)
        {
            GetComponent<SpriteRenderer>().sprite = spriteList[1];
            transform.localScale = new Vector3(0.58f, 0.58f, 1.0f);
            // JA changes only the scale; the other three also move the logo to a fixed world
            // position.
            transform.position = new Vector3(-0.06f, 0.97f, 0.0f);
        }

        else if (Language.CurrentLanguage() == LanguageCode.ZH)
        {
            GetComponent<SpriteRenderer>().sprite = spriteList[2];
            transform.localScale = new Vector3(0.58f, 0.58f, 1.0f);
            transform.position = new Vector3(-0.06f, 0.97f, 0.0f);
        }
        if (Language.CurrentLanguage() == LanguageCode.ZH_TW)
        {
            GetComponent<SpriteRenderer>().sprite = spriteList[3];
            transform.localScale = new Vector3(0.58f, 0.58f, 1.0f);
            transform.position = new Vector3(-0.06f, 0.97f, 0.0f);
        }
    }

}
