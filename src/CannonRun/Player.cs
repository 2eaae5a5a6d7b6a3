/*
 * Runs the player ball through a game: it sits in a cannon, is launched by physics, collects
 * pickups, lands in the next cannon, or dies on a solid hit or a long fall. Load asks the save
 * manager for persistent data, and LoadingFinished applies it, sets the difficulty and enters the
 * main menu. StartLevel resets the per-run counters, seats the player in the start cannon and
 * shoots after a delay. Update ticks the helmet and multiplier timers and shows the death
 * notifications once the die animation has finished. LateUpdate tracks heights, difficulty and
 * falling deaths. SetNewCannon and OnShoot switch the Rigidbody between a parented, sleeping state
 * and free flight, and the InCannon and m_collisionTriggered flags gate both collision handlers.
 */
using System;
using DG.Tweening;
using DarkTonic.MasterAudio;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using GarneRa;
using I2.Loc;
using GarneRa.utility;
using Com.LuisPedroFonseca.ProCamera2D;
using DoozyUI;

namespace CannonRun
{
    public class Player : MonoBehaviour 
    {
		public PlayerVisual Visual;
		/// <summary>
		/// Localization key that ScriptLocalization.Get turns into the rating notification text.
		/// </summary>
		private static readonly string RATE_OUR_GAME = "Rate our Game";
		/// <summary>
		/// Base seconds of the multiplier window; it is scaled by Difficulty, so a Difficulty of
		/// 1.2 gives 2.5 * 1.2 = 3 seconds.
		/// </summary>
		public const float MULTIPLIER_STAR_TIME = 2.5f;
		/// <summary>
		/// Time scale used while the die animation plays.
		/// </summary>
		public const float SLOW_MOTION = 0.5f;
        
        /// <summary>
        /// Delay before HitAnimationDone runs; the delayed call ignores time scale, so this is real
        /// seconds even during slow motion.
        /// </summary>
        const float DIE_ANIMATION_TIME = 2.0f;
        /// <summary>
        /// Star cap; the third star switches on super pickups and stops further multiplier growth.
        /// </summary>
        const float MAX_STARS = 3f;

        /// <summary>
        /// TopFocus values for the forward-focus camera extension: standard play, the reset used in
        /// the menu, and a middle setting.
        /// </summary>
        const float STANDARD_CAMERA_FOCUS = 0.15f;
        const float RESET_CAMERA_FOCUS = 0.001f;
        const float MID_CAMERA_FOCUS = 0.5f;

        /// <summary>
        /// Also serves as the one-second duration of the camera Z tweens in StartMainMenu and
        /// SetCameraPosition.
        /// </summary>
        const float STANDARD_CAMERA_OFFSET = 1f;
        const float MAINMENU_CAMERA_OFFSET = 0.5f;

        public const int STANDARD_REWARDEDAD_HEARTS = 3;
        public const int STANDARD_REWARDEDAD_AIMS  = 3;

        /// <summary>
        /// Found in Awake as the first Cannon under the Game object; it is the seat for the menu
        /// and for each new run.
        /// </summary>
        public Cannon StartCannon { get; private set; }

        public Rigidbody Rigidbody { get; private set; }
        public SphereCollider SphereCollider { get; private set; }
        public bool InCannon { get; private set; }
		public Cannon CurrentCannon { get; private set; }
		public bool Dead { get; private set; }

		/// <summary>
		/// Highest value of world y minus 40 reached in the current run, reset by StartLevel.
		/// </summary>
		public ObscuredFloat MaxHeight { get; private set; }
        /// <summary>
        /// Height gained above m_startHeight1X, the baseline that moves up to MaxHeight after each
        /// death.
        /// </summary>
        public ObscuredFloat MaxHeight1X { get; private set; }

		public PersistentPlayerData PersistentData { get; private set; }
        public bool LoadingDone { get; private set; }

		/// <summary>
		/// Number of Pickup.DataList entries whose Meter lies below the best height, as computed by
		/// UpdatePickupsUnlocked.
		/// </summary>
		public int PickupsUnlocked { get; set; }
		public ObscuredInt NumBottles { get; private set; }
        /// <summary>
        /// A star is earned each time Multiplier reaches a multiple of this value.
        /// </summary>
        public ObscuredInt MultipliersForStar;

		public int Multiplier { get; private set; }
        public ObscuredBool AimOn { get; private set; }
        public bool DieOrLiveNotificationVisible { get; set; }
        /// <summary>
        /// Respawns in this run; once it reaches DieOrLiveNotification.RESPAWN_COSTS.Length, the
        /// next death ends the run.
        /// </summary>
        public int Respawns { get; private set; }
        public bool Dying { get; private set; }
        public float Difficulty { get; private set; }
        public bool HelmetOn { get; private set; }

