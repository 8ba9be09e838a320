/*
 * Turns game events (rewards, hole hits, bets, campaign sync results) into queued notifications,
 * which Update then shows at most one per delay interval by spawning a prefab under this transform
 * and triggering its animation. Handlers subscribed in OnInitializeUI only enqueue. Update
 * dequeues, fills the panel and tracks it in the playing list until its animator leaves the
 * Notification state, then destroys it. In-match kinds are skipped while the game window is
 * closed, and removed from screen when a window opens while the game window is closed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class NotifiactionPanelsController : MonoBehaviour, IInitializableUI
{
	[SerializeField]
	private GameObject achievementNotificationPrefab;
	
	[SerializeField]
	private GameObject startsNotificationPrefab;

	[SerializeField]
	private GameObject betNotificationPrefab;

	[SerializeField]
	private GameObject hitsNotificationPrefab;

	[SerializeField]
	private GameObject timeNotificationPrefab;

	[SerializeField]
	private GameObject placeNotificationPrefab;
	
	/// <summary>
	/// Minimum seconds between two spawned notifications; notificationsCooldown counts up toward
	/// it.
	/// </summary>
	[SerializeField]
	private float notificationsDelay = 0.4f;
	
	[SerializeField]
	private Color greenTextColor;

	[SerializeField]
	private Color redTextColor;
	
	private Queue<Notification> notificationsQueue = new Queue<Notification>();
	
	private List<Notification> playingNotifications = new List<Notification>();
	/// <summary>
	/// Starting at 0 means the first queued notification waits a full delay before it shows.
	/// </summary>
	private float notificationsCooldown = 0;
	
	/// <summary>
	/// Bit values let the mask pick out in-match kinds; Achievement is 0 and Stars and Place lie
	/// outside the mask, so all three count as kinds that may show outside the game window.
	/// </summary>
	[Flags]
	private enum NotificationId
	{
		Achievement = 0,
		Stars = 1 << 0,
		MakeBet = 1 << 1,
		HitsFromHole = 1 << 2,
		BestHoleTime = 1 << 3,
		Place = 1 << 4,
		FinishBet = 1 << 5,
		GameWindowNotificationsMask = MakeBet | HitsFromHole | BestHoleTime | FinishBet,
	}
	
	/// <summary>
	/// Only the fields its id uses are filled; animator is set once its panel is spawned.
	/// </summary>
	private class Notification
	{
		public NotificationId id;
		
		public int coins;
		public int stars;
		public int hits;
		public int time;
		public int place;
		
		public Animator animator;
		/// <summary>
		/// Set once the animator is seen in the Notification state, so a panel is removed only
		/// after playing, not before its trigger takes effect.
		/// </summary>
		public bool isAnimationStart = false;
	}

	/// <summary>
	/// Subscribes six handlers; OnDestroy removes the same six.
	/// </summary>
	public void OnInitializeUI()
	{
		GameProgressManager.RewardEvent += OnReward;
		LevelRestarter.AddHoleHitsEvent += OnAddHoleHits;
		
		MoneyManager.MakeBetEvent += OnMakeBet;
		MoneyManager.FinishBetEvent += OnFinishBet;
		
		PlayerStatsManager.FinishSyncEvent += OnFinishSync;
		
		Window.WindowOpenedEvent += OnWindowOpened;
	}

	private void OnDestroy()
	{
		GameProgressManager.RewardEvent -= OnReward;
		LevelRestarter.AddHoleHitsEvent -= OnAddHoleHits;
		
		MoneyManager.MakeBetEvent -= OnMakeBet;
		MoneyManager.FinishBetEvent -= OnFinishBet;
		
		PlayerStatsManager.FinishSyncEvent -= OnFinishSync;
		
		Window.WindowOpenedEvent -= OnWindowOpened;		
	}

	private void OnReward(int stars, int coins)
	{	
		Notification notification = new Notification() { id = NotificationId.Stars, stars = stars, coins = coins };
		notificationsQueue.Enqueue(notification);
	}

	private void OnAddHoleHits(int hits)
	{	
		Notification notification = new Notification() { id = NotificationId.HitsFromHole, hits = hits };
		notificationsQueue.Enqueue(notification);
	}

	private void OnMakeBet(int coins)
	{	
		Notification notification = new Notification() { id = NotificationId.MakeBet, coins = coins };
		notificationsQueue.Enqueue(notification);
	}

	/// <summary>
	/// Zero coins shows the place alone; otherwise place and winnings, e.g. coins 50 and place 2
	/// give a FinishBet panel reading "+50".
	/// </summary>
	private void OnFinishBet(int coins, int place)
	{
		Notification notification;
		if (coins == 0)
		{
			notification = new Notification() { id = NotificationId.Place, place = place, coins = coins };
		}
		else
		{
			notification = new Notification() { id = NotificationId.FinishBet, place = place, coins = coins };			
		}
		notificationsQueue.Enqueue(notification);
	}

	/// <summary>
	/// Only a successful sync in FriendsCampaign mode queues a place for the local player; if no
	/// local player's stats are found, nothing is queued.
	/// </summary>
	private void OnFinishSync(bool success)
	{
		if (success && ManagerBase<MatchSetupManager>.Instance.Mode == MatchSetupManager.GameMode.FriendsCampaign)
		{
			PlayerStatsManager.PlayerStats localPlayer = ManagerBase<PlayerStatsManager>.Instance.playersStats.Find(x => x.player.IsLocal);
			if (localPlayer != null)
			{
				Notification notification = new Notification() { id = NotificationId.Place, place = localPlayer.place };
				notificationsQueue.Enqueue(notification);
			}
		}
	}

	private void Update()
	{
		// Spawns only once the cooldown has reached the delay and something is queued; resetting
		// the cooldown makes the next one wait another full delay.
		if (notificationsCooldown >= notificationsDelay && notificationsQueue.Count > 0)
		{
			notificationsCooldown = 0;

			Notification notification = null;
			if (!GameWindow.Instance.IsOpened)
			{
				// While the game window is closed, in-match notifications are dropped from the
				// queue until another kind is found, the last item left too.
				do 
				{
					notification = notificationsQueue.Dequeue();
				}
				while((notification.id & NotificationId.GameWindowNotificationsMask) != 0 && notificationsQueue.Count > 0);
				// Still in-match here only when the queue ran empty, so nothing shows this tick
				// even though the cooldown was already reset.
				if ((notification.id & NotificationId.GameWindowNotificationsMask) != 0)
				{
					notification = null;
				}
			}
			else
			{
				notification = notificationsQueue.Dequeue();
			}
			
			if (notification != null)
			{
				GameObject notificationGO = null;
				
				// Kinds are compared for exact equality, not as flags, so each branch handles one
				// kind.
				if (notification.id == NotificationId.BestHoleTime)
				{
					notificationGO = GameObject.Instantiate(timeNotificationPrefab, transform);
					SimpleNotificationPanel simpleNotification = notificationGO.GetComponent<SimpleNotificationPanel>();
					
					int ss, mm, hh;
					TimeUtils.SecondsToHMS(notification.time, out hh, out mm, out ss);
					// Only the hour part picks the term: nonzero hours select the full format,
					// otherwise the short one.
					if (hh > 0)
					{
						simpleNotification.notificationLoc.SetTerm("notifications/holeTimeFull");
					}
					else
					{
						simpleNotification.notificationLoc.SetTerm("notifications/holeTimeShort");
					}
					
					notification.animator = notificationGO.GetComponent<Animator>();
				}
				else if (notification.id == NotificationId.MakeBet)
				{
					notificationGO = GameObject.Instantiate(betNotificationPrefab, transform);
					DoubleNotificationPanel doubleNotification = notificationGO.GetComponent<DoubleNotificationPanel>();
					
					doubleNotification.leftTextLoc.SetTerm("notifications/arenaBetNotification");
					doubleNotification.rightText.text = notification.coins.ToString();
					doubleNotification.rightText.color = redTextColor;
				}
				else if (notification.id == NotificationId.HitsFromHole)
				{
					notificationGO = GameObject.Instantiate(hitsNotificationPrefab, transform);
					SimpleNotificationPanel notificationScript = notificationGO.GetComponent<SimpleNotificationPanel>();
					// The Localize component is switched off so the plain hit count written next
					// is what the panel shows.
					notificationScript.notificationLoc.enabled = false;
					
					notificationScript.notificationText.text = notification.hits.ToString();
				}
				else if (notification.id == NotificationId.Stars)
				{
					notificationGO = GameObject.Instantiate(startsNotificationPrefab, transform);
					StarsNotificationPanel starsNotification = notificationGO.GetComponent<StarsNotificationPanel>();
					starsNotification.SetStars(notification.stars);
					starsNotification.coinsText.text = notification.coins.ToString();
				}
				else if (notification.id == NotificationId.Place)
				{
					notificationGO = GameObject.Instantiate(placeNotificationPrefab, transform);
					SimpleNotificationPanel notificationScript = notificationGO.GetComponent<SimpleNotificationPanel>();
					
					notificationScript.notificationText.text = notification.place.ToString();
					// The term is built from the place number, e.g. place 3 uses
					// "notifications/place3".
					notificationScript.notificationLoc.SetTerm("notifications/place" + notification.place.ToString());
				}
				else if (notification.id == NotificationId.FinishBet)
				{
					notificationGO = GameObject.Instantiate(betNotificationPrefab, transform);
					DoubleNotificationPanel doubleNotification = notificationGO.GetComponent<DoubleNotificationPanel>();
					
					doubleNotification.leftTextLoc.SetTerm("notifications/place" + notification.place.ToString());
					doubleNotification.rightText.text = "+" + notification.coins.ToString();
					doubleNotification.rightText.color = greenTextColor;
				}
				
				// Every spawned prefab needs an Animator; the trigger starts the Notification
				// state that the tracking below watches.
				notification.animator = notificationGO.GetComponent<Animator>();
				notification.animator.SetTrigger("Notification");
				
				playingNotifications.Add(notification);
			}
		}
		
		// The cooldown grows only until it reaches the delay, e.g. 0.39 plus a 0.02 frame gives
		// 0.41 and then stops growing.
		if (notificationsCooldown < notificationsDelay)
		{
			notificationsCooldown += Time.deltaTime;
		}
		
		// A panel is destroyed after it has entered the Notification state and then left it.
		playingNotifications.ForEach(notification =>
		{
			if (notification.animator.GetCurrentAnimatorStateInfo(0).IsName("Notification"))
			{
				notification.isAnimationStart = true;
			}
			else if (notification.isAnimationStart)
			{
				Destroy(notification.animator.gameObject);
			}
		});
		
		// Destroy takes effect after the frame, so the same state test can still query these
		// animators and drops exactly the entries just destroyed.
		playingNotifications.RemoveAll(x => x.isAnimationStart && !x.animator.GetCurrentAnimatorStateInfo(0).IsName("Notification"));
	}
	
	/// <summary>
	/// In-match panels still playing are destroyed and dropped, while stars and place panels keep
	/// playing; queued in-match entries are left for Update to skip.
	/// </summary>
	private void OnWindowOpened(Window prevWindow)
	{
		if (!GameWindow.Instance.IsOpened && playingNotifications.Count > 0)
		{
			playingNotifications.ForEach(notification =>
			{
				if ((notification.id & NotificationId.GameWindowNotificationsMask) != 0)
				{
					Destroy(notification.animator.gameObject);
				}
			});
			
			playingNotifications.RemoveAll(x => (x.id & NotificationId.GameWindowNotificationsMask) != 0);
			
		}
	}
}
