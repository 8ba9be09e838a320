using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;

public class ObservePanel : MonoBehaviour, IInitializableUI
{
    [SerializeField]
    private Text observeTargetText;

    [SerializeField]
    private Text playerNumberText;

    public void OnInitializeUI()
    {
        RoleManager.ChangePlayerRoleEvent += OnChangeRole;
        RoleManager.updateClientsListEvent += OnUpdateClientsList;
    }

    private void OnDestroy()
    {
        RoleManager.ChangePlayerRoleEvent -= OnChangeRole;
        RoleManager.updateClientsListEvent -= OnUpdateClientsList;
    }

    private void OnUpdateClientsList()
    {
        if(ManagerBase<RoleManager>.Instance.CurPlayerRole == RoleManager.PlayerRole.Observing)
        {
            UpdatePanel();
        }
    }

    private void OnChangeRole(RoleManager.PlayerRole role)
    {
        if (role == RoleManager.PlayerRole.Observing)
        {
            UpdatePanel();
        }
    }

    /// <summary>
    /// Checked every physics step, so an invalid target is replaced at once.
    /// </summary>
    private void FixedUpdate()
    {
        // When player hit the ball and then finish a level, then target will be invalid.
        // To prevent this state target changes instantly with default settings.
        if (IdleObserveCamController.Instance.IsTargetValid() == false)
        {
            // Instantly.
            ChangeObserveTarget();
        }
    }

    private void OnEnable()
    {
        UpdatePanel();
    }

    #region Call back's
    public void ChangeObserveTarget(bool next = true)
    {
        // When all players will be finish the level, don't change target.
        if(SkinBase<BallSkinTransform>.instances.Any(x => !x.IsBackupObj && !ManagerBase<PlayerStatsManager>.Instance.IsPlayerFinished(x.photonView.owner)) == true)
        {
            IdleObserveCamController.Instance.ChangeObserveTarget(next);
            UpdatePanel();
        }
    }
    #endregion

    private void UpdatePanel()
    {
        // If target isn't null and target is not Backup object.
        if (IdleObserveCamController.Instance.Target != null && IdleObserveCamController.Instance.Target.IsBackupObj == false)
        {
            // Cache all players who isn't finished.
            var ballSkinTransForms = SkinBase<BallSkinTransform>.instances.FindAll(x => !x.IsBackupObj && !ManagerBase<PlayerStatsManager>.Instance.IsPlayerFinished(x.photonView.owner));

            // If all player finished, then get didn't fliter list.
            if (ballSkinTransForms.Count == 0)
            {
                ballSkinTransForms = SkinBase<BallSkinTransform>.instances;
            }

            if (IdleObserveCamController.Instance.Target.photonView.owner != null)
            {
                observeTargetText.text = ManagerBase<IAPManager>.Instance.GetPlayerColoredNick(IdleObserveCamController.Instance.Target.photonView.owner);
            }
            else
            {
                observeTargetText.text = ManagerBase<IAPManager>.Instance.GetPlayerColoredNick(PhotonNetwork.player);
            }

            // The number is the 1-based index; the target missing from the list shows as 0.
            playerNumberText.text = string.Format("{0}/{1}", ballSkinTransForms.ToList().IndexOf(IdleObserveCamController.Instance.Target) + 1, ballSkinTransForms.Count());
        }
        else
        {
            observeTargetText.text = ManagerBase<IAPManager>.Instance.GetPlayerColoredNick(PhotonNetwork.player);
            playerNumberText.text = "1/1";
        }
    }
}