        /// <summary>
        /// Helmet duration in seconds, copied into m_helmTimer by DeactivateHelmet, which re-arms
        /// it for the next activation.
        /// </summary>
        public ObscuredFloat HelmetTimer;
        [Space]
        public ObscuredInt PlayTimeForRating;
		public ObscuredInt PlayTimeForConnectionRequest;
		public ObscuredInt AmountForRating;
		public ObscuredInt AmountForConnectionRequest;
		public ObscuredInt MinPickupsUnlockedForDailyReward;
		public ObscuredLong NextDailyReward;
		public ObscuredInt DailyReward;
		public ObscuredInt GameServiceConnectReward;
        public ObscuredInt MaxLostHeartsToSpecialOffer;

		public TrajectoryVisual TrajectoryVisual;
		/// <summary>
		/// Index 0 is the base factor, and index i + 1 applies once height level i is passed, so
		/// this array needs one more entry than EndlessLevel.HeightLevels.
		/// </summary>
		public float[] DifficultyFactors;

        public float MainMenuCamPos;
        public float StartGameCamPos;

		/// <summary>
		/// Set by the first solid hit, so later trigger and collision events are ignored until
		/// SetNewCannon clears it.
		/// </summary>
		private bool m_collisionTriggered;
		private Action m_loadingDoneAction;
		/// <summary>
		/// Cannon of the last shot; ResetToLastCannon puts the player back here on a continue.
		/// </summary>
		private Cannon m_respawnCannon;
		private float m_multiplierTimer;
		private int m_numStars;
		/// <summary>
		/// Set when the die animation ends and consumed by the next Update during play, so the
		/// notification is shown only once.
		/// </summary>
		private bool m_hitAnimDone;
		/// <summary>
		/// Makes sure the new-record notification fires at most once per run.
		/// </summary>
		private bool m_brokeRecord;
		private InGameHud m_ingameHud;
		private ProCamera2DForwardFocus m_camForwardFocus;
        private ProCamera2D m_camera;
        private float m_startHeight1X;

        /// <summary>
        /// Launches the player from the current cannon, but only while the game is playing and the
        /// player is seated.
        /// </summary>
        public void OnShoot()
        {
            if (!Singleton<Game>.Instance.IsPlaying())
                return;

            if (!InCannon)
                return;

            Rigidbody.WakeUp();
            Rigidbody.detectCollisions = true;
            Rigidbody.useGravity = true;

            Vector3 shootFrom = CurrentCannon.transform.localEulerAngles;
            // int.MaxValue marks a cannon with no stored rotation; otherwise the cannon is turned
            // to that angle only to aim this shot, and it is turned back at the end.
            if (CurrentCannon.LastRotationPos != int.MaxValue)
            {
                Vector3 angle = shootFrom;
                angle.z = CurrentCannon.LastRotationPos;
                CurrentCannon.transform.localEulerAngles = angle;
            }

            float angleRotationInRadians = CurrentCannon.transform.eulerAngles.z * Mathf.Deg2Rad;
            float sin = Mathf.Sin(angleRotationInRadians);
            float cos = Mathf.Cos(angleRotationInRadians);
            Vector2 up = Vector2.up;
            // Rotates Vector2.up by the cannon's z angle to get (-sin, cos); for example, 90°
            // gives (-1, 0), a shot to the left.
            Vector2 dir = new Vector2(up.x * cos - up.y * sin, up.x * sin + up.y * cos);
            
            if (m_multiplierTimer > 0 && CurrentCannon.Type != Cannon.CannonType.AUTO)
                CurrentCannon.Visual.ShowBonusEffect();
            
            CurrentCannon.Shoot();

            // ForceMode.Force is applied in a single call, so the cannon's Force value determines
            // the launch strength through one physics step.
            Rigidbody.AddForce( dir * CurrentCannon.Force, ForceMode.Force);

            // The player is unparented before being moved, so the position is in world space and
            // the cannon's scale no longer applies.
            transform.parent = null;
            transform.position = CurrentCannon.transform.position;
            transform.localScale = Vector3.one;
            InCannon = false;
            m_collisionTriggered = false;

            m_respawnCannon = CurrentCannon;
            // This height is the reference for CheckForFallingDeath.
            m_lastCannonPos = CurrentCannon.transform.position.y;

            Visual.StartShoot();

            if (CurrentCannon.LastRotationPos != int.MaxValue)
            {
                CurrentCannon.transform.localEulerAngles = shootFrom;
            }
        }

		/// <summary>
		/// Writes PersistentData through the save manager.
		/// </summary>
		public void Save()
		{
			Singleton<SaveGameManager>.Instance.Save( PersistentData );
		}

        public void ResetLoadingDone()
        {
            LoadingDone = false;
        }
        
