/*
 * Runs the shop popup, which sells three consumable packs through the in-app purchase manager and
 * grants a rewarded-ad bonus, with both paths adding to the player's saved hearts and aim helpers.
 * A purchase mutes audio, shows a wait panel and hands a callback to the purchase manager; that
 * callback restores audio, grants the pack and refreshes the counters. Store products are fetched
 * and cached lazily, with buy buttons enabled only when every product is loaded and no purchase is
 * running. Update repeats the product fetch and counter refresh on an unscaled three-second timer,
 * while a tween chain pulses a random decoration in time with the music.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using TMPro;
using DoozyUI;
using DG.Tweening;
using GarneRa;
using CodeStage.AntiCheat.ObscuredTypes;

namespace CannonRun
{
    public class ShopNotification : MonoBehaviour
    {
        private const float  UPDATE_BUTTON_TIME = 3f;
        public Button[]      BuyProductButtons;
        public Button        ShowRewardedAd;
        public Button        BackButton;
        public TextMeshProUGUI[] PriceTexts;
        public GameObject    WaitPanel;
        public TextMeshProUGUI HeartsAmount;
        public TextMeshProUGUI AimAmount;
        /// <summary>
        /// Reward per pack, indexed by the same id as the purchase manager's consumable id list;
        /// each pack adds its value to both hearts and aim helpers.
        /// </summary>
        public ObscuredInt[] PackageItems = new ObscuredInt[] { 25, 60, 200 };

        public List<Product>  Products { get; private set; }
        private float         m_musicVolume;
        private float         m_sfxVolume;
        private int           m_currentProductId;
        public  Transform[]   BeatPulseObjects;
        private Tweener       m_bpmTweenerBeat;
        private float         m_updateButtonTimer;
        private Tween         m_buttonEnabler;

        /// <summary>
        /// Closes every notification and, outside the pre-game state, opens the die-or-live
        /// notification so a closed shop leads back into the end-of-run choice.
        /// </summary>
        public void OnClose()
        {
            Singleton<Game>.Instance.HideAllNotifications();
            VCG.CGFsm     fsm              = Singleton<Game>.Instance.GameFsm;
            if(fsm.GetState() != (int)Game.FSM.STATES.PRE_GAME )
                UIManager.ShowNotification("UI/Notification_DieOrLive", -1.0f, false);
        }

        /// <summary>
        /// The button passes the pack index as a string, for example "1", which selects the store
        /// id at index 1 and later the reward PackageItems[1] = 60.
        /// </summary>
        public void PurchaseProduct(string _product)
        {
            m_currentProductId = Int32.Parse(_product);
            // Volumes are saved into fields before muting because PurchaseProductDone reads them
            // back; a second purchase started before the first finishes would overwrite them with
            // the muted zeros.
            m_musicVolume      = Singleton<AudioSystem>.Instance.GetMusicVolume();
            m_sfxVolume        = Singleton<AudioSystem>.Instance.GetSfxVolume();
            Singleton<AudioSystem>.Instance.SetMusicVolume(0.0f);
            Singleton<AudioSystem>.Instance.SetSfxVolume(0.0f);

            Product product = null;
            // Loops over the whole cached list; if Products was never loaded the loop does not run
            // and product stays null.
            for (int i = 0; Products != null && i < Products.Count; i++)
            {
                if (Products[i].definition.id == Singleton<InAppPurchasesManager>.Instance.ProductIdsConsumable[m_currentProductId])
                {
                    product            = Products[i];
                }
            }

            if (product == null)
            {
                // Without the store's product, nothing is submitted, so the invalid purchase ends here.
                PurchaseProductDone(null, false);
                throw new ApplicationException("product is null, this should never happen!");
            }
            WaitPanel.gameObject.SetActive(true);
            if (!Application.isEditor)
            {
                Singleton<InAppPurchasesManager>.Instance.SubmitPurchase(product, PurchaseProductDone);
            }
            else
            {
                // In the editor the submission is delayed 1.5 seconds, ignoring time scale, so the
                // wait panel can be seen.
                DOVirtual.DelayedCall(1.5f, () => { Singleton<InAppPurchasesManager>.Instance.SubmitPurchase(product, PurchaseProductDone); }, true);
            }
        }

        public void ShowRewardedVideo(string _index)
        {
            // The index argument is not used; every rewarded ad gives the same standard amounts.
            Singleton<AdMediation>.Instance.ShowRewardedAd( ShowRewardedAdDone );
        }

        private void ShowRewardedAdDone(bool _success)
        {
            if( _success ) 
            {
                Player playerEnt    = Singleton<Game>.Instance.Player;
                playerEnt.PersistentData.Hearts += Player.STANDARD_REWARDEDAD_HEARTS;
                playerEnt.PersistentData.AimHelper += Player.STANDARD_REWARDEDAD_AIMS;
                Singleton<Game>.Instance.Player.Save();
                GoogleAnalyticsV4.instance.LogEvent("GameEvent", "RewardedVideo Hearts", Singleton<Game>.Instance.GameFsm.GetStateName(), 1L);
                HeartAnimation uiAnims = Singleton<Game>.Instance.UIContainer.GetComponentInChildren<HeartAnimation>(true);
                if( uiAnims )
                {
                    // The counter punch and thank-you message run only after the heart animation
                    // finishes; with no HeartAnimation in the UI container nothing further happens
                    // after the save.
                    uiAnims.PlayAnimation(HeartAnimationDone, 1.0f, false);
                }
            }
        }

        private void HeartAnimationDone()
        {
            HeartsAmount.transform.DOPunchScale(Vector3.one * 1.5f,0.5f, 10, 1.0f);
            UIManager.ShowNotification("UI/Notification_ThankYou", 2.0f, true);
        }

        /// <summary>
        /// Callback for every purchase outcome: audio and the wait panel are restored first, so
        /// they recover even when the product is null or the purchase failed.
        /// </summary>
        private void PurchaseProductDone(Product _product, bool _success)
        {
            Singleton<AudioSystem>.Instance.SetMusicVolume(m_musicVolume);
            Singleton<AudioSystem>.Instance.SetSfxVolume(m_sfxVolume);
            WaitPanel.gameObject.SetActive(false);

            if (_product == null)
            {
                Debug.Log("Purchase not valid, no valid product!");
            
                return;
            }

            if(!_success)
            {
                Debug.Log("Purchase failed, check IAP Manager" + _product.definition.id);
                return;
            }

            Player playerEnt    = Singleton<Game>.Instance.Player;
            // m_currentProductId is still the index set by PurchaseProduct, so the reward matches
            // the last pack requested.
            playerEnt.PersistentData.Hearts += PackageItems[m_currentProductId];
            playerEnt.PersistentData.AimHelper += PackageItems[m_currentProductId];
            playerEnt.Save();
            HeartAnimation uiAnims = Singleton<Game>.Instance.UIContainer.GetComponentInChildren<HeartAnimation>(true);
            if( uiAnims )
            {
                // UpdateButtons is passed as the animation's completion so counters refresh again
                // after the animation, in addition to the immediate refresh below.
                uiAnims.PlayAnimation(UpdateButtons, 1.0f, false);
                UIManager.ShowNotification("UI/Notification_ThankYou", 2.0f, false);
            }
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            // The ad button is shown only while a rewarded ad is loaded; Update calls this every
            // three seconds, so the button appears once an ad becomes ready.
            ShowRewardedAd.gameObject.SetActive(Singleton<AdMediation>.Instance.RewardedAds.IsReady());
            Player playerEnt    = Singleton<Game>.Instance.Player;
            HeartsAmount.text = playerEnt.PersistentData.Hearts.ToString();
            AimAmount.text = playerEnt.PersistentData.AimHelper.ToString();
        }

        /// <summary>
        /// Fetches the product list once: after Products is set, later calls return at once, so
        /// button interactability and prices stay as first computed.
        /// </summary>
        private void UpdateProducts()
        {
            if( Products != null )
                return;

            Products                = Singleton<InAppPurchasesManager>.Instance.Products;

            if( Products == null )
                return;

            // Needs consumable plus non-consumable ids to be loaded; with fewer products than
            // that, for example 2 of 3, every buy button is disabled.
            int maxProducts         = Singleton<InAppPurchasesManager>.Instance.ProductIdsConsumable.Length                 +
                                      Singleton<InAppPurchasesManager>.Instance.ProductIdsNonConsumable.Length;
            
            if ( (Products == null) || ( Products.Count < maxProducts ))
            {
                Debug.Log("IAP products not available!");
                for (int i = 0; i < BuyProductButtons.Length; i++)
                {
                    BuyProductButtons[i].interactable = false;
                }
            }
            else if (Singleton<InAppPurchasesManager>.Instance.PurchaseInProgress)
            {
                for (int i = 0; i < BuyProductButtons.Length; i++)
                {
                    BuyProductButtons[i].interactable = false;
                }
            }
            else
            {
                for (int i = 0; i < BuyProductButtons.Length; i++)
                {
                    BuyProductButtons[i].interactable = true;
                }
            }

            // PriceTexts is indexed by product position and needs at least as many entries as the
            // product list.
            for (int i = 0; i < Products.Count; i++)
            {
                PriceTexts[i].text = Products[i].metadata.localizedPriceString;
            }
        }

        void Awake()
        {
            UpdateProducts();
            UpdateButtons();
            GoogleAnalyticsV4.instance.LogScreen("ShopScreen");
            TriggerBeatPulse();
            m_updateButtonTimer  = 0.0f;
        }

        private void TriggerBeatPulse()
        {
            Transform trans = BeatPulseObjects[UnityEngine.Random.Range(0,BeatPulseObjects.Length)];
            trans.localScale = Vector3.one;
            // The punch waits until the next music beat, runs independent of time scale so it
            // keeps pulsing while paused, and on completion restarts on a newly picked object.
            m_bpmTweenerBeat = trans.DOPunchScale(Vector3.one * 0.5f, 0.3f, 0, 1.0f).SetDelay(Singleton<AudioSystem>.Instance.GetTimeToNextBeat()).SetRecyclable(true).OnComplete(RestartTriggerBeat).SetUpdate(UpdateType.Normal, true);
        }

        private void RestartTriggerBeat()
        {
            if( m_bpmTweenerBeat != null )
            {
                // Kills the finished tween before creating the next one, so only one pulse tween
                // is held at a time.
                m_bpmTweenerBeat.Kill(false);
            }

            TriggerBeatPulse();
        }

        void Update()
        {
            // Unscaled time keeps the refresh running while the game is paused.
            m_updateButtonTimer += Time.unscaledDeltaTime;
            if(m_updateButtonTimer > UPDATE_BUTTON_TIME)
            {
                m_updateButtonTimer = 0.0f;
                UpdateButtons();
                UpdateProducts();
            }
        }

        void OnDestroy()
        {
            if(m_buttonEnabler != null) 
            {
                m_buttonEnabler.Kill(false);
            }

            if(m_bpmTweenerBeat != null)
            {
                m_bpmTweenerBeat.Kill(false);
            }
        }

        /// <summary>
        /// Disables every button for half a second to block repeated presses.
        /// </summary>
        public void OnButtonPress()
        {
            SetButtonState(false, 0.5f);
        }

        public void SetButtonState(bool _enable, float _resetDelay)
        {
            ShowRewardedAd.interactable         = _enable;
            BackButton.interactable             = _enable;
            for( int i = 0; i < BuyProductButtons.Length; i++ )
            {
                BuyProductButtons[i].interactable = _enable;
            }

            if( _enable == false )
            {
                // The delayed call re-enables all buttons through this same method and ignores
                // time scale; OnDestroy kills it so it cannot run after the popup is gone.
                m_buttonEnabler                     = DOVirtual.DelayedCall(_resetDelay, ()=>{
                    SetButtonState(true, 0.0f);
                }, true);
            }
        }
    }
}
