// Builds the scene that Unity would load for the game, from the real classes, with blank
// placeholders for the art. Objects are built inactive and their fields set before they are
// activated, as in a loaded scene.
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DoozyUI;
using DarkTonic.MasterAudio;
using Com.LuisPedroFonseca.ProCamera2D;
using GarneRa;
using CannonRun;

namespace Example
{
    public static class CannonRunScene
    {
        /// <summary>
        /// Three consumable IDs, as many as the buy buttons and price texts that the shop
        /// notification builds below.
        /// </summary>
        public static readonly string[] PRODUCT_IDS = { "hearts_small", "hearts_medium", "hearts_large" };
        /// <summary>
        /// The fixed step each simulated frame advances: 60 frames to a simulated second.
        /// </summary>
        public const float FRAME_TIME = 1f / 60f;

        /// <summary>
        /// Clears the engine, builds the scene and starts it; the game starts on the next frame.
        /// </summary>
        public static Game Build()
        {
            Engine.Reset();

            // Root returns an inactive object, so the components added here do not run Awake or
            // OnEnable until the roots are activated at the end of Build.
            GameObject camera = Root("Main Camera");
            // At z -10 a default camera, which looks along +z, faces the z = 0 plane where the
            // cannons, pickups and obstacle are placed.
            camera.transform.position = new Vector3(0, 0, -10);
            camera.AddComponent<Camera>();
            camera.AddComponent<ProCamera2D>();
            camera.AddComponent<ProCamera2DForwardFocus>();
            camera.AddComponent<ProCamera2DShake>();

            GameObject ui = Root("UI");
            // UIManager gets the same UI root that Game.UIContainer gets below;
            // Game.HideAllNotifications and Program.Command both search that root's children for
            // notifications.
            UIManager.UIContainer = ui.transform;
            InGameHud hud = Add<InGameHud>("InGameHud", ui.transform);
            hud.HeartsText = Add<TextMeshProUGUI>("Hearts", hud.transform);
            // AddStar lights Stars[count] and then counts up, so at most three stars can be added
            // between RemoveStars calls.
            hud.Stars = new[] { Child("Star1", hud.transform), Child("Star2", hud.transform), Child("Star3", hud.transform) };
            // Its own flag is turned off, so activating the UI root leaves it hidden until
            // HeartAnimation.PlayAnimation turns it on.
            Add<HeartAnimation>("HeartAnimation", ui.transform).gameObject.SetActive(false);
            // Registered before the roots are activated, so the factories exist before any code
            // can ask for a notification.
            RegisterNotifications();

            GameObject gameObject = Root("Game");
            // Game.Start sets PRE_GAME and calls Player.Load on the first frame, so game.Player
            // must be assigned before then; it is assigned before activation.
            Game game = gameObject.AddComponent<Game>();
            game.UIContainer = ui;
            game.PlaylistController = Add<PlaylistController>("Playlist", gameObject.transform);
            // This cannon sits under the Game root, outside EndlessLevel, so it belongs to no
            // LevelPart: Game.OnPlay's Init loop does not reach it and EndlessLevel.CannonReached
            // finds no part for it.
            AddCannon(gameObject.transform, 0, Cannon.CannonType.STANDARD, 0);
            game.EndlessLevel = Add<EndlessLevel>("EndlessLevel", gameObject.transform);
            // Two heights go with the three DifficultyFactors set on the player below, which keeps
            // the rule that the factors have one entry more than HeightLevels.
            game.EndlessLevel.HeightLevels = new[] { 20, 40 };

            // Height counts from 40 units up. A straight shot rises about 20 units, so each cannon
            // reaches the next one 15 units above.
            Transform tutorial = AddPart("Tutorial", game.EndlessLevel.transform, true);
            AddCannon(tutorial, 15, Cannon.CannonType.STANDARD, 0);
            // The pickups sit between cannons: 8 lies in the flight from 0 to 15, and 23 in the
            // flight from 15 to 30. EndlessLevel.UpdatePickups shows a pickup only while its Kind
            // is below player.PickupsUnlocked, so Kind 0 needs at least one kind unlocked.
            AddPickup(tutorial, 8, Pickup.PickupType.STANDARD, 0);
            // An AIM pickup, which UpdatePickups hides while the player's aim is on.
            AddPickup(tutorial, 23, Pickup.PickupType.AIM, 0);
            // Leaving the tutorial part for this one counts once in TutorialPartsPlayed: after a
            // catch at 15 and then at 30, CannonReached sees a tutorial last part that differs
            // from the new one.
            Transform part1 = AddPart("Part1", game.EndlessLevel.transform, false);
            AddCannon(part1, 30, Cannon.CannonType.STANDARD, 0);
            AddCannon(part1, 45, Cannon.CannonType.STANDARD, 0);
            // An AUTO cannon fires the player by itself AutoShootDelay (0.5 s) after the catch.
            AddCannon(part1, 60, Cannon.CannonType.AUTO, 0);
            // Built as SUPERPICKUP, it keeps that type whatever SetSuperPickups does, because that
            // method only turns back the STANDARD pickups it converted.
            AddPickup(part1, 38, Pickup.PickupType.SUPERPICKUP, 0);
            // Kind 1 shows only once PickupsUnlocked is 2 or more.
            AddPickup(part1, 53, Pickup.PickupType.STANDARD, 1);
            Transform part2 = AddPart("Part2", game.EndlessLevel.transform, false);
            AddCannon(part2, 75, Cannon.CannonType.STANDARD, 0);
            // The only swinging cannon. While it holds the player, its z angle is 45 * sin(t * 60
            // * difficulty) degrees; at difficulty 1 it reaches 45 degrees after 1.5 s and repeats
            // every 6 s.
            AddCannon(part2, 90, Cannon.CannonType.STANDARD, 60);
            AddPickup(part2, 83, Pickup.PickupType.STANDARD, 2);
            Obstacle obstacle = Add<Obstacle>("Obstacle", part2);
            obstacle.transform.position = new Vector3(0, 103, 0);
            // The collider sits on a child and keeps isTrigger false, so it is solid, unlike the
            // cannon and pickup triggers; the obstacle is 13 units above the last cannon.
            Add<SphereCollider>("Solid", obstacle.transform).radius = 1f;

            GameObject playerObject = Root("Player");
            // A Rigidbody with a solid sphere lets the player hit the obstacle's solid collider
            // and enter the cannon and pickup triggers.
            playerObject.AddComponent<Rigidbody>();
            playerObject.AddComponent<SphereCollider>().radius = 0.5f;
            Player player = playerObject.AddComponent<Player>();
            player.Visual = Add<PlayerVisual>("Visual", playerObject.transform);
            player.TrajectoryVisual = Add<TrajectoryVisual>("Trajectory", playerObject.transform);
            player.DifficultyFactors = new[] { 1f, 1.2f, 1.5f };
            player.MultipliersForStar = 2;
            player.HelmetTimer = 10f;
            player.PlayTimeForRating = 600;
            player.AmountForRating = 3;
            player.PlayTimeForConnectionRequest = 60;
            player.AmountForConnectionRequest = 3;
            player.MaxLostHeartsToSpecialOffer = 3;
            player.MainMenuCamPos = -10f;
            player.StartGameCamPos = -15f;
            game.Player = player;

            GameObject managers = Root("Managers");
            InAppPurchasesManager purchases = managers.AddComponent<InAppPurchasesManager>();
            purchases.ProductIdsConsumable = PRODUCT_IDS;
            purchases.ProductIdsNonConsumable = new string[0];
            managers.AddComponent<AudioSystem>();
            managers.AddComponent<AdMediation>();
            managers.AddComponent<GameServiceManager>();
            managers.AddComponent<LeaderboardManager>();
            managers.AddComponent<AchievementManager>();
            managers.AddComponent<SaveGameManager>();

            // Activation runs each root's Awake and OnEnable at once, in this order, so earlier
            // roots wake before later ones; Start methods such as Game.Start wait for the first
            // frame run.
            foreach (GameObject root in new[] { camera, ui, gameObject, playerObject, managers })
                root.SetActive(true);
            return game;
        }