		/// <summary>
		/// Starts an asynchronous load; LoadingFinished receives the data and later invokes the
		/// stored callback.
		/// </summary>
		public void Load(Action _loadingDone = null )
		{
            LoadingDone = false;
			Singleton<SaveGameManager>.Instance.Load( LoadingFinished );
			m_loadingDoneAction = _loadingDone;
		}

		/// <summary>
		/// Only works in debug builds: it replaces the data with defaults, deletes the three backup
		/// slots and the whole persistent data folder, then saves the fresh data.
		/// </summary>
		public void ResetSave()
		{
			if (!Debug.isDebugBuild)
				return;

			PersistentData = new PersistentPlayerData();
			UpdatePickupsUnlocked();

			Singleton<AchievementManager>.Instance.LoadAchievements();

			Singleton<SaveGameManager>.Instance.Fsm.SetState( SaveGameManager.STATE_IDLE );

			Singleton<SaveGameManager>.Instance.DeleteFile("crsvg.bak", 1, true);
			Singleton<SaveGameManager>.Instance.DeleteFile("crsvg.bak", 2, true);
			Singleton<SaveGameManager>.Instance.DeleteFile("crsvg.bak", 0, true);

            System.IO.Directory.Delete(Application.persistentDataPath, true);
            
			Save();
		}

		/// <summary>
		/// A null result falls back to default data, and in that case no backup is written and the
		/// save state is left unchanged.
		/// </summary>
		public void LoadingFinished( PersistentPlayerData _data )
		{
			PersistentData = _data ?? new PersistentPlayerData();
			if (_data != null)
			{
				Singleton<SaveGameManager>.Instance.Fsm.SetState( SaveGameManager.STATE_IDLE );
				Singleton<SaveGameManager>.Instance.SaveBackup( PersistentData );
			}

			Pickup.LoadPickupData();
			UpdatePickupsUnlocked();

            Singleton<AudioSystem>.Instance.SetMusicVolume( PersistentData.TempMusicVolume );
            Singleton<AudioSystem>.Instance.SetSfxVolume( PersistentData.TempSfxVolume );

            Singleton<AchievementManager>.Instance.RemoveSavedAchievements();
            Singleton<Game>.Instance.UpdatePowerSaveSettings();

	        // Tell interested listeners that player loading is done and he is ready for use now
	        if (m_loadingDoneAction != null)
		        m_loadingDoneAction.Invoke();

			// Runs once per threshold value: after the stored value is raised to
			// PlayTimeForConnectionRequest, the condition fails on later loads.
			if (PersistentData.GameServiceConnectReward < PlayTimeForConnectionRequest && Singleton<GameServiceManager>.Instance.IsConnected())
			{
				PersistentData.GameServiceConnectReward = PlayTimeForConnectionRequest;
				UpdateAchievementsAndLeaderboards();

                Save();
			}

            // Difficulty restarts at the base factor before any height-based raise.
            Difficulty = DifficultyFactors[0];
            CheckForNewDifficultyLevel();

            StartMainMenu();
            // In the editor, LoadingDone waits 1.5 unscaled seconds; in builds it is set at once.
            if (Application.isEditor)
                DOVirtual.DelayedCall(1.5f, delegate { LoadingDone = true; }, true);
            else
                LoadingDone = true;
		}

		/// <summary>
		/// Resets per-run state, seats the player in the start cannon if not already seated, and
		/// fires after 0.75 scaled seconds.
		/// </summary>
		public void StartLevel(Cannon _cannon)
		{
            Dead = false;
            MaxHeight = 0f;
            MaxHeight1X = 0f;
            m_startHeight1X = 0;
            m_brokeRecord = false;
            NumBottles = 0;
            SphereCollider.enabled = true;

            Respawns = 0;

			UpdatePickupsUnlocked();
			ResetMultiplier();
            m_ingameHud.StartLevel();
            
			GoogleAnalyticsV4.instance.LogEvent("GameEvent", "StartLevel", string.Empty, PersistentData.Hearts);
			
			if (!InCannon)
			{
                gameObject.SetActive(true);
				transform.position = Vector3.zero;
				// Passing true as the first-cannon flag refreshes the multiplier timer without
				// counting a landing.
				SetNewCannon(StartCannon, true);
			}

            DOVirtual.DelayedCall(0.75f, OnShoot, false);
            // May pause the UI and show the rating notification before the delayed shot.
            CheckForRatingNotification();

            SetCameraPosition();
            ActivateAim();
            ActivateHelmet();
		}

        /// <summary>
        /// Camera presets: each one sets the vertical offset, how far the camera looks ahead, and
        /// whether that look-ahead stays when the player stops.
        /// </summary>
        public void SetStandardCameraFocus()
        {
            m_camera.OverallOffset.y = STANDARD_CAMERA_OFFSET;
            m_camForwardFocus.TopFocus = STANDARD_CAMERA_FOCUS;
            m_camForwardFocus.MaintainInfluenceOnStop = true;
        }

