/*
 * Shows a popup offering one of four rewarded-ad bonuses that double or add to the player's hearts
 * or aim helpers. SetOfferType must be called first: it stores the offer and a completion
 * callback, shows only the ad button for that offer, and starts a beat-synced pulse on it.
 * Watching the ad to the end applies the bonus, saves, plays the heart animation and then closes
 * the popup; declining closes it directly. The callback runs on both paths, so the caller
 * continues either way.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DoozyUI;
using DG.Tweening;
using GarneRa;

namespace CannonRun
{
	public class SpecialOfferNotification : MonoBehaviour 
	{
        public enum OfferType
        {
            /// <summary>
            /// Enum values index ShowRewardedAdButtons, so the button array must follow this order.
            /// </summary>
            DOUBLE_HEARTS,
            DOUBLE_AIMS,
            FIVE_HEARTS,
            FIVE_AIMS,
        }
        public Button[]             ShowRewardedAdButtons;
        public Button               ActiveButton;
        public Button               ContinueButton;
        public TMPro.TextMeshProUGUI HeartsCollected;
        public TMPro.TextMeshProUGUI AimsCollected;
        private Action              m_callback;
        private OfferType           m_offerType;
        private Tweener             m_bpmTweenerBeat;
        private Transform           m_beatTransform;
        private Tween               m_buttonEnabler;


        public void OnButtonPressed()
        {
            SetButtonState(false, 0.5f);
        }

        /// <summary>
        /// Disables continue and the active ad button, then re-enables them after the delay with a
        /// time-scale-independent call.
        /// </summary>
        public void SetButtonState(bool _enable, float _resetDelay)
        {
            ContinueButton.interactable         = _enable;
            ActiveButton.interactable           = _enable;

            if( _enable == false )
            {
                m_buttonEnabler                     = DOVirtual.DelayedCall(_resetDelay, ()=>{
                    SetButtonState(true, 0.0f);
                }, true);
            }
        }

        public void SetOfferType(OfferType _offerType, Action _callback)
        {
            m_callback                              = _callback;
            m_offerType                             = _offerType;

            for( int i = 0; i < ShowRewardedAdButtons.Length; i++ )
            {
                ShowRewardedAdButtons[i].gameObject.SetActive(false);
            }

            // The chosen button replaces whatever ActiveButton held before, so the pulse and
            // button locking follow the selected offer.
            ActiveButton                            = ShowRewardedAdButtons[(int)_offerType];
            ActiveButton.gameObject.SetActive(true);

            TriggerBeatPulse();
            GoogleAnalyticsV4.instance.LogScreen("SpecialOfferPopup");
            UpdateNumbers();
        }

        public void OnClose()
        {
            GoogleAnalyticsV4.instance.LogEvent("GameEvent", "Special Offer Denied", Singleton<Game>.Instance.GameFsm.GetStateName(), 1L);
            Singleton<Game>.Instance.HideAllNotifications();
            if( m_callback != null )
            {
                m_callback();
            }
        }

        public void ShowRewardedVideo(string _index)
        {
            // The pulse stops while the ad plays and restarts only after a successful ad.
            StopBeatPulse();
            Singleton<AdMediation>.Instance.ShowRewardedAd( ShowRewardedAdDone );
        }

        private void ShowRewardedAdDone(bool _success)
        {
            if( _success ) 
            {
                Player player                   = Singleton<Game>.Instance.Player;

                switch( m_offerType )
                {
                 case OfferType.DOUBLE_HEARTS:
                        // Doubling multiplies the current count, for example 3 hearts become 6;
                        // with zero hearts the offer adds nothing.
                        player.PersistentData.Hearts *= 2;
                        break;
                    case OfferType.FIVE_AIMS:
                        // Adds a fixed 8 aim helpers.
                        player.PersistentData.AimHelper += 8;
                        break;
                    case OfferType.DOUBLE_AIMS:
                        player.PersistentData.AimHelper *= 2;
                        break;
                    case OfferType.FIVE_HEARTS:
                        player.PersistentData.Hearts += 8;
                        break;
                }

                Singleton<Game>.Instance.Player.Save();
                UpdateNumbers();
                GoogleAnalyticsV4.instance.LogEvent("GameEvent", "RewardedVideo Special Offer", Singleton<Game>.Instance.GameFsm.GetStateName(), 1L);
                HeartAnimation uiAnims          = Singleton<Game>.Instance.UIContainer.GetComponentInChildren<HeartAnimation>(true);
                uiAnims.PlayAnimation(HeartAnimationDone, 1.0f, false);
                TriggerBeatPulse();
            }
        }

        private void HeartAnimationDone()
        {
            Singleton<Game>.Instance.HideAllNotifications();
            UIManager.ShowNotification("UI/Notification_ThankYou", 2.0f, true);
            // Runs the caller's callback after the thank-you message, as OnClose does when the
            // offer is declined.
            if( m_callback != null )
            {
                m_callback();
            }
        }

        void Awake()
        {
        }

        private void UpdateNumbers()
        {
            Player player                   = Singleton<Game>.Instance.Player;
            HeartsCollected.text            = player.PersistentData.Hearts.ToString();
            AimsCollected.text              = player.PersistentData.AimHelper.ToString();
        }

        /// <summary>
        /// Stops the pulse and kills the pending re-enable call so neither touches this object once
        /// it is destroyed.
        /// </summary>
        void OnDestroy()
        {
            StopBeatPulse();

            if(m_buttonEnabler != null) 
            {
                m_buttonEnabler.Kill(false);
            }
        }

        private void TriggerBeatPulse()
        {
            // Resets the previous button's scale before switching, so a button left mid-punch does
            // not stay enlarged.
            if( m_beatTransform != null )
            {
                m_beatTransform.localScale  = Vector3.one;
                m_beatTransform             = null;
            }

            m_beatTransform                 = ActiveButton.gameObject.transform;
            m_beatTransform.localScale      = Vector3.one;
            // A smaller punch than the shop's pulse, delayed to the next beat and restarted on
            // completion through RestartTriggerBeat.
            m_bpmTweenerBeat                = m_beatTransform.DOPunchScale(Vector3.one * 0.25f, 0.3f, 0, 1.0f).SetDelay(Singleton<AudioSystem>.Instance.GetTimeToNextBeat()).SetRecyclable(true).OnComplete(RestartTriggerBeat).SetUpdate(UpdateType.Normal, true);
        }

        private void RestartTriggerBeat()
        {
            StopBeatPulse();
            TriggerBeatPulse();
        }

        private void StopBeatPulse()
        {
            if( m_bpmTweenerBeat != null )
            {
                m_bpmTweenerBeat.Kill(false);
            }

            if( m_beatTransform != null )
            {
                // Restores normal scale because killing the tween can leave the button partly
                // scaled.
                m_beatTransform.localScale      = Vector3.one;
            }
        }
	}
}
