/*
 * On Start, swaps the TextMeshPro font and spacing to suit the current language, using fonts held
 * by the object tagged "gameData". It then replaces the text with the localized string for KEY.
 * Both steps also reach the first child when it has a matching text component, unless NotChild is
 * set, so the two layers stay alike. Objects without a TextMeshProUGUI are left unchanged.
 */
using UnityEngine;
using TMPro;

public class LocalizeText : MonoBehaviour
{
    public string KEY;
    public bool NotChild;
    public bool DontFetch;

    public int materialNum;
    private DataScript dataScript;

    void ChangeFontTMP(TMP_FontAsset tmpFont, float spacing, float lineSpacing)
    {
        GetComponent<TextMeshProUGUI>().font = tmpFont;
        GetComponent<TextMeshProUGUI>().characterSpacing = spacing;
        GetComponent<TextMeshProUGUI>().lineSpacing = lineSpacing;

        // The first child is updated only when NotChild is false and that child has its own
        // TextMeshProUGUI; otherwise only this object changes.
        if (transform.childCount > 0 && NotChild == false && transform.GetChild(0).GetComponent<TextMeshProUGUI>() != null)
        {
            transform.GetChild(0).GetComponent<TextMeshProUGUI>().font = tmpFont;
            transform.GetChild(0).GetComponent<TextMeshProUGUI>().characterSpacing = spacing;
            transform.GetChild(0).GetComponent<TextMeshProUGUI>().lineSpacing = lineSpacing;
        }
    }
    /// <summary>
    /// Legacy UI Text counterpart of ChangeFontTMP, with the same first-child rule, but it sets
    /// only the font and no spacing.
    /// </summary>
    void ChangeFontText(Font font)
    {
        GetComponent<UnityEngine.UI.Text>().font = font;

        if (transform.childCount > 0 && NotChild == false && transform.GetChild(0).GetComponent<UnityEngine.UI.Text>() != null)
        {
            transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().font = font;
        }
    }
    void Start()
    {
        dataScript = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();

        if (GetComponent<TextMeshProUGUI>() != null)
        {
            // Languages other than these five keep the font and spacing set on the component.
            if (Language.CurrentLanguage() == LanguageCode.RU)
            {
                ChangeFontTMP(dataScript.RU_Font, 0.0f, -12.0f);
            }
            else if (Language.CurrentLanguage() == LanguageCode.KO)
            {
                ChangeFontTMP(dataScript.KO_Font, 0.0f, -12.0f);
            }
            else if (Language.CurrentLanguage() == LanguageCode.JA)
            {
                ChangeFontTMP(dataScript.JA_Font, 0.0f, -12.0f);
            }
            else if (Language.CurrentLanguage() == LanguageCode.ZH)
            {
                // Line spacing varies by language: -12 for RU, KO and JA, 0 for ZH and -5 for
                // ZH_TW.
                ChangeFontTMP(dataScript.ZH_Font, 0.0f, 0.0f);
            }
            else if (Language.CurrentLanguage() == LanguageCode.ZH_TW)
            {
                ChangeFontTMP(dataScript.ZH_TW_Font, 0.0f, -5.0f);
            }

            // DontFetch keeps the font swap above but leaves the authored text in place.
            if (KEY == null || DontFetch) return;

            GetComponent<TextMeshProUGUI>().text = Language.Get(KEY);
            if (transform.childCount > 0 && NotChild == false && transform.GetChild(0).GetComponent<TextMeshProUGUI>() != null)
            {
                transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = Language.Get(KEY);
            }
        }
    }
}