        public void SetMidCameraFocus()
        {
            m_camera.OverallOffset.y = STANDARD_CAMERA_OFFSET;
            m_camForwardFocus.TopFocus = MID_CAMERA_FOCUS;
            m_camForwardFocus.MaintainInfluenceOnStop = false;
        }

        public void SetMainMenuCameraFocus()
        {
            m_camera.OverallOffset.y = MAINMENU_CAMERA_OFFSET;
            m_camForwardFocus.TopFocus = RESET_CAMERA_FOCUS;
            m_camForwardFocus.MaintainInfluenceOnStop = false;
        }

        /// <summary>
        /// Returns early until Awake has cached the Rigidbody and start cannon; otherwise it shows
        /// the player seated in the start cannon with the menu camera.
        /// </summary>
        public void StartMainMenu()
        {
            if (StartCannon == null || Rigidbody == null)
                return;

            gameObject.SetActive(true);
            StartCannon.gameObject.SetActive(true);
            StartCannon.Init(Difficulty);

            SetMainMenuCameraFocus();

            Camera.main.transform.DOMoveZ(MainMenuCamPos, STANDARD_CAMERA_OFFSET).SetEase(Ease.InOutCubic);

            Dead = false;
            gameObject.SetActive(true);
            SetNewCannon(StartCannon);
            StartCannon.Visual.ResetCannonAssetPosition();
        }

        /// <summary>
        /// Resets ProCamera2D, snaps the camera to the origin while keeping its z value, then
        /// tweens z to StartGameCamPos.
        /// </summary>
        private void SetCameraPosition()
        {
            Vector3 oldCamPos = Camera.main.transform.position;

            Camera.main.GetComponent<ProCamera2D>().Reset(true);

            Vector3 camPos = Vector3.zero;
            camPos.z = oldCamPos.z;
            Camera.main.transform.position = camPos;

            Camera.main.transform.DOMoveZ(StartGameCamPos, STANDARD_CAMERA_OFFSET).SetEase(Ease.Linear);

            SetStandardCameraFocus();
        }

        /// <summary>
        /// Caches components and hides both the player and the start cannon; calling Die here also
        /// arms the helmet timer.
        /// </summary>
        void Awake()
        {
            SphereCollider = GetComponent<SphereCollider>();
            Rigidbody = GetComponent<Rigidbody>();

            LoadingDone = false;
            m_ingameHud = Singleton<Game>.Instance.UIContainer.GetComponentInChildren<InGameHud>(true);
            StartCannon = Singleton<Game>.Instance.GetComponentInChildren<Cannon>(true);
            m_camera = Camera.main.GetComponent<ProCamera2D>();
            m_camForwardFocus = Camera.main.GetComponent<ProCamera2DForwardFocus>();

            transform.position = Vector3.zero;
            Die();
            gameObject.SetActive(false);
            StartCannon.gameObject.SetActive(false);
        }

		/// <summary>
		/// Takes the larger of the run height and the saved height. For example, with Meters 10, 50
		/// and 200 and a height of 60, the result is 2. If no entry is passed, the value stays
		/// unchanged.
		/// </summary>
		public void UpdatePickupsUnlocked()
		{
            if (!Application.isPlaying)
                return;

			if (Pickup.DataList == null)
				return;

			float maxHeight = Mathf.Max(Singleton<Game>.Instance.Player.MaxHeight, Singleton<Game>.Instance.Player.PersistentData.MaxHeight);

			int oldPickupsUnlocked = PickupsUnlocked;

			for (int i = 0; i < Pickup.DataList.Count; ++i)
			{
				if (maxHeight > Pickup.DataList[i].Meter)
					PickupsUnlocked = i + 1;
			}

			// The level pickups are refreshed and the change is logged only when the count
			// actually changed.
			if (PickupsUnlocked != oldPickupsUnlocked)
			{
				Singleton<Game>.Instance.EndlessLevel.UpdatePickups();
				GoogleAnalyticsV4.instance.LogEvent("GameEvent", "PickupUnlocked" + Singleton<Game>.Instance.Player.PickupsUnlocked, string.Empty, 1);

			}
		}

		public void AddHeart()
		{
			PersistentData.Hearts++;
			m_ingameHud.AddHeart();
		}

		/// <summary>
		/// Ends super mode if three stars were reached, and puts time scale back to 1, which also
		/// undoes super-pickup speed-ups.
		/// </summary>
		public void ResetMultiplier()
		{
			if (m_numStars >= MAX_STARS)
			{
				Singleton<Game>.Instance.EndlessLevel.SetSuperPickups(false);
                Visual.ResetBeatPulse();
                Singleton<Game>.Instance.PlaylistController.ChangePlaylist("game playlist", true);
			}
            
            Time.timeScale = 1f;

            Multiplier = 0;
			m_numStars = 0;

			m_ingameHud.RemoveStars();
		}

