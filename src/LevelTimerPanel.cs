/*
 * Shows the level time as minutes and seconds through two localization parameters. The panel is
 * visible while the always-visible setting is on, for showTime seconds after a control point is
 * set, or once the level is passed. Update re-evaluates that visibility every frame but refreshes
 * the text at most once per updateFrequency seconds. Reaching the finish hole stores the time,
 * which is then shown frozen after the level is passed.
 */
using System;
using I2.Loc;
using UnityEngine;

public class LevelTimerPanel : MonoBehaviour, IInitializableUI {

    [SerializeField] private Localize timerLoc;
    [SerializeField] private LocalizationParamsManager timerLocParams;
    [SerializeField] private float showTime = 4f;
    [SerializeField] private float updateFrequency = 0.5f;
    
    private float updateCooldown;
    /// <summary>
    /// Real time since startup, so the showTime window is not affected by time scale.
    /// </summary>
    private float setCPTime;
    private float levelPassTime;
    private long levelTimeSec;
    
    private const string timerMParam = "levelTimerM";
    private const string timerSParam = "levelTimerS";

    public void OnInitializeUI() {
        BallHoleBeh.SetControlPointEvent += OnSetControlPoint;
        TimerVisiblePanel.SwitchAlwaysVisibleEvent += OnSwitchAlwaysVisible;
    }

    private void OnDestroy() {
        BallHoleBeh.SetControlPointEvent -= OnSetControlPoint;
        TimerVisiblePanel.SwitchAlwaysVisibleEvent -= OnSwitchAlwaysVisible;
    }

    private void OnSetControlPoint( GolfHole golfHole ) {
        // Setting the object active restarts its Update calls, and the full cooldown makes the
        // text refresh on the next frame.
        setCPTime = Time.realtimeSinceStartup;
        gameObject.SetActive( true );
        updateCooldown = updateFrequency;

        if ( golfHole.IsFinishHole ) {
            levelPassTime = GameProgressManager.Instance.CurLevelTime;
        }
    }

    private void OnSwitchAlwaysVisible() {
        updateCooldown = updateFrequency;
        // Called directly because an inactive object receives no Update calls, so this is the only
        // way the panel can reappear after being hidden.
        Update();
    }

    private void Update() {
        
        var newState = 
            SettingsManager.Instance.isTimerAlwaysVisible || setCPTime + showTime > Time.realtimeSinceStartup ||
            MatchManager.Instance.IsCurrentLevelPassed;
        
        gameObject.SetActive( newState );

        // The cooldown stops growing once it reaches the frequency, so the text refreshes on the
        // first visible frame; with 0.5 it refreshes about twice a second.
        if ( updateCooldown < updateFrequency ) {
            updateCooldown += Time.deltaTime;
        }

        if ( newState && updateCooldown >= updateFrequency ) {
            updateCooldown = 0f;
            int seconds, minutes;
            if ( !MatchManager.Instance.IsCurrentLevelPassed ) {
                // Convert rounds to the nearest whole second, so 125.6 becomes 126.
                levelTimeSec = Convert.ToInt64( GameProgressManager.Instance.CurLevelTime );
                TimeUtils.SecondsToMS( levelTimeSec, out minutes, out seconds );
            } else {
                // A passed level shows the time stored at the finish hole instead of the running
                // time.
                TimeUtils.SecondsToMS( levelPassTime, out minutes, out seconds );
            }
            timerLocParams.SetParameterValue( timerMParam, minutes.ToString(), true );
            timerLocParams.SetParameterValue( timerSParam, seconds.ToString(), true );
            timerLoc.SetTerm( "GameWindow/levelTimerShort" );
            timerLoc.OnLocalize( true );
        }
    }
}
