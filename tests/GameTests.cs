using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using DoozyUI;
using DarkTonic.MasterAudio;
using GarneRa;
using CannonRun;
using Example;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The game's jobs, run through the example's scene on the frame loop, each test with its own
    /// save folder. The level: start cannon at 0, cannons every 15 units up to 90 (60 is AUTO, 90
    /// swings), pickups at 8, 23 (aim), 38 (super), 53 and 83, the obstacle at 103.
    /// </summary>
    public class GameTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "cannonrun-tests-" + Guid.NewGuid());
        private Game m_game;

        private Player Player { get { return m_game.Player; } }
        private PersistentPlayerData Data { get { return m_game.Player.PersistentData; } }

        public void Dispose()
        {
            Engine.Reset();
            if (Directory.Exists(m_folder))
                Directory.Delete(m_folder, true);
        }

        // Starts the game into the main menu, on a save of a player past the tutorial that _save
        // changes, or on no save when _save is null.
        private void Start(Action<PersistentPlayerData> _save = null)
        {
            Application.persistentDataPath = m_folder;
            if (_save != null)
            {
                PersistentPlayerData data = new PersistentPlayerData { TutorialPartsPlayed = 5 };
                _save(data);
                File.WriteAllText(Path.Combine(Application.persistentDataPath, "crsvg"), JsonUtility.ToJson(data));
            }
            m_game = CannonRunScene.Build();
            Run(0.5f);
        }

        private static void Run(float _seconds)
        {
            CannonRunScene.RunFor(_seconds);
        }

        private void Shoot(float _seconds = 1.2f)
        {
            Player.OnShoot();
            Run(_seconds);
        }

        // Plays with a start cannon aimed sideways, so that the first shot falls to death.
        private void PlayAndFall()
        {
            Player.StartCannon.LastRotationPos = 90;
            m_game.OnPlay();
            Run(6f);
        }

        private T Shown<T>()
        {
            return m_game.UIContainer.GetComponentInChildren<T>();
        }

        private Cannon CannonAt(float _y)
        {
            return m_game.GetComponentsInChildren<Cannon>(true).First(_cannon => _cannon.transform.position.y == _y);
        }

        private Pickup PickupAt(float _y)
        {
            return m_game.GetComponentsInChildren<Pickup>(true).First(_pickup => _pickup.transform.position.y == _y);
        }

        private static long Score(string _board)
        {
            long score = -1;
            Social.LoadScores(_board, _scores => score = _scores.Length == 0 ? -1 : _scores[0].value);
            return score;
        }

        [Fact]
        public void StartLoadsTheSaveIntoTheMainMenu()
        {
            Start(_data => { _data.Hearts = 7; _data.TempMusicVolume = 0.3f; });

            Assert.Equal(7, (int)Data.Hearts);
            Assert.Equal(0.3f, MasterAudio.PlaylistMasterVolume);
            Assert.True(File.Exists(Path.Combine(m_folder, "crsvg.bak")));
            Assert.False(m_game.IsPlaying());
            Assert.True(Player.LoadingDone && Player.InCannon && Player.CurrentCannon == Player.StartCannon);
        }

        [Fact]
        public void StartWithoutASaveGivesTheDefaults()
        {
            Start();

            Assert.Equal(5, (int)Data.Hearts);
            Assert.Equal(3, (int)Data.AimHelper);
            Assert.False(File.Exists(Path.Combine(m_folder, "crsvg.bak")));
            Assert.True(Player.InCannon);
        }

        [Fact]
        public void PlayFiresTheStartCannonAndSpendsAStoredAimAndHelmet()
        {
            Start(_data => { _data.AimHelper = 1; _data.Helmets = 1; });
            m_game.OnPlay();

            Assert.True(m_game.IsPlaying() && Player.AimOn && Player.HelmetOn);
            Assert.Equal(0, Data.AimHelper + Data.Helmets);
            Run(0.7f);
            Assert.True(Player.InCannon);
            Run(0.1f);
            Assert.False(Player.InCannon);
            Assert.True(Player.Rigidbody.velocity.y > 0);
        }

        [Fact]
        public void AShotFliesTheCannonsWayAndTheNextCannonCatches()
        {
            Start(_data => { });
            m_game.OnPlay();
            Run(2f);

            Assert.True(Player.InCannon && Player.CurrentCannon == CannonAt(15));
            Player.CurrentCannon.LastRotationPos = 90;
            Player.OnShoot();
            Assert.Equal(-20f, Player.Rigidbody.velocity.x, 2);
            Assert.Equal(0f, Player.Rigidbody.velocity.y, 2);
        }

        [Fact]
        public void QuickCatchesBuildStarsAndSuperModeUntilTheWindowRunsOut()
        {
            Start(_data => { });
            Player.MultipliersForStar = 1;
            m_game.OnPlay();
            Run(2f);
            Shoot();
            Shoot();

            Assert.Equal(3, Player.Multiplier);
            Assert.Equal("superfruit playlist", m_game.PlaylistController.PlaylistName);
            Assert.Equal(Pickup.PickupType.SUPERPICKUP, PickupAt(53).Type);
            Run(3f);
            Assert.Equal(0, Player.Multiplier);
            Assert.Equal("game playlist", m_game.PlaylistController.PlaylistName);
            Assert.Equal(Pickup.PickupType.STANDARD, PickupAt(53).Type);
        }

        [Fact]
        public void NoMultiplierBuildsBeforeTheTutorialIsPassed()
        {
            Start(_data => _data.TutorialPartsPlayed = 1);
            m_game.OnPlay();
            Run(2f);
            Shoot();

            Assert.Equal(0, Player.Multiplier);
        }

        [Fact]
        public void PickupsAreCountedAndTheAimAndSuperPickupsWork()
        {
            Start(_data => _data.AimHelper = 0);
            m_game.OnPlay();
            Run(2f);
            Assert.Equal(1, (int)Player.NumBottles);
            Assert.False(Player.AimOn);

            Shoot();
            Assert.True(Player.AimOn);
            Assert.Equal(0, (int)Data.AimHelper);
            Assert.InRange(Player.TrajectoryVisual.Points.Max(_point => _point.y), 50f, 51f);

            Shoot();
            Assert.Equal(1, (int)Data.SuperFruits);
            Assert.Equal(1.1f, Time.timeScale, 3);
            Assert.Equal(3, (int)Player.NumBottles);
        }

        [Fact]
        public void PickupKindsUnlockByTheRecordHeight()
        {
            Start(_data => _data.MaxHeight = 30);

            Assert.Equal(2, Player.PickupsUnlocked);
            Assert.True(PickupAt(53).gameObject.activeSelf);
            Assert.False(PickupAt(83).gameObject.activeSelf);
        }

        [Fact]
        public void RecordsAreNoticedOnceAndSavedAndRaiseTheDifficulty()
        {
            int notices = 0;
            Start(_data => _data.MaxHeight = 41);
            UIManager.RegisterNotification("UI/Notification_Record", () => { notices++; return new GameObject(); });
            CannonAt(90).TurnSpeed = 0;
            m_game.OnPlay();
            Run(2f);
            Shoot();
            Shoot();
            Shoot(2.5f);
            Shoot();

            Assert.Equal(1, notices);
            Assert.Equal(1.2f, Player.Difficulty);
            Shoot(4f);
            Assert.Equal(1, notices);
            Assert.Equal("Die", Player.Visual.Animation);
            Assert.Equal((int)(float)Player.MaxHeight, (int)Data.MaxHeight1X);

            Shown<DieOrLiveNotification>().OnGiveUp();
            Assert.Equal((int)(float)Player.MaxHeight, (int)Data.MaxHeight);
            Assert.True(Data.MaxHeight > 41);
            Assert.Equal((float)(int)Player.NumBottles, (float)Data.Juice);
            Assert.False(m_game.IsPlaying());
            Assert.True(Player.InCannon && Player.CurrentCannon == Player.StartCannon);
        }

        [Fact]
        public void AFallKillsAndEachContinueIsPaidUntilNoneIsLeft()
        {
            Start(_data => _data.Hearts = 10);
            Player.MaxLostHeartsToSpecialOffer = 10;
            PlayAndFall();

            for (int respawns = 1; respawns <= DieOrLiveNotification.RESPAWN_COSTS.Length; respawns++)
            {
                    Shown<DieOrLiveNotification>().OnContinue();
                Assert.Equal(respawns, Player.Respawns);
                Assert.True(Player.InCannon && Player.CurrentCannon == Player.StartCannon);
                Assert.Null(Shown<DieOrLiveNotification>());
                Run(0.1f);
                Shoot(5f);
            }

            Assert.Equal(4, (int)Data.Hearts);
            Assert.Null(Shown<DieOrLiveNotification>());
            Assert.False(m_game.IsPlaying());
        }

        [Fact]
        public void ContinueWithTooFewHeartsOpensTheShopThatClosesBackToThePrompt()
        {
            Start(_data => _data.Hearts = 0);
            PlayAndFall();
            Shown<DieOrLiveNotification>().OnContinue();
            Run(0.1f);

            Assert.Null(Shown<DieOrLiveNotification>());
            Shown<ShopNotification>().OnClose();
            Run(0.1f);
            Assert.NotNull(Shown<DieOrLiveNotification>());
            Assert.Equal(0, Player.Respawns);
        }

        [Fact]
        public void TheSpecialOfferComesWhenDueAndItsVideoGrantsIt()
        {
            Start(_data => { _data.Hearts = 2; _data.LastSpecialOffer = 2; });
            PlayAndFall();
            SpecialOfferNotification offer = Shown<SpecialOfferNotification>();

            Assert.Equal("FIVE_HEARTS", offer.ActiveButton.name);
            offer.ShowRewardedVideo("0");
            Run(2.5f);
            Assert.Equal(10, (int)Data.Hearts);
            Assert.Null(Shown<SpecialOfferNotification>());
            Assert.NotNull(Shown<DieOrLiveNotification>());
        }

        [Fact]
        public void DecliningTheSpecialOfferGoesStraightToThePrompt()
        {
            Start(_data => { _data.Hearts = 11; _data.AimHelper = 2; _data.LastSpecialOffer = 2; });
            PlayAndFall();
            SpecialOfferNotification offer = Shown<SpecialOfferNotification>();

            Assert.Equal("FIVE_AIMS", offer.ActiveButton.name);
            offer.OnClose();
            Assert.NotNull(Shown<DieOrLiveNotification>());
            Assert.Equal(1, (int)Data.AimHelper);
        }

        [Fact]
        public void ASaveIsReadBackByTheNextStartAndAResetStartsFromDefaults()
        {
            Start(_data => _data.Hearts = 9);
            Data.Hearts = 12;
            Player.Save();
            m_game = CannonRunScene.Build();
            Run(0.5f);
            Assert.Equal(12, (int)Data.Hearts);

            Player.ResetSave();
            m_game = CannonRunScene.Build();
            Run(0.5f);
            Assert.Equal(5, (int)Data.Hearts);
        }

        [Fact]
        public void ConnectingGrantsTheRewardOnceAndSubmitsTheScores()
        {
            Start(_data => _data.MaxHeight = 33);
            Assert.Equal(60, (int)Data.GameServiceConnectReward);
            Assert.Equal(33, Score("YOUR_LEADERBOARD_ID_HIGHEST_LIFETIME"));

            m_game = CannonRunScene.Build();
            Run(0.5f);
            Assert.Equal(-1, Score("YOUR_LEADERBOARD_ID_HIGHEST_LIFETIME"));
        }

        [Fact]
        public void TheHelmetRunsOutAfterHelmetTimer()
        {
            Start(_data => _data.Helmets = 1);
            m_game.OnPlay();
            Run(9.5f);
            Assert.True(Player.HelmetOn);
            Run(1f);
            Assert.False(Player.HelmetOn);
        }

        [Fact]
        public void TheShopGrantsOnlyWhatIsPaidForAndLocksItsButtonsOnAPress()
        {
            Start(_data => { _data.TempMusicVolume = 0.4f; _data.Hearts = 1; _data.AimHelper = 1; });
            UIManager.ShowNotification("UI/Notification_Shop", -1f, false);
            ShopNotification shop = Shown<ShopNotification>();
            Assert.Equal("$2.99", shop.PriceTexts[1].text);

            shop.PurchaseProduct("1");
            Assert.Equal(0f, Singleton<AudioSystem>.Instance.GetMusicVolume());
            Run(0.1f);
            Assert.Equal(1, (int)Data.Hearts);
            Assert.Equal(0.4f, Singleton<AudioSystem>.Instance.GetMusicVolume());

            StandardPurchasingModule.TestPurchasesPay = true;
            shop.PurchaseProduct("1");
            Run(0.1f);
            Assert.Equal(61, (int)Data.Hearts);
            Assert.Equal(61, (int)Data.AimHelper);
            shop.ShowRewardedVideo("0");
            Run(1.5f);
            Assert.Equal(64, (int)Data.Hearts);
            Assert.Equal(64, (int)Data.AimHelper);

            shop.OnButtonPress();
            Assert.False(shop.BackButton.interactable || shop.BuyProductButtons[0].interactable);
            Run(0.6f);
            Assert.True(shop.BackButton.interactable);
            shop.OnClose();
            Assert.Null(Shown<ShopNotification>());
            Assert.Null(Shown<DieOrLiveNotification>());

            // Before the store has answered, a purchase finds no product and leaves the sound on.
            m_game = CannonRunScene.Build();
            Run(0.1f);
            UIManager.ShowNotification("UI/Notification_Shop", -1f, false);
            Assert.Throws<ApplicationException>(() => Shown<ShopNotification>().PurchaseProduct("1"));
            Assert.Equal(0.4f, Singleton<AudioSystem>.Instance.GetMusicVolume());
        }

        [Theory]
        [InlineData(0, "general")]
        [InlineData(4, "stars")]
        [InlineData(2, null)]
        public void TheTutorialShowsItsPageAtGenAndGemAndCountsThePartsLeft(int _partsPlayed, string _page)
        {
            Start(_data => _data.TutorialPartsPlayed = _partsPlayed);
            m_game.OnPlay();
            Run(2f);
            TutorialNotification tutorial = Shown<TutorialNotification>();

            Assert.Equal(_page, tutorial == null ? null : tutorial.GeneralContent.activeSelf ? "general" : tutorial.StarContent.activeSelf ? "stars" : "none");
            Assert.Equal(_page != null, UIManager.gamePaused);
            tutorial?.OnClose();
            Assert.Equal(1f, Time.timeScale);
            Shoot();
            Assert.Equal(_partsPlayed + 1, (int)Data.TutorialPartsPlayed);
        }

        [Fact]
        public void PurchasesAreValidatedAndOneRunsAtATime()
        {
            Start();
            InAppPurchasesManager manager = Singleton<InAppPurchasesManager>.Instance;
            Product product = manager.Products[1];
            List<bool> results = new List<bool>();
            Assert.Equal(3, manager.Products.Count);

            Assert.True(manager.SubmitPurchase(product, (_product, _success) => results.Add(_success)));
            Assert.False(manager.SubmitPurchase(product, (_product, _success) => results.Add(_success)));
            Run(0.1f);
            StandardPurchasingModule.TestPurchasesPay = true;
            manager.SubmitPurchase(product, (_product, _success) => results.Add(_success));
            Run(0.1f);
            string transaction = product.transactionID;
            product.transactionID = "another";
            manager.ProcessPurchase(new PurchaseEventArgs(product));
            product.transactionID = transaction;
            string bundle = Application.bundleIdentifier;
            Application.bundleIdentifier = "com.example.another";
            manager.ProcessPurchase(new PurchaseEventArgs(product));
            Application.bundleIdentifier = bundle;
            Assert.Equal(new[] { false, true, false, false }, results);

            bool restored = false;
            manager.RestoreTransactions(_success => restored = true);
            Assert.True(restored);
        }

        [Fact]
        public void TheRatingPromptShowsAfterEnoughPlayTimeAndPauses()
        {
            Start(_data => _data.PlayTime = 600);
            m_game.OnPlay();

            Assert.True(UIManager.gamePaused);
            Assert.Equal(1, (int)Data.RatingPopup);
            Assert.Contains(m_game.UIContainer.GetComponentsInChildren<UINotification>(), _notification => _notification.name == "UI/Notification_Rating");
        }
    }
}