		/// <summary>
		/// Called on each landing. It does nothing during the first tutorial parts, and an auto
		/// cannon only refreshes the timer.
		/// </summary>
		public void RestartMultiplier()
		{
			if (PersistentData.TutorialPartsPlayed <= 4)
				return;

			if (m_respawnCannon != null && m_respawnCannon.Type == Cannon.CannonType.AUTO)
			{
				m_multiplierTimer = MULTIPLIER_STAR_TIME * Difficulty;
				return;
			}

			// A landing counts only if the previous window has not expired. For example, with
			// MultipliersForStar at 5, landings 5, 10 and 15 give stars, and the third turns on
			// super pickups.
			if (m_multiplierTimer > 0.0f && m_numStars < MAX_STARS)
			{
				Multiplier++;

				if (Multiplier > 0 && Multiplier % MultipliersForStar == 0)
				{
					m_numStars++;
					m_ingameHud.AddStar();

					if (m_numStars >= MAX_STARS)
					{
						Singleton<Game>.Instance.EndlessLevel.SetSuperPickups(true);
                        Visual.TriggerBeatPulse();
                        Singleton<Game>.Instance.PlaylistController.ChangePlaylist("superfruit playlist", true);
					}
				}
			}

			m_multiplierTimer = MULTIPLIER_STAR_TIME * Difficulty;
		}

		/// <summary>
		/// Continue after a death: it clears the multiplier, respawns at the last cannon and counts
		/// the respawn.
		/// </summary>
		public void RemoveHeart()
		{
			m_ingameHud.RemoveHeart();
			ResetMultiplier();

			ResetToLastCannon();
			Respawns++;
		}
        
		/// <summary>
		/// Hides the player and drops the active aim and helmet.
		/// </summary>
		public void Die()
		{
            DeactivateAim();
            DeactivateHelmet();
            gameObject.SetActive(false);
            Dead = true;
		}

		/// <summary>
		/// Resubmits achievements and four stored scores.
		/// </summary>
		public void UpdateAchievementsAndLeaderboards()
		{
			Singleton<AchievementManager>.Instance.ResubmitAllAchievements();

			Singleton<LeaderboardManager>.Instance.SubmitScoreToLeaderboard("YOUR_LEADERBOARD_ID_CHEST_OPENS", PersistentData.AdsWatched);
            Singleton<LeaderboardManager>.Instance.SubmitScoreToLeaderboard("YOUR_LEADERBOARD_ID_HIGHEST_STARTJUMP", PersistentData.MaxHeight1X);
			Singleton<LeaderboardManager>.Instance.SubmitScoreToLeaderboard("YOUR_LEADERBOARD_ID_HIGHEST_LIFETIME", PersistentData.MaxHeight);
            Singleton<LeaderboardManager>.Instance.SubmitScoreToLeaderboard("YOUR_LEADERBOARD_ID_MOST_PICKUPS", (int)PersistentData.Juice);
		}

		/// <summary>
		/// Ignored while seated or after a hit. A pickup is checked first; otherwise a cannon
		/// trigger seats the player as a landing.
		/// </summary>
		private void OnTriggerEnter(Collider _collider)
		{
			if (InCannon)
				return;

			if (m_collisionTriggered)
				return;

			Pickup pickup = _collider.transform.GetComponent<Pickup>();
			if (pickup != null)
			{
				CollectPickup( pickup );
				return;
			}

			Cannon cannon = _collider.transform.GetComponent<Cannon>();
			if (cannon == null)
				return;

			SetNewCannon(cannon);
		}

		/// <summary>
		/// Any solid collision during flight kills the player; the Obstacle, if any, is looked up
		/// on the collider's parent.
		/// </summary>
		void OnCollisionEnter(Collision _collision)
		{
			if (InCannon)
				return;

			if (m_collisionTriggered)
				return;

            Camera.main.GetComponent<ProCamera2DShake>().Shake();

            Obstacle obstacle = _collision.collider.transform.parent.GetComponent<Obstacle>();
            if (obstacle != null)
            {
                obstacle.TriggerHitAnimation(null);
            }

			m_collisionTriggered = true;
			TriggerDieAnimation();
		}

