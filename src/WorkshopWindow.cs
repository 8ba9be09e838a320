/*
 * Drives the workshop window where drone skins are browsed, bought and equipped. Each product in
 * WorkshopManager's drone list has colour variants; the window keeps a browsed product index and
 * variant index, wraps the product index when paging, and redraws price, quality, lock state and
 * one colour panel per variant through SetupBrowsedProductUI after every change. Buying spends
 * coins, marks the variant owned and equips it; equipping goes through WorkshopManager, the menu
 * ball's skin and a network player property, then saves locally. Browse mode also moves the menu
 * camera and restores the equipped skin whenever the mode changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Photon;
using UnityEngine.EventSystems;

public class WorkshopWindow : Window, IInitializableUI
{
    [SerializeField] private Button buyProductButton;
    [SerializeField] private CanvasGroup buyButtonCanvasGroup;
    [SerializeField] private Text productPriceText;
    [SerializeField] private Localize browsedProductNameText;
    [SerializeField] private Text productQualityText;
    [SerializeField] private Localize productQualityLocalize;
    [SerializeField] private Image productQualityFrame;
    [SerializeField] private Text browsedProductIndexText;
    [SerializeField] private GameObject productOpenPanel;
    [SerializeField] private GameObject productClosedPanel;
    [SerializeField] private Localize productDesctiptionText;
    [SerializeField] private LocalizationParamsManager productClosedParamManager;
    [SerializeField] private Text dronesCountText;
    [SerializeField] private Color selectedFrameColor;
    [SerializeField] private Color unselectedFrameColor;
    [SerializeField] private Sprite selectFrameSprite;
    [SerializeField] private Sprite viewFrameSprite;
    [SerializeField] private List<ColorPanel> colorPanels;
    [SerializeField] private List<QualityColor> qualityColors;
    [SerializeField] private Sprite randomSwitchOnSprite;
    [SerializeField] private Sprite randomSwitchOffSprite;
    [SerializeField] private Image randomSwitcherImg;
    [SerializeField] private Text coinsBoostValueText;
    [SerializeField] private Color normalBoostTextColor;
    [SerializeField] private Color upgradetBoostTextColor;

    /// <summary>
    /// None until the first ChangeBrowseMode call; ChangeBrowseMode ignores requests for the mode
    /// already set.
    /// </summary>
    private BrowseMode browseMode = BrowseMode.None;
    private int browsedProductIndex;
    private int browsedSubProductIndex;
    /// <summary>
    /// One entry per product holding the last variant shown for it; BrowseOtherProduct reads it and
    /// OnPressColorPanelButton writes it when an owned variant is chosen.
    /// </summary>
    private List<ViewedProduct> viewedProducts;

    /// <summary>
    /// Alpha given to the colour panel of the browsed variant; all other panels get 1.
    /// </summary>
    [SerializeField] private float selectedColorPanelAlpha = 0.6f;

    private MenuCamera _menuCamera;
    private MenuBallSkinner _menuBallSkinner;
    private MenuBallMovement _menuBallMovement;

    public enum BrowseMode
    {
        None,
        Drones,
        Trails
    }

    [Serializable]
    public class QualityColor
    {
        public WorkshopManager.ProductQuality quality;
        public string termPath;
        public Color color;
    }

    [Serializable]
    public class ColorPanel
    {
        public GameObject panelGO;
        public Image colorImage;
        public Localize buttonText;
        public Button button;
        public Image frameImage;
        /// <summary>
        /// Filled in OnInit from the panel's children, inactive ones included.
        /// </summary>
        [HideInInspector] public CanvasGroup canvasGroup;
    }

    public static WorkshopWindow Instance { get; private set; }

    public string CurBrowseSkinName
    {
        // Uses browsedProductIndex, so it names the browsed product, not the equipped one.
        get { return WorkshopManager.Instance.drones[browsedProductIndex].name; }
    }


    MenuCamera MenuCamera
    {
        get
        {
            // Unity's null check is also true for a destroyed object, so an instance in a newly
            // loaded scene is looked up again.
            if (_menuCamera == null)
            {
                _menuCamera = FindObjectOfType<MenuCamera>();
            }

            return _menuCamera;
        }
    }

    MenuBallSkinner MenuBallSkinner
    {
        get
        {
            if (_menuBallSkinner == null)
            {
                _menuBallSkinner = FindObjectOfType<MenuBallSkinner>();
            }

            return _menuBallSkinner;
        }
    }

    MenuBallMovement MenuBallMovement
    {
        get
        {
            if (_menuBallMovement == null)
            {
                _menuBallMovement = FindObjectOfType<MenuBallMovement>();
            }

            return _menuBallMovement;
        }
    }

    /// <summary>
    /// Both properties index straight into the lists, so the two indices must be in range before
    /// either is read.
    /// </summary>
    private WorkshopManager.WorkshopProduct BrowsedProduct =>
        WorkshopManager.Instance.drones[browsedProductIndex];

    private WorkshopManager.WorkshopProduct.SubProduct BrowsedSubProduct =>
        BrowsedProduct.subProducts[browsedSubProductIndex];

    protected override void OnInit()
    {
        // Guards against a second init subscribing to coinsChangedEvent twice.
        if (Instance == this)
        {
            return;
        }

        Instance = this;

        colorPanels.ForEach(x => { x.canvasGroup = x.panelGO.GetComponentInChildren<CanvasGroup>(true); });

        // Redraws on any coin change so the buy button's affordability stays current; removed
        // again in OnDestroy.
        MoneyManager.coinsChangedEvent += SetupBrowsedProductUI;

        if (WorkshopManager.Instance.isRandomDrone)
        {
            randomSwitcherImg.sprite = randomSwitchOnSprite;
        }
        else
        {
            randomSwitcherImg.sprite = randomSwitchOffSprite;
        }

        viewedProducts = new List<ViewedProduct>();
    }

    private void OnDestroy()
    {
        MoneyManager.coinsChangedEvent -= SetupBrowsedProductUI;
    }

    private void OnEnable()
    {
        // Skips setup when the managers are not present yet, since every step below reads their
        // instances.
        if (!Managers.IsExist)
            return;
        UpdatePurchasedProductsCount();

        // If the stored mode equals the current one, ChangeBrowseMode returns early and the
        // browsed indices keep their previous values.
        ChangeBrowseMode(WorkshopManager.Instance.lastBrowseMode);

        SetupBrowsedProductUI();

        // Seeds viewedProducts with the browsed variant for the browsed product and variant 0 for
        // every other product.
        for (int i = 0; i < WorkshopManager.Instance.drones.Count; i++)
        {
            if (browsedProductIndex == i)
            {
                viewedProducts.Add(new ViewedProduct(i, browsedSubProductIndex));
            }
            else
            {
                viewedProducts.Add(new ViewedProduct(i, 0));
            }
        }
    }

    private void RestoreSkin()
    {
        // Puts the equipped drone back on the menu ball, dropping any preview of an unowned
        // variant.
        this.MenuBallSkinner.ChangeDrone(WorkshopManager.Instance.CurDronePrefab);
    }

    public void ChangeBrowseMode(BrowseMode browseMode)
    {
        if (this.browseMode == browseMode)
        {
            return;
        }

        this.browseMode = browseMode;

        // Each mode change restarts browsing at the equipped product and variant.
        browsedProductIndex = WorkshopManager.Instance.curDroneIndex;
        browsedSubProductIndex = WorkshopManager.Instance.curDroneSubProductIndex;

        if (browseMode == BrowseMode.Drones)
        {
            this.MenuCamera.MoveToPos(MenuCamera.CameraPosition.DronesBrowse);
            this.MenuBallMovement.StopMove(null);
            SetupBrowsedProductUI();
            // Only Drones mode is written back, so switching to None or Trails does not change
            // what OnEnable restores.
            WorkshopManager.Instance.lastBrowseMode = browseMode;
        }
        else
        {
            this.MenuCamera.MoveToPos(MenuCamera.CameraPosition.Main);
            this.MenuBallMovement.StopMove(null);
        }

        RestoreSkin();
    }

    public void SetDronesMode()
    {
        ChangeBrowseMode(BrowseMode.Drones);
    }

    public void SetTrailsMode()
    {
        ChangeBrowseMode(BrowseMode.Trails);
    }

    public void BrowseOtherProduct(bool nextProduct)
    {
        if (nextProduct)
        {
            browsedProductIndex++;
        }
        else
        {
            browsedProductIndex--;
        }

        List<WorkshopManager.WorkshopProduct> browsedProductsArray = WorkshopManager.Instance.drones;

        // Wraps both ways: with 5 products, next from 4 gives 5 and becomes 0, and previous from 0
        // gives -1 and becomes 4.
        if (browsedProductIndex < 0)
        {
            browsedProductIndex = browsedProductsArray.Count - 1;
        }
        else if (browsedProductIndex >= browsedProductsArray.Count)
        {
            browsedProductIndex = 0;
        }

        // Returns to the variant last remembered for this product.
        browsedSubProductIndex = viewedProducts.Find(x => x.productId == browsedProductIndex).subProductId;

        // An unowned remembered variant is replaced by the first owned one, which then gets
        // equipped; with no owned variant, variant 0 is only previewed on the ball.
        if (!BrowsedSubProduct.GetPurchaseState(WorkshopManager.WorkshopProduct.SubProduct.PurchaseStateUsing.ForUse))
        {
            bool success = false;

            for (int i = 0; i < BrowsedProduct.subProducts.Count; i++)
            {
                browsedSubProductIndex = i;

                if (BrowsedSubProduct.GetPurchaseState(WorkshopManager.WorkshopProduct.SubProduct.PurchaseStateUsing.ForUse))
                {
                    SelectProduct();
                    success = true;
                    break;
                }
            }

            if (!success)
            {
                browsedSubProductIndex = 0;
                this.MenuBallSkinner.ChangeDrone(BrowsedSubProduct.prefab);
            }
        }
        else
        {
            SelectProduct();
        }

        SetupBrowsedProductUI();
    }

    private void SetupBrowsedProductUI()
    {
        browsedProductNameText.SetTerm(BrowsedProduct.nameTerm);

        bool isOtherProductPurchased = BrowsedProduct.subProducts.Any(x =>
            x.GetPurchaseState(WorkshopManager.WorkshopProduct.SubProduct.PurchaseStateUsing.ForUse));
        // Halved with integer division when any variant of the product is owned, e.g. 75 becomes
        // 37; BuyProduct charges by the same rule.
        int price = BrowsedProduct.price;

        if (isOtherProductPurchased)
        {
            price /= 2;
        }

        productPriceText.text = price.ToString();

        QualityColor browsedQuality = qualityColors.Find(x => x.quality == BrowsedProduct.quality);

        productQualityText.color = browsedQuality.color;
        productQualityLocalize.SetTerm(browsedQuality.termPath);
        productQualityFrame.color = browsedQuality.color;

        // Shows a one-based position, e.g. index 2 of 10 products reads "3/10".
        browsedProductIndexText.text = (browsedProductIndex + 1).ToString() + "/";
        browsedProductIndexText.text += WorkshopManager.Instance.drones.Count.ToString();

        int purchasedProductsCount = 0;
        // Counts products with at least one owned variant, not variants;
        // UpdatePurchasedProductsCount counts variants instead.
        purchasedProductsCount = WorkshopManager.Instance.drones.Count(x => x.subProducts.Any(y => y.GetPurchaseState(WorkshopManager.WorkshopProduct.SubProduct.PurchaseStateUsing.ForUse)));

        // A product unlocks once enough products are owned: with 4 required and 2 owned it stays
        // closed and shows 2 remaining.
        bool productCanBuy = purchasedProductsCount >= BrowsedProduct.requiredSameTypeProducts;

        productOpenPanel.SetActive(productCanBuy);
        productClosedPanel.SetActive(!productCanBuy);

        // The buy button appears only for an unowned variant of an unlocked product.
        buyProductButton.gameObject.SetActive(!BrowsedSubProduct.GetPurchaseState(WorkshopManager.WorkshopProduct.SubProduct.PurchaseStateUsing.ForUse) && productCanBuy);

        UpdateBoostTextValues();

        buyProductButton.interactable = MoneyManager.Instance.CurCoins >= price;

        if (buyProductButton.interactable)
        {
            buyButtonCanvasGroup.alpha = 1f;
        }
        else
        {
            // An unaffordable buy button stays visible but is dimmed to 0.7 alpha.
            buyButtonCanvasGroup.alpha = 0.7f;
        }

        if (productCanBuy)
        {
            productDesctiptionText.SetTerm(BrowsedProduct.descriptionTerm);
        }
        else
        {
            productClosedParamManager.SetParameterValue("ProductClosedCount",
                (BrowsedProduct.requiredSameTypeProducts - purchasedProductsCount).ToString(), true);
        }
        
        // Panels past the variant count are hidden and skipped; variants past the panel count get
        // no panel.
        for (int i = 0; i < colorPanels.Count; i++)
        {
            if (i < BrowsedProduct.subProducts.Count)
            {
                colorPanels[i].panelGO.SetActive(true);
            }
            else
            {
                colorPanels[i].panelGO.SetActive(false);
                continue;
            }

            // The selected frame colour marks the equipped variant, and only in Drones mode.
            if (browseMode == BrowseMode.Drones && browsedProductIndex == WorkshopManager.Instance.curDroneIndex && i == WorkshopManager.Instance.curDroneSubProductIndex)
            {
                colorPanels[i].frameImage.color = selectedFrameColor;
            }
            else
            {
                colorPanels[i].frameImage.color = unselectedFrameColor;
            }

            WorkshopManager.WorkshopProduct.SubProduct subProduct = BrowsedProduct.subProducts[i];

            // Reference comparison: the browsed variant's own panel is dimmed and made
            // non-clickable.
            if (subProduct == BrowsedSubProduct)
            {
                colorPanels[i].canvasGroup.alpha = selectedColorPanelAlpha;
            }
            else
            {
                colorPanels[i].canvasGroup.alpha = 1f;
            }

            colorPanels[i].button.interactable = subProduct != BrowsedSubProduct;

            // Owned variants show the select frame and label, unowned ones the view frame and
            // label.
            if (subProduct.GetPurchaseState(WorkshopManager.WorkshopProduct.SubProduct.PurchaseStateUsing.ForUse))
            {
                colorPanels[i].frameImage.sprite = selectFrameSprite;
                colorPanels[i].buttonText.SetTerm("WorkshopPanel/SelectProductButtonText");

            }
            else
            {
                colorPanels[i].frameImage.sprite = viewFrameSprite;
                colorPanels[i].buttonText.SetTerm("WorkshopPanel/ViewProductButtonText");
            }
            colorPanels[i].colorImage.color = subProduct.color;
        }
    }

    public void BuyProduct()
    {
        // Checked before buying; since a purchase needs the browsed variant unowned, a true result
        // means another variant of this product is owned.
        bool isOtherDronePurchased = BrowsedProduct.subProducts.Any(x =>
            x.GetPurchaseState(WorkshopManager.WorkshopProduct.SubProduct.PurchaseStateUsing.ForUse));
        int price = BrowsedProduct.price;

        if (isOtherDronePurchased)
        {
            price /= 2;
        }

        // Repeats the UI checks here, so a press with too few coins or on an owned variant does
        // nothing.
        if (!BrowsedSubProduct.GetPurchaseState(WorkshopManager.WorkshopProduct.SubProduct.PurchaseStateUsing.ForUse)
            && MoneyManager.Instance.CurCoins >= price)
        {
            MoneyManager.Instance.ChangeCoins(-price);
            BrowsedSubProduct.SetPurchaseState(true);
            // SelectProduct equips the new variant, redraws and saves; the count update, save,
            // sound and achievement checks follow.
            SelectProduct();

            UpdatePurchasedProductsCount();
            SaveManager.Instance.SaveLocal();
            // Plays a random collision sound from the sound pack on the bought skin's prefab.
            List<AudioClipVolume> clips = BrowsedSubProduct.prefab.GetComponent<BallSkinTransform>().SoundPack.collisionClips;
            PlayRandomClip(clips);
            AchievmentManager.Instance.TryGetAchievments("collector", "favourite", "partyking");
        }
    }

    private void UpdatePurchasedProductsCount()
    {
        int purchasedCount = 0;
        int allDronesCount = 0;

        foreach (WorkshopManager.WorkshopProduct dronesItemData in WorkshopManager.Instance.drones)
        {
            // Counts variants: 3 products of 2 variants each with 4 owned shows "4/6".
            purchasedCount += dronesItemData.subProducts.Count(x => x.GetPurchaseState(WorkshopManager.WorkshopProduct.SubProduct.PurchaseStateUsing.ForUse));
            allDronesCount += dronesItemData.subProducts.Count;
        }

        dronesCountText.text = purchasedCount + "/" + allDronesCount;
    }

    public void SelectProduct()
    {
        WorkshopManager.Instance.ChangeDrone(browsedProductIndex, browsedSubProductIndex);
        this.MenuBallSkinner.ChangeDrone(BrowsedSubProduct.prefab);

        // The case-insensitive name check sets "IS_RESHOT_SKIN" on the local Photon player for the
        // "re-shot" product and passes null for every other product.
        if (BrowsedProduct.name.ToLower() == "re-shot")
        {
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "IS_RESHOT_SKIN", true);
        }
        else
        {
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "IS_RESHOT_SKIN", null);
        }

        SetupBrowsedProductUI();

        SaveManager.Instance.SaveLocal();
    }

    public void OnPressColorPanelButton(int browsedSubProductIndex)
    {
        // The parameter shadows the field, so this assignment is what moves the browsed variant.
        this.browsedSubProductIndex = browsedSubProductIndex;

        // Owned variants are equipped and remembered for this product; unowned ones are only
        // previewed on the menu ball.
        if (BrowsedSubProduct.GetPurchaseState(WorkshopManager.WorkshopProduct.SubProduct.PurchaseStateUsing.ForUse))
        {
            SelectProduct();

            viewedProducts.Find(x => x.productId == browsedProductIndex).subProductId = browsedSubProductIndex;
        }
        else
        {
            this.MenuBallSkinner.ChangeDrone(BrowsedSubProduct.prefab);
        }

        SetupBrowsedProductUI();
    }

    public void BackToMenu()
    {
        // Mode None moves the camera to the main position and restores the equipped skin before
        // the menu opens.
        ChangeBrowseMode(BrowseMode.None);
        MenuWindow.Instance.Open();
    }

    public void SwitchRandomDrone()
    {
        // Flips the random-drone flag and its switch sprite together, then saves.
        if (WorkshopManager.Instance.isRandomDrone)
        {
            randomSwitcherImg.sprite = randomSwitchOffSprite;
            WorkshopManager.Instance.isRandomDrone = false;
        }
        else
        {
            randomSwitcherImg.sprite = randomSwitchOnSprite;
            WorkshopManager.Instance.isRandomDrone = true;
        }
        SaveManager.Instance.SaveLocal();
    }

    private void UpdateBoostTextValues()
    {
        bool isPremium = IAPManager.Instance.PurchasedPremium != PremiumType.None;

        // Owned variant: shows the current total boost. Unowned: shows the total it would reach,
        // e.g. 10 plus 5 reads "+15%", highlighted when the product adds any boost.
        if (BrowsedSubProduct.GetPurchaseState(WorkshopManager.WorkshopProduct.SubProduct.PurchaseStateUsing.ForUse))
        {
            coinsBoostValueText.text = "+" + WorkshopManager.Instance.SumCoinsBoostPercent + "%";
            coinsBoostValueText.color = normalBoostTextColor;
        }
        else
        {
            coinsBoostValueText.text = "+" +
                                       (WorkshopManager.Instance.SumCoinsBoostPercent +
                                        BrowsedProduct.coinsBoostPercent) + "%";

            if (BrowsedProduct.coinsBoostPercent != 0)
            {
                coinsBoostValueText.color = upgradetBoostTextColor;
            }
            else
            {
                coinsBoostValueText.color = normalBoostTextColor;
            }
        }
    }

    private void PlayRandomClip(List<AudioClipVolume> clips, float volumeMulty = 1f)
    {
        if (clips.Count > 0)
        {
            // Random.Range with integers excludes the upper bound, so the index runs from 0 to
            // Count - 1; an empty list plays nothing.
            int randomClipIndex = UnityEngine.Random.Range(0, clips.Count);
            AudioClipVolume clip = clips[randomClipIndex];
            PlayClip(clip, volumeMulty);
        }
    }

    private void PlayClip(AudioClipVolume clip, float volumeMulty = 1f)
    {
        // Final volume is the clip's own volume times the multiplier times the sound setting, e.g.
        // 0.8 x 1 x 0.5 = 0.4.
        SoundManager.Instance.uiSound.source.PlayOneShot(clip.clip, clip.volume * volumeMulty * SettingsManager.Instance.curSoundsVolume);
    }


    private void Update()
    {
        // Escape acts like the back button.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            BackToMenu();
        }
    }

    /// <summary>
    /// Per-product memory of the last chosen variant, used while browsing.
    /// </summary>
    private class ViewedProduct
    {
        public int productId;
        public int subProductId;

        public ViewedProduct(int productId, int subProductId)
        {
            this.productId = productId;
            this.subProductId = subProductId;
        }
    }
}