        /// <summary>
        /// Runs whole frames until their summed time reaches _seconds: 0.5 makes about 30 frames,
        /// and zero or less makes none. Summing a float step can give one frame more than the exact
        /// count.
        /// </summary>
        public static void RunFor(float _seconds)
        {
            for (float time = 0; time < _seconds; time += FRAME_TIME)
                Engine.RunFrame(FRAME_TIME);
        }

        /// <summary>
        /// Each factory builds an inactive root and sets its fields before returning it, so Awake
        /// methods that read those fields find them assigned once the object is activated.
        /// </summary>
        private static void RegisterNotifications()
        {
            UIManager.RegisterNotification("UI/Notification_Shop", () =>
            {
                GameObject notification = Root("Shop");
                ShopNotification shop = notification.AddComponent<ShopNotification>();
                // Three buy buttons; Program's buy command taps them by index.
                shop.BuyProductButtons = new[] { Add<Button>("Buy0", notification.transform), Add<Button>("Buy1", notification.transform), Add<Button>("Buy2", notification.transform) };
                shop.ShowRewardedAd = Add<Button>("Video", notification.transform);
                shop.BackButton = Add<Button>("Back", notification.transform);
                shop.PriceTexts = new[] { Add<TextMeshProUGUI>("Price0", notification.transform), Add<TextMeshProUGUI>("Price1", notification.transform), Add<TextMeshProUGUI>("Price2", notification.transform) };
                shop.WaitPanel = Child("WaitPanel", notification.transform);
                // Hidden by its own flag, so activating the notification leaves the wait panel
                // off.
                shop.WaitPanel.SetActive(false);
                shop.HeartsAmount = Add<TextMeshProUGUI>("Hearts", notification.transform);
                shop.AimAmount = Add<TextMeshProUGUI>("Aims", notification.transform);
                // The pulsing objects are the buy buttons themselves, in the same order.
                shop.BeatPulseObjects = Array.ConvertAll(shop.BuyProductButtons, _button => _button.transform);
                return notification;
            });
            UIManager.RegisterNotification("UI/Notification_SpecialOffer", () =>
            {
                GameObject notification = Root("SpecialOffer");
                SpecialOfferNotification offer = notification.AddComponent<SpecialOfferNotification>();
                // One button per OfferType, named after it, in the enum's declared order.
                offer.ShowRewardedAdButtons = Array.ConvertAll(Enum.GetNames(typeof(SpecialOfferNotification.OfferType)), _name => Add<Button>(_name, notification.transform));
                offer.ContinueButton = Add<Button>("Continue", notification.transform);
                offer.HeartsCollected = Add<TextMeshProUGUI>("Hearts", notification.transform);
                offer.AimsCollected = Add<TextMeshProUGUI>("Aims", notification.transform);
                return notification;
            });
            UIManager.RegisterNotification("UI/Notification_Tutorial", () =>
            {
                GameObject notification = Root("Tutorial");
                TutorialNotification tutorial = notification.AddComponent<TutorialNotification>();
                tutorial.TurnContent = Child("TurnContent", notification.transform);
                tutorial.StarContent = Child("StarContent", notification.transform);
                tutorial.GeneralContent = Child("GeneralContent", notification.transform);
                return notification;
            });
            UIManager.RegisterNotification("UI/Notification_DieOrLive", () =>
            {
                GameObject notification = Root("DieOrLive");
                // DieOrLiveNotification.Awake writes the current continue cost into CostText, so
                // the text must be assigned before this inactive object is activated.
                notification.AddComponent<DieOrLiveNotification>().CostText = Add<TextMeshProUGUI>("Cost", notification.transform);
                return notification;
            });
        }