		/// <summary>
		/// Freezes physics, plays the death effects in slow motion and schedules HitAnimationDone
		/// after two real seconds.
		/// </summary>
		private void TriggerDieAnimation()
		{
            Dying = true;
            Camera.main.GetComponent<ProCamera2DShake>().Shake();

            Time.timeScale = SLOW_MOTION;
            // Scales the physics step with time scale: 0.5 * 0.02 = 0.01 seconds, so physics steps
            // stay in step with the slowed game time.
            Time.fixedDeltaTime = Time.timeScale * 0.02f;

            Singleton<Game>.Instance.HideAllNotifications();
            SphereCollider.enabled = false;

            Rigidbody.detectCollisions = false;
            Rigidbody.useGravity = false;
            Rigidbody.Sleep();
            Visual.StartDie();
            MasterAudio.PlaySoundAndForget("playerDies");

            DOVirtual.DelayedCall(DIE_ANIMATION_TIME, HitAnimationDone, true);

			CheckForNewMaxHeight1X();

			if (m_numStars >= MAX_STARS)
			{
                Singleton<Game>.Instance.PlaylistController.ChangePlaylist("game playlist", true);
			}

			if (Singleton<Game>.Instance.EndlessLevel == null)
				return;

			if (Singleton<Game>.Instance.EndlessLevel.CurrentLevelPart == null)
				return;

			GoogleAnalyticsV4.instance.LogEvent("GameEvent", "PlayerKilled " + Singleton<Game>.Instance.EndlessLevel.CurrentLevelPart.name, string.Empty, 0);
		}

		/// <summary>
		/// Puts time back to normal, counts one more death toward the special offer, saves, and
		/// flags Update to show the death notification.
		/// </summary>
		private void HitAnimationDone()
		{
            Time.timeScale = 1.0f;
            Time.fixedDeltaTime = Time.timeScale * 0.02f;

            Rigidbody.detectCollisions = false;
            Rigidbody.useGravity = false;
            Rigidbody.Sleep();

            PersistentData.LastSpecialOffer++;

			DeactivateAim();
            Save();
			m_hitAnimDone = true;
            Dying = false;
		}

        /// <summary>
        /// Stores the best gain as an int, so 37.8 is saved as 37. It then moves the baseline so
        /// the next gain is measured from the best height so far.
        /// </summary>
        private void CheckForNewMaxHeight1X()
		{
			if (PersistentData.MaxHeight1X < MaxHeight1X)
			{
				PersistentData.MaxHeight1X = (int)MaxHeight1X;
                Singleton<LeaderboardManager>.Instance.SubmitScoreToLeaderboard("YOUR_LEADERBOARD_ID_HIGHEST_STARTJUMP", PersistentData.MaxHeight1X);
			}

			MaxHeight1X = 0f;
            m_startHeight1X = MaxHeight;
		}

		/// <summary>
		/// Resets the level to the respawn cannon and seats the player as if at the first cannon,
		/// so the timer is refreshed without a landing being counted.
		/// </summary>
		private void ResetToLastCannon()
		{
			if (m_respawnCannon == null)
				throw new ApplicationException("no respawn cannon found! ooops, this should never happen!");
            
			Singleton<Game>.Instance.EndlessLevel.ResetForContinue(m_respawnCannon);
			UpdatePickupsUnlocked();
            
			ActivateAim();
			ResetMultiplier();
			
			SetNewCannon(m_respawnCannon, _firstCannon: true);
            SphereCollider.enabled = true;
        }

		/// <summary>
		/// Each super pickup raises time scale by 0.1 until ResetMultiplier sets it back to 1. An
		/// aim pickup adds stock and, if aim is off, uses it at once.
		/// </summary>
		private void CollectPickup( Pickup _pickup )
		{
			if (_pickup.Type == Pickup.PickupType.SUPERPICKUP)
			{
				PersistentData.SuperFruits++;
                Time.timeScale += 0.1f;
            }
            else if (_pickup.Type == Pickup.PickupType.AIM)
			{
                PersistentData.AimHelper++;

                if (!AimOn)
                    ActivateAim();
			}

			// Every pickup type adds its Value to the run's bottle count.
			NumBottles += _pickup.Value;
			_pickup.Collect();
		}

		/// <summary>
		/// Parents the player 0.16 units above the cannon's origin with physics off. The
		/// first-cannon flag decides between counting a landing and just refreshing the timer.
		/// </summary>
		private void SetNewCannon(Cannon _cannon, bool _firstCannon = false)
		{
			CurrentCannon = _cannon;
            Rigidbody.detectCollisions = false;
            Rigidbody.useGravity = false;
            Rigidbody.Sleep();
            transform.parent = CurrentCannon.transform;
			transform.localScale = Vector3.one;
            transform.localPosition = new Vector2(0, 0.16f);
            transform.localEulerAngles = Vector3.zero;

            InCannon = true;
            Dead = false;
			m_collisionTriggered = false;

			if (!_firstCannon)
				RestartMultiplier();
            else
                m_multiplierTimer = MULTIPLIER_STAR_TIME * Difficulty;

			_cannon.SetHoldsPlayer();

            // The trajectory preview follows the new cannon only while aim is active.
            if (AimOn)
				TrajectoryVisual.SetNewCannon(_cannon);

            Visual.StartLoad();
        }

		void Update()
		{
            CheckForDeadNotification();
            CheckForHelmetTimer();
			CheckForMultiplier();
		}

