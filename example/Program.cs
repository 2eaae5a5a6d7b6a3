// The start: does the engine's part for the game. It builds the scene, runs frames, and turns each
// command typed on standard input into a tap on one of the game's buttons, or a wait.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DoozyUI;
using CannonRun;

namespace Example
{
    public static class Program
    {
        private const float COMMAND_TIME = 0.1f;

        public static void Main()
        {
            Game game = CannonRunScene.Build();
            // Half a second of frames first lets Game.Start set PRE_GAME and start Player.Load
            // before any command is read; play does nothing until Player.LoadingDone.
            CannonRunScene.RunFor(0.5f);
            Console.WriteLine("Commands: play, tap, wait S, shop, buy N, video, close, continue, giveup, reset, status, quit");

            string line;
            // Reading stops at end of input, which ends the program as quit does.
            while ((line = Console.ReadLine()) != null)
            {
                // RemoveEmptyEntries drops the empty words that repeated spaces would leave.
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                if (words[0] == "quit")
                    return;
                if (!Command(game, words))
                    Console.WriteLine("Not now: " + line);
                // Frames run after every command, failed or not, so delayed calls such as an AUTO
                // cannon's shot or a recoil reset move on between commands.
                CannonRunScene.RunFor(COMMAND_TIME);
            }
        }

        /// <summary>
        /// Carries out one command as the game's button would; false when no such button is shown.
        /// </summary>
        public static bool Command(Game _game, string[] _words)
        {
            Player player = _game.Player;
            // Only active notifications are found, and the last in hierarchy order is taken as the
            // one on top; a missing Unity object tests false, so each lookup below is null when no
            // notification is shown.
            UINotification top = _game.UIContainer.GetComponentsInChildren<UINotification>().LastOrDefault();
            ShopNotification shop = top ? top.GetComponent<ShopNotification>() : null;
            SpecialOfferNotification offer = top ? top.GetComponent<SpecialOfferNotification>() : null;
            DieOrLiveNotification dieOrLive = top ? top.GetComponent<DieOrLiveNotification>() : null;
            TutorialNotification tutorial = top ? top.GetComponent<TutorialNotification>() : null;
            // The main menu means neither a run nor a shown notification.
            bool mainMenu = !_game.IsPlaying() && !top;
            switch (_words[0])
            {
                case "play":
                    return mainMenu && Run(_game.OnPlay);
                case "tap":
                    // A tap shoots only while no notification covers the game.
                    return !top && Run(player.OnShoot);
                case "wait":
                    // Invariant culture reads "1.5" with a dot on any machine.
                    CannonRunScene.RunFor(float.Parse(_words[1], CultureInfo.InvariantCulture));
                    return true;
                case "shop":
                    return mainMenu && Run(() => UIManager.ShowNotification("UI/Notification_Shop", -1f, false));
                case "buy":
                    int index = int.Parse(_words[1]);
                    // The index must be below the button count, and the index text itself is what
                    // gets passed to PurchaseProduct.
                    return shop && index < shop.BuyProductButtons.Length && Tap(shop.BuyProductButtons[index], () => { shop.OnButtonPress(); shop.PurchaseProduct(_words[1]); });
                case "video":
                    // A shown special offer takes the video tap before the shop does.
                    if (offer)
                        return Tap(offer.ActiveButton, () => { offer.OnButtonPressed(); offer.ShowRewardedVideo("0"); });
                    return shop && Tap(shop.ShowRewardedAd, () => { shop.OnButtonPress(); shop.ShowRewardedVideo("0"); });
                case "close":
                    // Close tries shop, offer and tutorial first. Any other shown notification is
                    // hidden directly, and the game is unpaused if paused, except the die-or-live
                    // prompt, which only continue or giveup can end.
                    if (shop)
                        return Tap(shop.BackButton, () => { shop.OnButtonPress(); shop.OnClose(); });
                    if (offer)
                        return Tap(offer.ContinueButton, () => { offer.OnButtonPressed(); offer.OnClose(); });
                    if (tutorial)
                        return Run(tutorial.OnClose);
                    if (!top || dieOrLive)
                        return false;
                    top.HideNotification();
                    if (UIManager.gamePaused)
                        UIManager.TogglePause();
                    return true;
                case "continue":
                    return dieOrLive && Run(dieOrLive.OnContinue);
                case "giveup":
                    return dieOrLive && Run(dieOrLive.OnGiveUp);
                case "reset":
                    return mainMenu && Run(player.ResetSave);
                case "status":
                    PersistentPlayerData data = player.PersistentData;
                    // MaxHeight is cast to float for the one-decimal format; the record prints as
                    // the saved whole number.
                    Console.WriteLine("hearts " + data.Hearts + ", aims " + data.AimHelper + (player.AimOn ? " (aim on)" : "") + ", helmets " + data.Helmets + (player.HelmetOn ? " (helmet on)" : "")
                        + ", height " + ((float)player.MaxHeight).ToString("0.0") + ", record " + data.MaxHeight + ", multiplier " + player.Multiplier + ", bottles " + player.NumBottles
                        + ", state " + _game.GameFsm.GetStateName() + ", at " + player.transform.position + ", notifications: "
                        + string.Join(", ", _game.UIContainer.GetComponentsInChildren<UINotification>().Select(_notification => _notification.name)));
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Always true, so a guard and an action chained with &amp;&amp; return the guard's result.
        /// </summary>
        private static bool Run(Action _action)
        {
            _action();
            return true;
        }

        // A tap reaches a button only while it is shown and interactable.
        private static bool Tap(Button _button, Action _onClick)
        {
            if (!_button.gameObject.activeInHierarchy || !_button.interactable)
                return false;
            _onClick();
            return true;
        }
    }
}
