using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

/// <summary>
/// Sells the real-money gold chests and the ad removal through the store. The level shop hands
/// over LoadingPurchase and selectScript before buying, so a purchase with LoadingPurchase set
/// ends in the level shop; any other purchase ends in the menu shop.
/// </summary>
public class Purchaser : MonoBehaviour, IStoreListener
{
    public static Purchaser Instance;
    public GameObject LoadingPurchase;
    public SelectCharacterLevel selectScript;

    /// <summary>
    /// Product ids by chest index; the last one removes ads instead of giving a chest.
    /// </summary>
    private static string[] chestIDs = { "gold_chest_small", "gold_chest_medium", "gold_chest_large", "remove_ads" };
    /// <summary>
    /// Gold in each chest, by the same index.
    /// </summary>
    private int[] chestGold = { 1500, 4000, 10000 };
    private IStoreController controller;
    private DataScript data;
    private GameObject eventSyst;

    private void Awake()
    {
        Instance = this;
        UnityPurchasing.Initialize(this, chestIDs);
    }

    private void Start()
    {
        data = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();
        eventSyst = GameObject.FindGameObjectWithTag("EventSystem");
    }

    public static string GetChestID(int chest)
    {
        return chestIDs[chest];
    }

    /// <summary>
    /// Label i gets the store price of chest i. While the store is closed the labels keep the
    /// prices the scene has.
    /// </summary>
    public void GetRealPrize(List<Text> prices)
    {
        if (controller == null)
        {
            return;
        }
        for (int i = 0; i < prices.Count; i++)
        {
            prices[i].text = controller.GetProduct(GetChestID(i)).localizedPriceString;
        }
    }

    public void BuyConsumable(string productId)
    {
        if (controller == null)
        {
            EndPurchase();
            return;
        }
        controller.InitiatePurchase(productId);
    }

    public void OnInitialized(IStoreController controller)
    {
        this.controller = controller;
    }

    public void OnInitializeFailed(string error)
    {
    }

    public void ProcessPurchase(Product product)
    {
        int chest = System.Array.IndexOf(chestIDs, product.definitionId);
        if (chest == chestIDs.Length - 1)
        {
            data.AdsRemoved = true;
            data.Save();
            if (LoadingPurchase == null)
            {
                GameObject.FindGameObjectWithTag("MainCamera").GetComponent<MenuCamera>().shopScript.RemoveAdsToken();
            }
            EndPurchase();
        }
        else if (LoadingPurchase != null)
        {
            // The chest's GoAway enables the select screen again.
            LoadingPurchase.SetActive(false);
            DailyRewardBoard.Instance.OpenShopChest(chestGold[chest]);
        }
        else
        {
            // The board's CloseBoard gives input back to the menu.
            GameObject.FindGameObjectWithTag("LoadingPurchase").transform.GetChild(0).gameObject.SetActive(false);
            ShopScript shop = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<MenuCamera>().shopScript;
            shop.SetPriceType(2);
            shop.SetRewardType(0);
            shop.SetRewardQuantity(chestGold[chest]);
            // A board closed before its draws were used may leave a multiple draw behind.
            shop.SetNumberReward(0);
            shop.GetChestNow(chest);
        }
    }

    public void OnPurchaseFailed(Product product, string reason)
    {
        EndPurchase();
    }

    /// <summary>
    /// Hides the loading overlay and gives input back to the shop that started the purchase.
    /// </summary>
    void EndPurchase()
    {
        if (LoadingPurchase != null)
        {
            LoadingPurchase.SetActive(false);
            selectScript.enabled = true;
        }
        else
        {
            GameObject.FindGameObjectWithTag("LoadingPurchase").transform.GetChild(0).gameObject.SetActive(false);
            eventSyst.SetActive(true);
            GameObject.FindGameObjectWithTag("MainCamera").GetComponent<MenuCamera>().enabled = true;
        }
    }
}