        /// <summary>
        /// Counts down with scaled time, so the helmet lasts longer during slow motion.
        /// </summary>
        private void CheckForHelmetTimer()
        {
            if (!HelmetOn)
                return;

            m_helmTimer -= Time.deltaTime;
            if (m_helmTimer <= 0)
            {
                DeactivateHelmet();
            }

        }

		/// <summary>
		/// If a special offer is shown, ShowDeadNotification is passed as its callback; otherwise
		/// the notification is shown directly.
		/// </summary>
		private void CheckForDeadNotification()
		{
            if (!m_hitAnimDone || !Singleton<Game>.Instance.IsPlaying())
				return;

			m_hitAnimDone = false;

            bool specialOfferIsAvailable = ShowSpecialOffer(ShowDeadNotification);
            if (!specialOfferIsAvailable)
                ShowDeadNotification();	
		}

		/// <summary>
		/// The window drains only while the player sits in a non-auto cannon. At a Difficulty of 1,
		/// waiting more than 2.5 seconds before shooting resets the multiplier.
		/// </summary>
		private void CheckForMultiplier()
		{
			if (!InCannon)
				return;

			if (CurrentCannon.Type == Cannon.CannonType.AUTO)
				return;

			if (m_multiplierTimer > 0)
			{
				m_multiplierTimer -= Time.deltaTime;
				if (m_multiplierTimer <= 0)
					ResetMultiplier();
			}
		}

		/// <summary>
		/// Height, difficulty and falling checks run after movement, and only during play.
		/// </summary>
		void LateUpdate()
		{
			if (!Singleton<Game>.Instance.IsPlaying())
				return;

			CheckForFallingAnimation();
			CheckForNewRecord();
            CheckForNewDifficultyLevel();
            CheckForFallingDeath();
		}

		private void CheckForNewRecord()
		{
            float height = transform.position.y - 40;
            if (MaxHeight < height)
                MaxHeight = height;

            if (MaxHeight1X < height - m_startHeight1X)
                MaxHeight1X = height - m_startHeight1X;

			// A record notification needs an earlier saved record above zero.
			if (!m_brokeRecord && PersistentData.MaxHeight > 0 && MaxHeight > PersistentData.MaxHeight)
			{
				UIManager.ShowNotification("UI/Notification_Record", 3.0f, true);
				GoogleAnalyticsV4.instance.LogEvent("GameEvent", "NewRecordAchieved", string.Empty, PersistentData.MaxHeight);
				m_brokeRecord = true;
			}
		}

		float m_lastCannonPos;
		/// <summary>
		/// Plays the fall animation once the player drops faster than 2 units per second with x
		/// velocity under 2; because the sign is kept, any leftward speed passes the x test.
		/// </summary>
		private void CheckForFallingAnimation()
		{
			if (!InCannon)
			{
                if (Rigidbody.velocity.y < -2f)
                {
                    if (Rigidbody.velocity.x < 2f)
                    {
                        Visual.StartFall();
                    }
                }
			}
		}

        /// <summary>
        /// Runs only when this run beats the saved record. Each level value is doubled by the shift
        /// and compared with the saved height. For example, with levels 100 and 300 and a saved
        /// height of 250, 200 &lt; 250 selects DifficultyFactors[1], while 600 does not pass.
        /// </summary>
        private void CheckForNewDifficultyLevel()
        {
            if (MaxHeight <= PersistentData.MaxHeight)
                return;

            int[] heightLevels = Singleton<Game>.Instance.EndlessLevel.HeightLevels;

            float newDifficulty = Difficulty;

            for (int i = 0; i < heightLevels.Length; ++i)
            {
                if ((heightLevels[i] << 1) < PersistentData.MaxHeight)
                    newDifficulty = DifficultyFactors[i + 1];
            }

            if (System.Math.Abs(Difficulty - newDifficulty) > GarneRa.utility.Math.TOLERANCE)
            {
                Difficulty = newDifficulty;
            }
        }

        /// <summary>
        /// Kills the player when falling faster than 1 unit per second below the last cannon's y
        /// minus MaxFallHeight; a cannon at 30 with a MaxFallHeight of 20 gives a death line at 10.
        /// The IsSleeping test stops a second trigger after TriggerDieAnimation has put the body to
        /// sleep.
        /// </summary>
        private void CheckForFallingDeath()
        {
            if (InCannon)
                return;

            if (m_collisionTriggered)
                return;

            if (Rigidbody.velocity.y > -1)
                return;

            float death = m_lastCannonPos - BalancingValues.MaxFallHeight;

            if (transform.position.y < death && !Rigidbody.IsSleeping())

            {
                TriggerDieAnimation();
            }
        }

