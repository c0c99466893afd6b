/*
 * Provides the base for screens stacked by a ScreenManager. It tracks a transition position that
 * runs from 1 (fully off) to 0 (fully on), and a ScreenState derived from it. The manager calls
 * Update every frame with whether another screen has focus or covers this one. Update picks a
 * direction, UpdateTransition moves the position by the elapsed time over the configured duration,
 * and the state follows from whether that move finished. ExitScreen either removes the screen at
 * once or sets IsExiting so that Update removes it when the off transition completes. The two
 * background helpers interrupt the shared sprite batch to draw an image over the whole back
 * buffer, then restart the batch in resolution-scaled mode.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Firebird;

namespace Talmevik
{
    /// <summary>
    /// Enum describes the screen transition state.
    /// </summary>
    public enum ScreenState
    {
        /// <summary>
        /// Fading in; IsActive still counts this state as able to take input.
        /// </summary>
        TransitionOn,
        /// <summary>
        /// The on transition has finished and the position is 0.
        /// </summary>
        Active,
        /// <summary>
        /// Fading out, either because the screen is exiting or because another screen covers it.
        /// </summary>
        TransitionOff,
        /// <summary>
        /// The off transition finished while the screen was covered; an exiting screen is removed
        /// instead of reaching this state.
        /// </summary>
        Hidden,
    }


    /// <summary>
    /// A screen is a single layer that has update and draw logic, and which
    /// can be combined with other layers to build up a complex menu system.
    /// For instance the main menu, the options menu, the "are you sure you
    /// want to quit" message box, and the main game itself are all implemented
    /// as screens.
    /// </summary>
    public abstract class GameScreen
    {
        #region Properties


        bool isPopup = false;

        /// <summary>
        /// Normally when one screen is brought up over the top of another,
        /// the first screen will transition off to make room for the new
        /// one. This property indicates whether the screen is only a small
        /// popup, in which case screens underneath it do not need to bother
        /// transitioning off.
        /// </summary>
        public bool IsPopup {
            get { return isPopup; }
            protected set { isPopup = value; }
        }


        /// <summary>
        /// Indicates how long the screen takes to
        /// transition on when it is activated.
        /// </summary>
        public TimeSpan TransitionOnTime {
            get { return transitionOnTime; }
            protected set { transitionOnTime = value; }
        }
        /// <summary>
        /// With zero, UpdateTransition completes the on transition in a single call.
        /// </summary>
        TimeSpan transitionOnTime = TimeSpan.Zero;


        /// <summary>
        /// Indicates how long the screen takes to
        /// transition off when it is deactivated.
        /// </summary>
        public TimeSpan TransitionOffTime {
            get { return transitionOffTime; }
            protected set { transitionOffTime = value; }
        }
        /// <summary>
        /// With zero, ExitScreen removes the screen at once instead of setting IsExiting.
        /// </summary>
        TimeSpan transitionOffTime = TimeSpan.Zero;


        /// <summary>
        /// Gets the current position of the screen transition, ranging
        /// from zero (fully active, no transition) to one (transitioned
        /// fully off to nothing).
        /// </summary>
        public float TransitionPosition {
            get { return transitionPosition; }
            protected set { transitionPosition = value; }
        }
        /// <summary>
        /// Starts at 1 so that a new screen begins fully off and fades in over its first updates.
        /// </summary>
        float transitionPosition = 1.0f;


        /// <summary>
        /// Gets the current alpha of the screen transition, ranging
        /// from 1 (fully active, no transition) to 0 (transitioned
        /// fully off to nothing).
        /// </summary>
        public float TransitionAlpha {
            // For example, a position of 0.25 gives an alpha of 0.75.
            get { return 1.0f - TransitionPosition; }
        }


        /// <summary>
        /// Gets the current screen transition state.
        /// </summary>
        public ScreenState ScreenState {
            get { return screenState; }
            protected set { screenState = value; }
        }
        /// <summary>
        /// Matches the starting position of 1; Update replaces it on its first call.
        /// </summary>
        ScreenState screenState = ScreenState.TransitionOn;


        /// <summary>
        /// There are two possible reasons why a screen might be transitioning
        /// off. It could be temporarily going away to make room for another
        /// screen that is on top of it, or it could be going away for good.
        /// This property indicates whether the screen is exiting for real:
        /// if set, the screen will automatically remove itself as soon as the
        /// transition finishes.
        /// </summary>
        public bool IsExiting {
            get { return isExiting; }
            // Set by ExitScreen and also settable from elsewhere in the assembly. Once true,
            // Update ignores coverage and only transitions off.
            protected internal set { isExiting = value; }
        }
        bool isExiting = false;


        /// <summary>
        /// Checks whether this screen is active and can respond to user input.
        /// </summary>
        public bool IsActive {
            get {
                // A screen in the Active state still refuses input whenever the last Update
                // reported that another screen has focus.
                return !otherScreenHasFocus &&
                       (screenState == ScreenState.TransitionOn ||
                        screenState == ScreenState.Active);
            }
        }
        /// <summary>
        /// Refreshed at the start of each Update, so IsActive reflects the most recent call.
        /// </summary>
        bool otherScreenHasFocus;


        /// <summary>
        /// Gets the manager that this screen belongs to.
        /// </summary>
        public ScreenManager ScreenManager {
            get { return screenManager; }
            // Update and ExitScreen call RemoveScreen through this property, so it must be
            // assigned before either of them runs.
            internal set { screenManager = value; }
        }
        ScreenManager screenManager;


        /// <summary>
        /// Gets the index of the player who is currently controlling this screen,
        /// or null if it is accepting input from any player. This is used to lock
        /// the game to a specific player profile.
        /// </summary>
        public PlayerIndex? ControllingPlayer {
            get { return controllingPlayer; }
            internal set { controllingPlayer = value; }
        }
        PlayerIndex? controllingPlayer;

        #endregion

        #region Initialization


        /// <summary>
        /// Load graphics content for the screen.
        /// </summary>
        public virtual void LoadContent() {
        }


        /// <summary>
        /// Unload content for the screen.
        /// </summary>
        public virtual void UnloadContent() {
        }

        #endregion

        #region Update and Draw


        /// <summary>
        /// Allows the screen to run logic, such as updating the transition position.
        /// Unlike HandleInput, this method is called regardless of whether the screen
        /// is active, hidden, or in the middle of a transition.
        /// </summary>
        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                      bool coveredByOtherScreen) {
            // Stored first so that IsActive answers correctly for the rest of this frame.
            this.otherScreenHasFocus = otherScreenHasFocus;

            // Exiting takes priority over being covered, and an exiting screen never transitions
            // back on.
            if (isExiting) {
                // If the screen is going away to die, it should transition off.
                screenState = ScreenState.TransitionOff;

                // The screen is removed on the same call in which the position reaches 1.
                if (!UpdateTransition(gameTime, transitionOffTime, 1)) {
                    // When the transition finishes, remove the screen.
                    ScreenManager.RemoveScreen(this);
                }
            } else if (coveredByOtherScreen) {
                // If the screen is covered by another, it should transition off.
                if (UpdateTransition(gameTime, transitionOffTime, 1)) {
                    // Still busy transitioning.
                    screenState = ScreenState.TransitionOff;
                } else {
                    // Transition finished!
                    screenState = ScreenState.Hidden;
                }
            } else {
                // Otherwise the screen should transition on and become active.
                if (UpdateTransition(gameTime, transitionOnTime, -1)) {
                    // Still busy transitioning.
                    screenState = ScreenState.TransitionOn;
                } else {
                    // Transition finished!
                    screenState = ScreenState.Active;
                }
            }
        }


        /// <summary>
        /// Helper for updating the screen transition position.
        /// </summary>
        private bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction) {
            // How much should we move by?
            float transitionDelta;

            // A zero duration would divide by zero, so it is treated as a jump over the whole
            // range. Otherwise the step is the frame time divided by the duration: 16.7 ms over a
            // 500 ms fade is about 0.033, so the fade takes about 30 frames.
            if (time == TimeSpan.Zero)
                transitionDelta = 1;
            else
                transitionDelta = (float)(gameTime.ElapsedGameTime.TotalMilliseconds /
                                          time.TotalMilliseconds);

            // Update the transition position.
            transitionPosition += transitionDelta * direction;

            // Did we reach the end of the transition?
            if (((direction < 0) && (transitionPosition <= 0)) ||
                ((direction > 0) && (transitionPosition >= 1))) {
                // Clamping discards any overshoot, so TransitionPosition stays within 0 to 1. For
                // example, 0.02 minus 0.033 becomes 0.
                transitionPosition = MathHelper.Clamp(transitionPosition, 0, 1);
                // False tells Update that the transition is complete.
                return false;
            }

            // Otherwise we are still busy transitioning.
            return true;
        }


        /// <summary>
        /// Allows the screen to handle user input. Unlike Update, this method
        /// is only called when the screen is active, and not when some other
        /// screen has taken the focus.
        /// </summary>
        public virtual void HandleInput(InputState input) {
        }


        /// <summary>
        /// The screen manager's sprite batch must already be begun, because the method ends it
        /// first. On return the batch is begun again in Deferred mode with the resolution
        /// transform, whatever settings the caller used before.
        /// </summary>
        public void DrawBackground(Texture2D image, Color colorMask)
        {
            SpriteBatch batch = screenManager.SpriteBatch;
            batch.End();

            // FullViewport is set before drawing so the image spans the whole back buffer, and
            // ResetViewport restores the viewport afterwards.
            IndependentResolutionRendering.Resolution.FullViewport();
            batch.Begin(SpriteSortMode.Immediate,
                BlendState.NonPremultiplied);

            Rectangle screen;
            Vector2 screenResolution = new Vector2(
                Game1.graphics.Device.PresentationParameters.BackBufferWidth,
                Game1.graphics.Device.PresentationParameters.BackBufferHeight);

            // The destination is the whole back buffer.
            screen = new Rectangle(0, 0,
                   (int)screenResolution.X, (int)screenResolution.Y);

            float targetAspect = screenResolution.X / screenResolution.Y;
            float originalAspect = (float)image.Width / (float)image.Height;
            // Crops the image horizontally to the back buffer's aspect ratio and keeps its full
            // height. With a 1920x1080 back buffer and a 2048x768 image, the aspects are 1.778 and
            // 2.667, the scale is 0.667 and destWidth is about 1365. The source rectangle
            // therefore starts at column 341 and is 1365 wide and 768 tall, centred on the image.
            float pixelScaleX = targetAspect / originalAspect;

            float destWidth = image.Width * pixelScaleX;
            Rectangle source = new Rectangle(
                (int)Math.Round((image.Width - destWidth) / 2f),
                0,
                (int)Math.Round(destWidth),
                image.Height);

            // The cropped region is stretched over the full back buffer.
            batch.Draw(image, screen, source, colorMask);
            batch.End();
            IndependentResolutionRendering.Resolution.ResetViewport();
            // Restarted in the mode that screens draw with, so callers can keep drawing after the
            // call.
            batch.Begin(SpriteSortMode.Deferred,
                BlendState.NonPremultiplied, null, null, null, null, IndependentResolutionRendering.Resolution.getTransformationMatrix());
        }
        /// <summary>
        /// Handles the batch the same way as DrawBackground, but stretches the whole image to the
        /// back buffer with no cropping. The image is therefore distorted when the two aspect
        /// ratios differ.
        /// </summary>
        public void DrawStretchedBackground(Texture2D image, Color colorMask) {
            SpriteBatch batch = screenManager.SpriteBatch;
            batch.End();

            IndependentResolutionRendering.Resolution.FullViewport();
            batch.Begin(SpriteSortMode.Immediate,
                BlendState.NonPremultiplied);

            Rectangle screen;
            Vector2 screenResolution = new Vector2(
                Game1.graphics.Device.PresentationParameters.BackBufferWidth,
                Game1.graphics.Device.PresentationParameters.BackBufferHeight);

            screen = new Rectangle(0, 0,
                   (int)screenResolution.X, (int)screenResolution.Y);

            Rectangle source = new Rectangle(
                0,
                0,
                image.Width,
                image.Height);

            batch.Draw(image, screen, source, colorMask);
            batch.End();
            IndependentResolutionRendering.Resolution.ResetViewport();
            batch.Begin(SpriteSortMode.Deferred,
                BlendState.NonPremultiplied, null, null, null, null, IndependentResolutionRendering.Resolution.getTransformationMatrix());
        }

        /// <summary>
        /// This is called when the screen should draw itself.
        /// </summary>
        public virtual void Draw(GameTime gameTime) {
        }


        /// <summary>
        /// Tells the screen to go away. Unlike ScreenManager.RemoveScreen, which
        /// instantly kills the screen, this method respects the transition timings
        /// and will give the script time to transition off before it dies.
        /// </summary>
        public virtual void ExitScreen() {
            // IngameScreen sets a zero off time, so it takes this branch and is removed during the
            // call.
            if (TransitionOffTime == TimeSpan.Zero) {
                // If the screen has a zero transition time, remove it immediately.
                ScreenManager.RemoveScreen(this);
            } else {
                // Otherwise flag that it should transition off and then exit.
                isExiting = true;
            }
        }


        #endregion
    }
}
