/*
 * Lets the player pick a Photon cloud region from a dropdown, and after a change reconnects to the
 * matching lobby. Initialization builds one option for each region the settings do not exclude.
 * The "none" entry carries a "code" parameter holding the best region in brackets. Choosing a
 * different region saves it and disconnects. It then rejoins either the Friends lobby or the
 * online campaign, depending on whether the campaign window is open, and refreshes the label when
 * the join completes.
 */
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class RegionDropdown : MonoBehaviour, IInitializableUI
{
    [SerializeField] private Localize regionLoc;
    [SerializeField] private LocalizationParamsManager regionLocParam;

    [SerializeField] private Button button;

    [SerializeField] private Image editIcon;

    [SerializeField] private Color enabledColor;
    [SerializeField] private Color disabledColor;

    /// <summary>
    /// Filled in OnInitializeUI. ChooseRegion, UpdatePanel and OnBestRegionChanged look up entries
    /// here by region code.
    /// </summary>
    private List<DropdownWindow.DropdownOption> options = new List<DropdownWindow.DropdownOption>();

    private IEnumerable<CloudRegionCode> regions;

    private CloudRegionCode choosedRegion;

    /// <summary>
    /// Recorded before disconnecting so that OnEndDisconnect knows which lobby to rejoin.
    /// </summary>
    private string curLobby;

    /// <summary>
    /// Keeps UpdatePanel and OnEnable from acting before the options list is built.
    /// </summary>
    private bool isInited;

    public void OnInitializeUI()
    {
        regions = EnumUtil.GetValues<CloudRegionCode>();
        regions.ToList().ForEach(region =>
        {
            if (!ManagerBase<SettingsManager>.Instance.IsRegionExcluded(region))
            {
                DropdownWindow.DropdownOption option = null;
                // Only the "none" entry gets a "code" parameter, whose value is the best region
                // code from preferences wrapped in brackets.
                if (region.ToString() == "none")
                {
                    var param = new LocalizationParamsManager.ParamValue
                    {
                        Name = "code", Value = "(" + PhotonHandler.BestRegionCodeInPreferences.ToString() + ")"
                    };
                    option = new DropdownWindow.DropdownOption(region, "CloudRegions/" + region.ToString(),
                        new[] { param });
                }
                else
                {
                    option = new DropdownWindow.DropdownOption(region, "CloudRegions/" + region.ToString(), null);
                }

                options.Add(option);
            }
        });
        // isInited is still false here, so this call returns at once. The label is first set by a
        // later OnEnable or load event.
        UpdatePanel();

        // Button interactability is read only once, so the icon colour does not follow later
        // changes.
        if (button.interactable)
        {
            editIcon.color = enabledColor;
        }
        else
        {
            editIcon.color = disabledColor;
        }

        gameObject.SetActive(false);

        SaveManager.LoadEndEvent += UpdatePanel;
        PhotonHandler.bestRegionChangedEvent += OnBestRegionChanged;
        isInited = true;
    }

    private void OnDestroy()
    {
        SaveManager.LoadEndEvent -= UpdatePanel;
        PhotonHandler.bestRegionChangedEvent -= OnBestRegionChanged;
    }

    private void OnEnable()
    {
        if (isInited)
        {
            UpdatePanel();
        }
    }

    public void ChooseRegion()
    {
        // The saved current region is passed as the preselected option.
        var choosedOption = options.Find(x => (CloudRegionCode)x.Option == ManagerBase<SettingsManager>.Instance.CurCloudRegion);
        DropdownWindow.Instance.OpenGeneric("DropdownTitles/ChooseServerDropdownTitle", choosedOption, options,
            OnChooseOption, false);
    }

    private void OnChooseOption(DropdownWindow.DropdownOption choosedOption)
    {
        choosedRegion = (CloudRegionCode)choosedOption.Option;

        if (CampaignWindow.Instance.IsOpened)
        {
            curLobby = "OnlineCampaign";
        }
        else
        {
            curLobby = "Friends";
        }

        // Picking the region already in use does nothing: nothing is saved and there is no
        // reconnect.
        if (choosedRegion != ManagerBase<SettingsManager>.Instance.CurCloudRegion)
        {
            ManagerBase<SettingsManager>.Instance.CurCloudRegion = choosedRegion;
            UpdatePanel();

            ManagerBase<SaveManager>.Instance.SaveLocal();

            NetworkManager.Instance.Disconnect(OnEndDisconnect);
        }
    }

    private void OnEndDisconnect(bool success)
    {
        if (curLobby == "Friends")
        {
            // The disconnect's success flag is not checked; the chosen lobby is joined either way.
            ManagerBase<MatchSetupManager>.Instance.JoinFriendsLobby(null, OnJoinLobby);
        }
        else
        {
            ManagerBase<MatchSetupManager>.Instance.JoinOnlineCampaignRoom(null, true, null, OnJoinLobby);
        }
    }

    private void OnJoinLobby(bool success)
    {
        UpdatePanel();
    }

    private void UpdatePanel()
    {
        if (!isInited) return;
        regionLoc.SetTerm(options.Find(x => (CloudRegionCode)x.Option == ManagerBase<SettingsManager>.Instance.CurCloudRegion).Term);
        if (ManagerBase<SettingsManager>.Instance.CurCloudRegion == CloudRegionCode.none)
        {
            // Only the automatic "none" label needs the best-region parameter filled in.
            regionLocParam.SetParameterValue("code", "(" + PhotonHandler.BestRegionCodeInPreferences.ToString() + ")",
                true);
        }
    }

    private void OnBestRegionChanged()
    {
        if (ManagerBase<SettingsManager>.Instance.CurCloudRegion == CloudRegionCode.none)
        {
            regionLocParam.SetParameterValue("code", "(" + PhotonHandler.BestRegionCodeInPreferences.ToString() + ")",
                true);
        }

        // The stored "none" option is updated too, so the dropdown shows the new best region the
        // next time it opens.
        LocalizationParamsManager.ParamValue param =
            new LocalizationParamsManager.ParamValue
            {
                Name = "code", Value = "(" + PhotonHandler.BestRegionCodeInPreferences.ToString() + ")"
            };
        options.Find(x => (CloudRegionCode)x.Option == CloudRegionCode.none).SetLocalizeParamValues(new[] { param });
    }
}