		/// <summary>
		/// Once the respawns are used up, the run ends without asking; otherwise the die-or-live
		/// notification stays open until it is closed.
		/// </summary>
		private void ShowDeadNotification()
		{
            if (Respawns >= DieOrLiveNotification.RESPAWN_COSTS.Length)
            {
                Die();
                return;
            }

            DieOrLiveNotificationVisible = true;
            UIManager.ShowNotification("UI/Notification_DieOrLive", -1f, false);
		}

		/// <summary>
		/// Shown at most AmountForRating times, and only after PlayTimeForRating of play time since
		/// the last showing; it pauses the game first.
		/// </summary>
		private bool CheckForRatingNotification()
		{
			if (PersistentData.RatingPopup >= AmountForRating)
				return false;

			if (PersistentData.PlayTime - PersistentData.ShowedRatingPopup < PlayTimeForRating)
				return false;

			if (!UIManager.gamePaused)
				UIManager.TogglePause();

            PersistentData.UpdatePlayTime();
			PersistentData.ShowedRatingPopup = PersistentData.PlayTime;
			PersistentData.RatingPopup++;
			UIManager.ShowNotification("UI/Notification_Rating", -1f, false, ScriptLocalization.Get(RATE_OUR_GAME));

			GoogleAnalyticsV4.instance.LogScreen("RatingScreen");

			return true;
		}

        /// <summary>
        /// Each activation uses one stored aim and removes the aim pickups from the level while aim
        /// is active.
        /// </summary>
        private void ActivateAim()
        {
            if (AimOn)
                return;

            AimOn = PersistentData.AimHelper > 0;

            if (!AimOn)
                return;

            PersistentData.AimHelper--;
            TrajectoryVisual.Init(this);
            
            Singleton<Game>.Instance.EndlessLevel.RemoveAimPickups();
        }

        /// <summary>
        /// Uses one stored helmet; the countdown starts from the value set by the last
        /// DeactivateHelmet.
        /// </summary>
        private void ActivateHelmet()
        {
            if (HelmetOn)
                return;

            HelmetOn = PersistentData.Helmets > 0;

            if (!HelmetOn)
                return;

            PersistentData.Helmets--;
        }

        private void DeactivateAim()
        {
            if (AimOn)
                TrajectoryVisual.Quit();

            AimOn = false;
        }

        private void DeactivateHelmet()
        {
            m_helmTimer = HelmetTimer;
            HelmetOn = false;
        }
        
        /// <summary>
        /// Needs at least MaxLostHeartsToSpecialOffer deaths since the last offer. Fewer than 4
        /// hearts gives the hearts offer; otherwise the aims offer is made when AimHelper is 6 or
        /// less, with a one-in-three chance of the double variant when AimHelper is 4 to 6. Showing
        /// an offer resets the death count and saves.
        /// </summary>
        private bool ShowSpecialOffer(Action _callback)
        {
            Player player = Singleton<Game>.Instance.Player;

            if (player.PersistentData.LastSpecialOffer < player.MaxLostHeartsToSpecialOffer)
                return false;

            if (player.PersistentData.Hearts > 10 && player.PersistentData.AimHelper > 6)
                return false;

            SpecialOfferNotification.OfferType offerType = (player.PersistentData.Hearts < 4)
                ? SpecialOfferNotification.OfferType.FIVE_HEARTS
                : SpecialOfferNotification.OfferType.FIVE_AIMS;

            if (offerType == SpecialOfferNotification.OfferType.FIVE_HEARTS)
            {
                if (player.PersistentData.Hearts > 10)
                    return false;

                if (player.PersistentData.Hearts > 3 && player.PersistentData.Hearts < 10)
                    if (UnityEngine.Random.Range(0, 1.0f) < 0.33)
                        offerType = SpecialOfferNotification.OfferType.DOUBLE_HEARTS;
            }
            else if (offerType == SpecialOfferNotification.OfferType.FIVE_AIMS)
            {
                if (player.PersistentData.AimHelper > 6)
                    return false;

                if (player.PersistentData.AimHelper > 3 && player.PersistentData.AimHelper < 10)
                    if (UnityEngine.Random.Range(0, 1.0f) < 0.33)
                        offerType = SpecialOfferNotification.OfferType.DOUBLE_AIMS;
            }

            UIManager.ShowNotification("UI/Notification_SpecialOffer", -1f, false);
            player.PersistentData.LastSpecialOffer = 0;
            player.Save();

            SpecialOfferNotification specialOfferNotification =
                Singleton<Game>.Instance.UIContainer.GetComponentInChildren<SpecialOfferNotification>();


            if (specialOfferNotification)
            {
                // The callback lets the offer screen continue to the death notification.
                specialOfferNotification.SetOfferType(offerType, _callback);
            }

            return true;
        }

	    /// <summary>
	    /// Helmet countdown, re-armed from HelmetTimer whenever the helmet is removed.
	    /// </summary>
	    float m_helmTimer = 0;
    }
}
