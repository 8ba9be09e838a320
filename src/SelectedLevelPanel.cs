/*
 * Detail panel for one level. OpenPanel shows the level's name, terrain icon, coin reward and hit
 * limit per star tier, earned stars, best hit count, and whether Play is allowed. It then
 * announces the selection through the static SelectLevelEvent that LevelButtons listen to. In the
 * menu, Play starts the chosen level after a banner check; in a level scene it restarts the
 * current match. SelectedLevel is static, so the last opened level is shared and read again when
 * Play is pressed or a room is joined.
 */
using Facebook.Unity;
using GoogleMobileAds.Api;
using I2.Loc;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SelectedLevelPanel : MonoBehaviour, IInitializableUI
{
    /// <summary>
    /// Alpha given to the star images of tiers not yet earned; earned tiers use 1.
    /// </summary>
    [SerializeField] private float starsDisabledAlpha = 0.27f;
    [SerializeField] private Localize levelNameLoc;
    [SerializeField] private Image levelTypeIconImg;
    [SerializeField] private Sprite sandSprite;
    [SerializeField] private Sprite iceSprite;
    [SerializeField] private Sprite natureSprite;
    [SerializeField] private Text hitsDoneText;
    [SerializeField] private Localize timePassedLoc;
    [SerializeField] private Button playButton;
    [SerializeField] private CanvasGroup playButtonCanvasGroup;

    [SerializeField] private RewardPanel oneStartRewardPanel;
    [SerializeField] private RewardPanel twoStartRewardPanel;
    [SerializeField] private RewardPanel threeStartRewardPanel;

    /// <summary>
    /// Holds one star tier's widgets; starsImages is filled from starPanel's children at UI
    /// initialization, not in the inspector.
    /// </summary>
    [Serializable]
    private class RewardPanel
    {
        public GameObject starPanel;
        public List<Image> starsImages;
        public Text hitsText;
        public Text coinsText;
        public GameObject coinsPanel;
    }

    [SerializeField] private Sprite startGameSprite;
    [SerializeField] private Sprite restartGameSprite;
    [SerializeField] private Image startButtonImage;

    private string selectedLevelScene;
    public static string SelectedLevel { get; private set; }

    public static event Action<string> SelectLevelEvent;

    public void OnInitializeUI()
    {
        // GetComponentsInChildren includes starPanel's own Image if it has one, so that image's
        // alpha changes along with the stars.
        oneStartRewardPanel.starsImages = new List<Image>(oneStartRewardPanel.starPanel.GetComponentsInChildren<Image>());
        twoStartRewardPanel.starsImages = new List<Image>(twoStartRewardPanel.starPanel.GetComponentsInChildren<Image>());
        threeStartRewardPanel.starsImages = new List<Image>(threeStartRewardPanel.starPanel.GetComponentsInChildren<Image>());
    }

    private void OnEnable()
    {
        if (SceneManager.GetActiveScene().name.StartsWith("Level"))
        {
            startButtonImage.sprite = restartGameSprite;
        }
        else
        {
            startButtonImage.sprite = startGameSprite;
        }

        // When OpenPanel activates a hidden panel, this runs inside SetActive, and the
        // interactability lines after that call then override what is chosen here.
        if ((ManagerBase<MatchSetupManager>.Instance.Mode == MatchSetupManager.GameMode.Arena1x1) ||
            ManagerBase<MatchSetupManager>.Instance.Mode == MatchSetupManager.GameMode.ArenaMask ||
            ManagerBase<MatchSetupManager>.Instance.Mode == MatchSetupManager.GameMode.FriendsArena ||
            ManagerBase<MatchSetupManager>.Instance.Mode == MatchSetupManager.GameMode.FriendsArenaBet ||
            ManagerBase<RoleManager>.Instance.CurPlayerRole == RoleManager.PlayerRole.Observing)
        {
            playButton.interactable = false;
            playButtonCanvasGroup.alpha = 0.7f;
        }
    }

    public void OpenPanel(string sceneName)
    {
        // Stored before anything else, so OnPressPlayButton and OnRoomEnterEnd act on this same
        // level.
        SelectedLevel = sceneName;
        Database.LevelData ld = Database.GetLevelData(SelectedLevel);

        // For example, level 3 gives "FullLevelNames/Level3Full".
        levelNameLoc.SetTerm("FullLevelNames/Level" + ld.levelNumber + "Full");

        if (ld.levelType == Database.LevelType.Sand)
        {
            levelTypeIconImg.sprite = sandSprite;
        }
        else if (ld.levelType == Database.LevelType.Ice)
        {
            levelTypeIconImg.sprite = iceSprite;
        }
        else
        {
            levelTypeIconImg.sprite = natureSprite;
        }

        GameProgressManager.LevelPassState passState = ManagerBase<GameProgressManager>.Instance.GetLevelPassState(SelectedLevel);



        // Each tier's coin figure comes from CalcCoinsReward, using the pass state (which can be
        // null for an unplayed level) and that tier's reward entry. ld.rewards needs at least
        // three entries.
        int coinsReward = ManagerBase<GameProgressManager>.Instance.CalcCoinsReward(passState, ld.rewards[0]);
        oneStartRewardPanel.coinsText.text = coinsReward.ToString();
        // The one-star tier shows no hit limit; the two- and three-star tiers show hitsRequire
        // from their reward entries.
        oneStartRewardPanel.hitsText.text = "∞";

        coinsReward = ManagerBase<GameProgressManager>.Instance.CalcCoinsReward(passState, ld.rewards[1]);
        twoStartRewardPanel.coinsText.text = coinsReward.ToString();
        twoStartRewardPanel.hitsText.text = ld.rewards[1].hitsRequire.ToString();

        coinsReward = ManagerBase<GameProgressManager>.Instance.CalcCoinsReward(passState, ld.rewards[2]);
        threeStartRewardPanel.coinsText.text = coinsReward.ToString();
        threeStartRewardPanel.hitsText.text = ld.rewards[2].hitsRequire.ToString();


        // The highest earned tier wins. Index 2 nonzero lights all three tiers, index 1 the first
        // two, and index 0 only the first. A passed level with all counts at zero keeps its
        // previous alphas.
        if (passState != null && passState.IsLevelPassed)
        {
            if (passState.levelPassedByStars[2] > 0)
            {
                SetStarsAlpha(oneStartRewardPanel, 1);
                SetStarsAlpha(twoStartRewardPanel, 1);
                SetStarsAlpha(threeStartRewardPanel, 1);
            }
            else if (passState.levelPassedByStars[1] > 0)
            {
                SetStarsAlpha(oneStartRewardPanel, 1);
                SetStarsAlpha(twoStartRewardPanel, 1);
                SetStarsAlpha(threeStartRewardPanel, starsDisabledAlpha);
            }
            else if (passState.levelPassedByStars[0] > 0)
            {
                SetStarsAlpha(oneStartRewardPanel, 1);
                SetStarsAlpha(twoStartRewardPanel, starsDisabledAlpha);
                SetStarsAlpha(threeStartRewardPanel, starsDisabledAlpha);
            }
        }
        else
        {
            SetStarsAlpha(oneStartRewardPanel, starsDisabledAlpha);
            SetStarsAlpha(twoStartRewardPanel, starsDisabledAlpha);
            SetStarsAlpha(threeStartRewardPanel, starsDisabledAlpha);
        }


        // The best hit count appears only for passed levels; both branches set the same time term.
        if (passState != null && passState.IsLevelPassed)
        {
            hitsDoneText.text = passState.bestHitsMadeCount.ToString();
            timePassedLoc.SetTerm("LevelTimeShort");
        }
        else
        {
            hitsDoneText.text = "-";
            timePassedLoc.SetTerm("LevelTimeShort");
        }

        // Reapplies localization so the time text updates at once after the term is set.
        timePassedLoc.OnLocalize();
        // Activating here runs OnEnable if the panel was hidden, and the lines below then override
        // the Play state OnEnable chose.
        gameObject.SetActive(true);

        // In the menu Play is always available. In a level scene only modes within CampaignMask
        // allow it, and never for an observer.
        if (SceneManager.GetActiveScene().name == "Menu")
        {
            playButton.interactable = true;
        }
        else
        {
            playButton.interactable = (ManagerBase<MatchSetupManager>.Instance.Mode & MatchSetupManager.GameMode.CampaignMask) != 0 &&
                                      ManagerBase<RoleManager>.Instance.CurPlayerRole != RoleManager.PlayerRole.Observing;
        }

        if (playButton.interactable)
        {
            playButtonCanvasGroup.alpha = 1;
        }
        else
        {
            playButtonCanvasGroup.alpha = 0.7f;
        }

        // Fired last, after the panel is fully filled, so listening LevelButtons highlight the
        // matching entry.
        if (SelectLevelEvent != null)
        {
            SelectLevelEvent(SelectedLevel);
        }
    }

    private void SetStarsAlpha(RewardPanel rewardPanel, float alpha)
    {
        // Keeps each image's RGB and replaces only its alpha.
        rewardPanel.starsImages.ForEach(x => x.color = new Color(x.color.r, x.color.g, x.color.b, alpha));
    }

    public void OnPressPlayButton()
    {
        if (SceneManager.GetActiveScene().name == "Menu")
        {
            // Nothing starts unless the banner callback reports success, and modes other than the
            // two campaign modes do nothing.
            BannerController.Instance.TryActivateBanner(bannerSuccess =>
            {
                if (bannerSuccess)
                {
                    if (ManagerBase<MatchSetupManager>.Instance.Mode == MatchSetupManager.GameMode.OfflineCampaign)
                    {
                        ManagerBase<MatchManager>.Instance.StartMatch(SelectedLevel);
                    }
                    else if (ManagerBase<MatchSetupManager>.Instance.Mode == MatchSetupManager.GameMode.OnlineCampaign)
                    {
                        // The online campaign first joins a room for the level; the match starts
                        // later, in OnRoomEnterEnd.
                        ManagerBase<MatchSetupManager>.Instance.JoinOnlineCampaignRoom(SelectedLevel, false, null, OnRoomEnterEnd);
                    }
                }
            });
        }
        else
        {
            // Outside the menu, Play means restart: the game window is shown and the current match
            // restarts.
            GameWindow.Instance.Open();
            ManagerBase<MatchManager>.Instance.RestartMatch();
        }
    }

    private void OnRoomEnterEnd(bool success)
    {
        if (success)
        {
            ManagerBase<MatchManager>.Instance.StartMatch(SelectedLevel);
        }
        else
        {
            // If entering the room fails, the user goes back to the campaign window.
            CampaignWindow.Instance.Open();
        }
    }
}
