// Stand-in for Microsoft.Xna.Framework.GamerServices.Guide: sign-in, trial answer and the on-screen keyboard.
using System;
using System.Text;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The system guide: signs in a local gamer, answers the trial question and collects typed text.
    /// </summary>
    public static class Guide
    {
        static KeyboardResult keyboard;

        /// <summary>
        /// Always true: the game runs as a trial. Only tests change it.
        /// </summary>
        public static bool IsTrialMode { get; internal set; } = true;

        /// <summary>
        /// True while the keyboard is collecting text, and for the rest of the frame whose key closed it.
        /// </summary>
        public static bool IsVisible
        {
            get { return keyboard != null; }
        }

        /// <summary>
        /// Signs in one local gamer, named from this process so two instances on one machine differ.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            if (Gamer.SignedInGamers.Count > 0)
                return;
            SignedInGamer gamer = new SignedInGamer();
            gamer.Gamertag = "Player" + Environment.ProcessId;
            gamer.PlayerIndex = PlayerIndex.One;
            Gamer.SignedInGamers.items.Add(gamer);
        }

        /// <summary>
        /// Starts collecting the text typed into the game window, beginning from defaultText;
        /// Enter finishes it and Escape cancels it (giving back null). The callback and state
        /// are not used.
        /// </summary>
        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description, string defaultText, AsyncCallback callback, object state)
        {
            if (keyboard != null)
                throw new InvalidOperationException("The guide is already visible.");
            keyboard = new KeyboardResult(defaultText ?? "");
            return keyboard;
        }

        /// <summary>
        /// Waits for the keyboard to finish and gives back its text.
        /// </summary>
        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            KeyboardResult keyboardResult = (KeyboardResult)result;
            keyboardResult.AsyncWaitHandle.WaitOne();
            return keyboardResult.Text;
        }

        /// <summary>
        /// Feeds one key of typed text to the open keyboard.
        /// </summary>
        internal static void OnTextInput(char character, Keys key)
        {
            KeyboardResult current = keyboard;
            if (current == null || current.IsCompleted)
                return;
            if (key == Keys.Enter)
                current.Complete(current.Typed.ToString());
            else if (key == Keys.Escape)
                current.Complete(null);
            else if (key == Keys.Back)
            {
                if (current.Typed.Length > 0)
                    current.Typed.Length--;
            }
            else if (!char.IsControl(character))
                current.Typed.Append(character);
        }

        /// <summary>
        /// Runs once a frame after the screens: hides a keyboard that has finished, so the key that
        /// closed it does not also reach the screens.
        /// </summary>
        internal static void Update()
        {
            if (keyboard != null && keyboard.IsCompleted)
                keyboard = null;
        }

        sealed class KeyboardResult : IAsyncResult
        {
            readonly ManualResetEvent done = new ManualResetEvent(false);

            public KeyboardResult(string defaultText)
            {
                Typed = new StringBuilder(defaultText);
            }

            public StringBuilder Typed { get; private set; }
            public string Text { get; private set; }
            public object AsyncState { get { return null; } }
            public WaitHandle AsyncWaitHandle { get { return done; } }
            public bool CompletedSynchronously { get { return false; } }
            public bool IsCompleted { get; private set; }

            public void Complete(string text)
            {
                Text = text;
                IsCompleted = true;
                done.Set();
            }
        }
    }
}
