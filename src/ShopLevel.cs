/*
 * Runs the shop panel. It refreshes prices each time the panel is shown and dims the ad controls
 * when no rewarded video is ready. It hands chest purchases to Purchaser and gold-for-ad requests
 * to the advert script.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ShopLevel : MonoBehaviour
{
    public List<Text> PriceList;
    public static ShopLevel Instance;

    public GameObject loadScreen;
    private AdvertScript adScript;
    public List<Button> buttons;
    public List<SpriteRenderer> sprites;
    public List<TextMeshProUGUI> texts;

    private void Awake()
    {
        // Each Awake overwrites the static, so the most recent ShopLevel to wake is the one
        // Instance refers to.
        Instance = this;
        adScript = GameObject.FindGameObjectWithTag("AdvertScript").GetComponent<AdvertScript>();
    }

    private void OnEnable()
    {
        // Prices are refreshed every time the panel is shown. If no rewarded video is ready, the
        // ad controls are dimmed to half alpha and made non-interactive, otherwise restored.
        Purchaser.Instance.GetRealPrize(PriceList);
        SetAdShopButtons(IronSource.Agent.isRewardedVideoAvailable());
    }

    /// <summary>
    /// Turns off the SelectCharacterLevel on this object and hands that component to Purchaser,
    /// along with the loading screen, before the purchase starts. The chest index becomes a product
    /// ID through Purchaser.GetChestID.
    /// </summary>
    public void BuyChest(int chest)
    {
        GetComponent<SelectCharacterLevel>().enabled = false;
        Purchaser.Instance.selectScript = GetComponent<SelectCharacterLevel>();
        Purchaser.Instance.LoadingPurchase = loadScreen;
        loadScreen.SetActive(true);
        string x = Purchaser.GetChestID(chest);
        Purchaser.Instance.BuyConsumable(x);
    }

    /// <summary>
    /// As in BuyChest, character selection is switched off and handed to Purchaser before the
    /// rewarded video is requested.
    /// </summary>
    public void WatchAdForGoldShop()
    {
        GetComponent<SelectCharacterLevel>().enabled = false;
        Purchaser.Instance.selectScript = GetComponent<SelectCharacterLevel>();
        adScript.PlayRewardedVideo(5);
    }

    void SetAdShopButtons(bool ready)
    {
        // One colour serves every control: full alpha when ready, half alpha otherwise, with RGB
        // left white.
        Color color = new Color(1, 1, 1, ready ? 1 : 0.5f);
        for (int i = 0; i < buttons.Count; i++)
        {
            buttons[i].interactable = ready;
            buttons[i].image.color = color;
        }
        for (int i = 0; i < sprites.Count; i++)
        {
            sprites[i].color = color;
        }
        for (int i = 0; i < texts.Count; i++)
        {
            texts[i].color = color;
        }
    }
}