        private static GameObject Root(string _name)
        {
            GameObject gameObject = new GameObject(_name);
            // A new GameObject starts active; turning it off at once keeps components added later
            // from waking before their fields are set.
            gameObject.SetActive(false);
            return gameObject;
        }

        private static GameObject Child(string _name, Transform _parent)
        {
            GameObject gameObject = new GameObject(_name);
            // The object is made at the world origin and parenting keeps its world position, so
            // setting localPosition afterwards is what moves it onto the parent: a child of the
            // cannon at y 45 ends at y 45.
            gameObject.transform.parent = _parent;
            gameObject.transform.localPosition = Vector3.zero;
            return gameObject;
        }

        private static T Add<T>(string _name, Transform _parent) where T : Component
        {
            return Child(_name, _parent).AddComponent<T>();
        }

        private static Transform AddPart(string _name, Transform _level, bool _isTutorial)
        {
            // EndlessLevel's CannonReached and CurrentLevelPart find this part from a cannon
            // through GetComponentInParent.
            LevelPart part = Add<LevelPart>(_name, _level);
            part.IsTutorial = _isTutorial;
            return part.transform;
        }

        private static void AddCannon(Transform _parent, float _y, Cannon.CannonType _type, float _turnSpeed)
        {
            // Named by height, so the cannon at 15 is "Cannon15".
            Cannon cannon = Add<Cannon>("Cannon" + _y, _parent);
            // The world position is set, so the part's own position does not move the cannon.
            cannon.transform.position = new Vector3(0, _y, 0);
            cannon.Type = _type;
            // Cannon.Init multiplies this by the difficulty factor.
            cannon.TurnSpeed = _turnSpeed;
            // A trigger of radius 1 rather than a solid body, so the flying player enters it
            // instead of bouncing off.
            SphereCollider trigger = cannon.gameObject.AddComponent<SphereCollider>();
            trigger.radius = 1f;
            trigger.isTrigger = true;
            cannon.Visual = cannon.gameObject.AddComponent<CannonVisual>();
            // Recoil moves this child and puts it back, leaving alone the cannon's own transform,
            // which the swing turns.
            cannon.Visual.CannonAsset = Child("Asset", cannon.transform).transform;
            cannon.Visual.BonusEffect = Child("BonusEffect", cannon.transform);
            // Hidden until ShowBonusEffect turns it on.
            cannon.Visual.BonusEffect.SetActive(false);
        }

        private static void AddPickup(Transform _parent, float _y, Pickup.PickupType _type, int _kind)
        {
            // Named from type and height, for example "AIMPickup23".
            Pickup pickup = Add<Pickup>(_type + "Pickup" + _y, _parent);
            pickup.transform.position = new Vector3(0, _y, 0);
            pickup.Type = _type;
            pickup.Kind = _kind;
            SphereCollider trigger = pickup.gameObject.AddComponent<SphereCollider>();
            // The radius is left at the SphereCollider default of 0.5.
            trigger.isTrigger = true;
        }
    }
}
