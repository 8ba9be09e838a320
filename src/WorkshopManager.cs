/*
 * Manages the drone skins. Each product has sub-products, and each sub-product has a prefab, a
 * colour and a purchase flag. The selected indices, the random-drone flag, the purchase flags and
 * other choices are saved through SaveAttribute fields. When a save starts, the purchase flags are
 * copied into a nested list of booleans. When a load ends, the product data is refreshed from
 * Database, the list is sorted by quality and then price, and the saved flags are copied back by
 * position. The purchased sub-products feed a random prefab pick and the sums of coin and charge
 * boost percents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Telranex;
using Random = UnityEngine.Random;



public class WorkshopManager : ManagerBase<WorkshopManager>, ISaveable
{
    /// <summary>
    /// The declared order matters: the sort puts products in this order, from Usual first to
    /// Legendary last.
    /// </summary>
    public enum ProductQuality
    {
        Usual,
        Unusual,
        Rare,
        Epic,
        Legendary
    }

    public List<WorkshopProduct> drones;

    /// <summary>
    /// This is a position in the sorted drones list, not a named product.
    /// </summary>
    [SaveAttribute] public int curDroneIndex;

    [SaveAttribute] public int curDroneSubProductIndex;

    [SaveAttribute] public bool isRandomDrone;

    public GameObject CurDronePrefab
    {
        get { return drones[curDroneIndex].subProducts[curDroneSubProductIndex].prefab; }
    }

    public GameObject RandomDronePrefab
    {
        get
        {
            var purchasedProducts = CollectPurchasedProducts();
            // Random.Range with int arguments excludes Count, so every purchased sub-product has
            // the same chance.
            int randomProductIndex = Random.Range(0, purchasedProducts.Count);
            return drones[purchasedProducts[randomProductIndex].productId].subProducts[purchasedProducts[randomProductIndex].subProductId].prefab;
        }
    }

    /// <summary>
    /// Has one inner list per product and one flag per sub-product, in list order. OnSaveStart
    /// fills it and OnLoadEnd reads it back.
    /// </summary>
    [SaveAttribute] List<List<bool>> dronesPurchaseState = new List<List<bool>>();

    [SaveAttribute] public WorkshopWindow.BrowseMode lastBrowseMode = WorkshopWindow.BrowseMode.Drones;

    [Header("Skins extra params")]
    public float reshotFrequency = 1f;

    [SaveAttribute] public bool localPlayerTrailEnabled = true;

    public static event Action ChangeDroneEvent;

    public static event Action ChangeTrailEvent;

    [Serializable]
    public class WorkshopProduct
    {
        public string name;
        public string nameTerm;
        public string descriptionTerm;
        public int price;
        public ProductQuality quality;
        public int requiredSameTypeProducts;

        [Range(0, 100)]
        public int coinsBoostPercent;

        [Range(0, 100)]
        public int chargeBoostPercent;

        public List<SubProduct> subProducts = new List<SubProduct>();

        [Serializable]
        public class SubProduct
        {
            public enum PurchaseStateUsing
            {
                ForUse,
                ForSave
            }

            public GameObject prefab;
            public bool isPurchased;
            public Color color;

            public bool GetPurchaseState(PurchaseStateUsing useState = PurchaseStateUsing.ForUse)
            {
                if (useState == PurchaseStateUsing.ForUse)
                {
                    // In use, the debug unlock-all flag or the unlock purchase makes every
                    // sub-product count as bought. For saving, only the real flag counts, so these
                    // unlocks are never written to the save.
                    return (DebugManager.Instance.CurParams.unlockAllSkins || IAPManager.Instance.HaveUnlockProduct) || isPurchased;
                }
                else
                {
                    return isPurchased;
                }
            }

            public bool SetPurchaseState(bool value)
            {
                return isPurchased = value;
            }
        }
    }

    public int SumCoinsBoostPercent
    {
        get
        {
            int sum = 0;
            var purchasedProducts = CollectPurchasedProducts();
            foreach (var pProduct in purchasedProducts)
            {
                // A product adds its boost once for each purchased sub-product: two bought
                // sub-products of a product with 10 percent give 20.
                sum += drones[pProduct.productId].coinsBoostPercent;
            }

            return sum;
        }
    }

    public int SumChargeBoostPercent
    {
        get
        {
            int sum = 0;
            var purchasedProducts = CollectPurchasedProducts();
            foreach (var pProduct in purchasedProducts)
            {
                // Summed the same way as the coin boost, once for each purchased sub-product.
                sum += drones[pProduct.productId].chargeBoostPercent;
            }

            return sum;
        }
    }

    protected override void OnInit()
    {
        SaveManager.SaveStartEvent += OnSaveStart;
        SaveManager.LocalSaveStartEvet += OnSaveStart;
        SaveManager.LoadEndEvent += OnLoadEnd;
        
        // When data is already loaded, the load handling runs at once instead of waiting for
        // LoadEndEvent.
        if (ManagerBase<SaveManager>.Instance.IsDataLoaded)
            OnLoadEnd();
        
        // The current indices are passed, so ChangeDrone returns early and the selection is left
        // as it is.
        ChangeDrone(curDroneIndex, curDroneSubProductIndex);
    }

    void OnDestroy()
    {
        SaveManager.SaveStartEvent -= OnSaveStart;
        SaveManager.LocalSaveStartEvet -= OnSaveStart;
        SaveManager.LoadEndEvent -= OnLoadEnd; 
    }

    void OnSaveStart()
    {
        // The list is rebuilt each time, so its shape follows the current, sorted product list.
        dronesPurchaseState = new List<List<bool>>();
        for (int i = 0; i < drones.Count; i++)
        {
            dronesPurchaseState.Add(new List<bool>());
            for (int j = 0; j < drones[i].subProducts.Count; j++)
            {
                dronesPurchaseState[i].Add(
                    drones[i].subProducts[j].GetPurchaseState(WorkshopProduct.SubProduct.PurchaseStateUsing.ForSave));
            }
        }
    }

    void OnLoadEnd()
    {
        // The list is sorted before the flags are applied, so the flags map onto the same sorted
        // positions that OnSaveStart wrote them from.
        ImportAndSortSkinsDataFromDB();
        
        // The flags are applied only when the saved product count matches. Otherwise every product
        // keeps its current isPurchased.
        if (dronesPurchaseState.Count == drones.Count)
        {
            for (int i = 0; i < dronesPurchaseState.Count; i++)
            {
                for (int j = 0; j < dronesPurchaseState[i].Count; j++)
                {
                    drones[i].subProducts[j].SetPurchaseState(dronesPurchaseState[i][j]);
                }
            }
        }
    }

    public void ChangeDrone(int droneIndex, int droneSubProductIndex)
    {
        // Choosing the current drone and sub-product again changes nothing.
        if (droneIndex == curDroneIndex && droneSubProductIndex == curDroneSubProductIndex)
            return;

        curDroneIndex = droneIndex;
        curDroneSubProductIndex = droneSubProductIndex;
    }

    private class PurchasedProduct
    {
        public int productId;
        public int subProductId;

        public PurchasedProduct(int productId, int subProductId)
        {
            this.productId = productId;
            this.subProductId = subProductId;
        }
    }

    private List<PurchasedProduct> CollectPurchasedProducts()
    {
        List<PurchasedProduct> purchasedProducts = new List<PurchasedProduct>();
        
        for (int i = 0; i < drones.Count; i++)
        {
            var subProducts = drones[i].subProducts;
            for (int j = 0; j < subProducts.Count; j++)
            {
                // The ForUse state is used here, so when an unlock is active every sub-product is
                // collected.
                if (subProducts[j].GetPurchaseState())
                    purchasedProducts.Add(new PurchasedProduct(i, j));
            }
        }

        return purchasedProducts;
    }

    void ImportAndSortSkinsDataFromDB()
    {
        foreach (var product in drones)
        {
            
            // The data is looked up by product name, and the values below replace those set in the
            // inspector.
            var skinData = Database.GetSkinData(product.name);
            product.requiredSameTypeProducts = skinData.requiredSameTypeProducts;
            product.quality = skinData.quality;
            product.price = skinData.price;
            product.coinsBoostPercent = skinData.coinsBoostPercent;
            product.chargeBoostPercent = skinData.chargeBoostPercent;
        }

        // OrderBy and ThenBy are stable, so products with equal quality and price keep their
        // relative order. An Epic product priced 100 sorts after a Rare product priced 500.
        drones = drones.OrderBy(x => x.quality).ThenBy(x => x.price).ToList();
    }
}
