/*
 * Turns raw keyboard, gamepad and mouse readings for up to four local players into pressed, held
 * and directional queries, and into named actions. Update must run once per frame before any
 * query: it moves each Current state into its Last twin and then reads the devices again, so every
 * "new press" test is a comparison between two consecutive frames. The stick helpers reduce an
 * analog angle to one of eight compass sectors, and IsControl fetches a named pattern from
 * Controls and checks its buttons, keys, stick directions and mouse buttons. The mouse direction
 * queries feed a ring buffer of recent movement, so they change state each time they are called.
 */
#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
#endregion

namespace Talmevik
{
    /// <summary>
    /// Helper for reading input from keyboard and gamepad. This class tracks both
    /// the current and previous state of the input devices, and implements query
    /// properties for high level input actions (such as "move up through the menu")
    /// rather than low level button/key presses.
    /// </summary>
    public class InputState
    {
        #region Fields

        /// <summary>
        /// Sets the length of every per-player array. A PlayerIndex is cast to int to index them,
        /// so valid indexes run from 0 to 3.
        /// </summary>
        public const int MaxInputs = 4;

        /// <summary>
        /// Shared by all instances. When true, Update moves the pointer back to MouseNeutral each
        /// active frame, and GetMouseMovement measures from MouseNeutral instead of from the last
        /// frame's position.
        /// </summary>
        public static bool LockMouse = false;
        /// <summary>
        /// The point the pointer is recentred on while LockMouse is set. GetMouseMovement also uses
        /// it as the previous position in that mode.
        /// </summary>
        public static Point MouseNeutral = new Point(200, 200);
        /// <summary>
        /// The number of per-call movement vectors that GetMouseSampledMovement sums, so its result
        /// reflects at most the last 20 calls.
        /// </summary>
        private const int MouseSampleCount = 20;

        /// <summary>
        /// One entry per player, indexed by (int)PlayerIndex. Each entry is refreshed by Update.
        /// </summary>
        public readonly KeyboardState[] CurrentKeyboardStates;
        public readonly GamePadState[] CurrentGamePadStates;
        public MouseState CurrentMouseState;

        /// <summary>
        /// These hold the states from the previous Update. Until the second Update they hold
        /// default (all released) states, so a key already held at startup reads as a new press on
        /// the first frame.
        /// </summary>
        public readonly KeyboardState[] LastKeyboardStates;
        public readonly GamePadState[] LastGamePadStates;
        public MouseState LastMouseState;

        /// <summary>
        /// Each entry is set to true the first time that pad reports connected. Nothing in this
        /// class ever sets it back to false.
        /// </summary>
        public readonly bool[] GamePadWasConnected;
        protected Direction? LastMouseDir = null;
        /// <summary>
        /// A ring buffer of mouse movement vectors. It starts as all zeros and is overwritten in
        /// turn at mouseSampleWriting.
        /// </summary>
        private Vector2[] mouseSamples = new Vector2[MouseSampleCount];
        private int mouseSampleWriting = 0;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructs a new input state.
        /// </summary>
        public InputState()
        {
            CurrentKeyboardStates = new KeyboardState[MaxInputs];
            CurrentGamePadStates = new GamePadState[MaxInputs];

            LastKeyboardStates = new KeyboardState[MaxInputs];
            LastGamePadStates = new GamePadState[MaxInputs];

            GamePadWasConnected = new bool[MaxInputs];
        }

        #endregion

        #region Public Methods


        /// <summary>
        /// Reads the latest state of the keyboard and gamepad.
        /// </summary>
        public void Update(GameTime gameTime, bool isActive)
        {
            // The previous reading must be copied into Last before Current is overwritten. If the
            // order were swapped, Last would equal Current and every IsNew... query would return
            // false.
            for (int ii = 0; ii < MaxInputs; ++ii)
            {
                LastKeyboardStates[ii] = CurrentKeyboardStates[ii];
                LastGamePadStates[ii] = CurrentGamePadStates[ii];

                CurrentKeyboardStates[ii] = Keyboard.GetState((PlayerIndex)ii);
                CurrentGamePadStates[ii] = GamePad.GetState((PlayerIndex)ii);

                // Keep track of whether a gamepad has ever been
                // connected, so we can detect if it is unplugged.
                if (CurrentGamePadStates[ii].IsConnected)
                {
                    GamePadWasConnected[ii] = true;
                }
            }

            // The mouse follows the same copy-then-read order as the per-player devices. There is
            // only one mouse state, shared by all players.
            LastMouseState = CurrentMouseState;
            CurrentMouseState = Mouse.GetState();

            // Recentring happens after the read, so the reading taken this frame is measured
            // against MouseNeutral by GetMouseMovement. The window must be active for the pointer
            // to be moved.
            if (LockMouse)
            {
                if (isActive)
                {
                    Mouse.SetPosition(MouseNeutral.X, MouseNeutral.Y);
                }
            }
        }

        #endregion

        #region Current State Queries

        /// <summary>
        /// Returns true only when the key is down this frame and was up in the last one. With a
        /// null player, all four keyboards are tried in order and the first hit stops the search.
        /// The out value then names the first matching player, or it is left as Four when nothing
        /// matched.
        /// </summary>
        public bool IsNewKeyPress(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                // Read input from the specified player.
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                return (CurrentKeyboardStates[i].IsKeyDown(key) &&
                        LastKeyboardStates[i].IsKeyUp(key));
            }
            else
            {
                // Accept input from any player.
                return (IsNewKeyPress(key, PlayerIndex.One, out playerIndex) ||
                        IsNewKeyPress(key, PlayerIndex.Two, out playerIndex) ||
                        IsNewKeyPress(key, PlayerIndex.Three, out playerIndex) ||
                        IsNewKeyPress(key, PlayerIndex.Four, out playerIndex));
            }
        }


        /// <summary>
        /// Works the same way as IsNewKeyPress but reads the gamepad buttons, so holding a button
        /// counts only on the frame it goes down.
        /// </summary>
        public bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                // Read input from the specified player.
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                return (CurrentGamePadStates[i].IsButtonDown(button) &&
                        LastGamePadStates[i].IsButtonUp(button));
            }
            else
            {
                // Accept input from any player.
                return (IsNewButtonPress(button, PlayerIndex.One, out playerIndex) ||
                        IsNewButtonPress(button, PlayerIndex.Two, out playerIndex) ||
                        IsNewButtonPress(button, PlayerIndex.Three, out playerIndex) ||
                        IsNewButtonPress(button, PlayerIndex.Four, out playerIndex));
            }
        }

        /// <summary>
        /// This is the held form: it reads only the current frame, so it stays true for as long as
        /// the key is down. The null-player rule and the out value follow IsNewKeyPress.
        /// </summary>
        public bool IsKeyPress(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                // Read input from the specified player.
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                return (CurrentKeyboardStates[i].IsKeyDown(key));
            }
            else
            {
                // Accept input from any player.
                return (IsKeyPress(key, PlayerIndex.One, out playerIndex) ||
                        IsKeyPress(key, PlayerIndex.Two, out playerIndex) ||
                        IsKeyPress(key, PlayerIndex.Three, out playerIndex) ||
                        IsKeyPress(key, PlayerIndex.Four, out playerIndex));
            }
        }

        /// <summary>
        /// This is the held form for gamepad buttons. GetDirection and patterns with canHold depend
        /// on it.
        /// </summary>
        public bool IsButtonPress(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                // Read input from the specified player.
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                return (CurrentGamePadStates[i].IsButtonDown(button));
            }
            else
            {
                // Accept input from any player.
                return (IsButtonPress(button, PlayerIndex.One, out playerIndex) ||
                        IsButtonPress(button, PlayerIndex.Two, out playerIndex) ||
                        IsButtonPress(button, PlayerIndex.Three, out playerIndex) ||
                        IsButtonPress(button, PlayerIndex.Four, out playerIndex));
            }
        }

        /// <summary>
        /// Maps the MouseButton enum onto the matching property of the MouseState. Any value
        /// outside the five listed cases counts as not pressed.
        /// </summary>
        protected bool IsMouseButtonDown(MouseState state, MouseButton button)
        {
            switch (button)
            {
                case MouseButton.LEFT:
                    return state.LeftButton == ButtonState.Pressed;
                case MouseButton.RIGHT:
                    return state.RightButton == ButtonState.Pressed;
                case MouseButton.MIDDLE:
                    return state.MiddleButton == ButtonState.Pressed;
                case MouseButton.X1:
                    return state.XButton1 == ButtonState.Pressed;
                case MouseButton.X2:
                    return state.XButton2 == ButtonState.Pressed;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Down now and up in LastMouseState. There is no player parameter, so the one mouse
        /// answers for every player.
        /// </summary>
        public bool IsNewMouseClick(MouseButton button)
        {
            return (IsMouseButtonDown(CurrentMouseState, button) &&
                        !IsMouseButtonDown(LastMouseState, button));
        }

        public bool IsMouseClick(MouseButton button)
        {
            return IsMouseButtonDown(CurrentMouseState, button);
        }

        /// <summary>
        /// Tests D1 to D9 and then D0 in that order, on every player's keyboard, and returns the
        /// first newly pressed digit. It returns null if none was pressed. Pressing 3 and 7 in the
        /// same frame returns 3.
        /// </summary>
        public int? GetNumberPressed(PlayerIndex? controllingPlayer)
        {
            PlayerIndex pi;
            if (IsNewKeyPress(Keys.D1, null, out pi))
            {
                return 1;
            }
            if (IsNewKeyPress(Keys.D2, null, out pi))
            {
                return 2;
            }
            if (IsNewKeyPress(Keys.D3, null, out pi))
            {
                return 3;
            }
            if (IsNewKeyPress(Keys.D4, null, out pi))
            {
                return 4;
            }
            if (IsNewKeyPress(Keys.D5, null, out pi))
            {
                return 5;
            }
            if (IsNewKeyPress(Keys.D6, null, out pi))
            {
                return 6;
            }
            if (IsNewKeyPress(Keys.D7, null, out pi))
            {
                return 7;
            }
            if (IsNewKeyPress(Keys.D8, null, out pi))
            {
                return 8;
            }
            if (IsNewKeyPress(Keys.D9, null, out pi))
            {
                return 9;
            }
            if (IsNewKeyPress(Keys.D0, null, out pi))
            {
                return 0;
            }
            return null;
        }

        /// <summary>
        /// Turns the smoothed mouse angle into a Direction. Because it calls GetMouseAngleMoved,
        /// each call also adds a sample to the ring buffer.
        /// </summary>
        public Direction? GetMouseDirectionMoved()
        {
            float? ang = GetMouseAngleMoved();
            if (ang != null)
            {
                // Atan2 gives a value from -π to π, so the rounded eighths run from -4 to 4.
                // Adding 8 keeps the sum non-negative before the modulo. For example, an angle of
                // 0 (pointer moving in +X) gives (0+8+2)%8 = 2, π/2 (+Y) gives 4, and -π/2 gives
                // (−2+10)%8 = 0.
                return (Direction)(((int)Math.Round((float)ang / (Math.PI / 4)) + 8 + 2) % 8);
            }
            else return null;
        }

        public float? GetMouseAngleMoved()
        {
            Vector2? sampled = GetMouseSampledMovement();
            if (sampled != null)
            {
                // The angle is measured from +X toward +Y in mouse coordinates, with the result in
                // radians between -π and π.
                return (float)Math.Atan2(sampled.Value.Y, sampled.Value.X);
            }
            else return null;
        }

        /// <summary>
        /// Each call writes one movement sample, so calling it more than once per frame records the
        /// same delta several times and weights it more heavily. The result is the unit direction
        /// of the summed last 20 samples, or null when that sum is zero.
        /// </summary>
        public Vector2? GetMouseSampledMovement()
        {

            Vector2 movement = GetMouseMovement();

            // The slot is written before the index advances. The index wraps to 0 after slot 19,
            // so the oldest sample is always the one replaced.
            mouseSamples[mouseSampleWriting] = movement;

            mouseSampleWriting++;
            if (mouseSampleWriting >= mouseSamples.Length)
            {
                mouseSampleWriting = 0;
            }

            Vector2 sampled = Vector2.Zero;

            // All slots are summed, including the zero slots left from construction. Until the
            // buffer has filled once, quiet frames simply add nothing.
            foreach (Vector2 vec in mouseSamples)
            {
                sampled += vec;
            }

            // Normalizing a zero vector in XNA divides by a length of zero and yields NaN
            // components. The check below turns that case, meaning no net movement, into null.
            sampled.Normalize();

            if (Single.IsNaN(sampled.X) || Single.IsNaN(sampled.Y))
            {
                return null;
            }
            else return sampled;
        }

        public Vector2 GetMousePosition()
        {
            return new Vector2(CurrentMouseState.X, CurrentMouseState.Y);
        }

        /// <summary>
        /// The difference between this frame's and last frame's pointer position. For example, a
        /// pointer at (210,195) with LastMouseState at (200,200) gives (10,-5).
        /// </summary>
        public Vector2 GetMouseMovement()
        {
            Vector2 currPos = new Vector2(CurrentMouseState.X, CurrentMouseState.Y);
            // In locked mode the pointer was recentred after the previous read, so the true
            // previous position is MouseNeutral and not LastMouseState.
            Vector2 lastPos = (!LockMouse) ? new Vector2(LastMouseState.X, LastMouseState.Y) : new Vector2(MouseNeutral.X, MouseNeutral.Y);

            return (currPos - lastPos);
        }

        /// <summary>
        /// Returns the stick angle measured clockwise from straight up, in radians from 0 to 2π.
        /// For example, (1,0) gives π/2, (0,-1) gives π, and a stick up and to the left gives about
        /// 7π/4.
        /// </summary>
        public float GetStickAngle(PlayerIndex? player, Stick stick)
        {
            Vector2 stickVector = GetStick(player, stick);

            stickVector.Normalize();
            // Acos of the unit Y component gives only the angle from up, from 0 to π. It is
            // mirrored to 2π minus that value when X is negative, so left-hand angles fall between
            // π and 2π.
            float value = (float)Math.Acos(stickVector.Y);
            if (stickVector.X < 0)
                value = (float)((2 * Math.PI) - value);

            return value;
        }

        /// <summary>
        /// Applies the same clockwise-from-up formula to a vector the caller supplies. The
        /// parameter is a copy, so normalizing it does not change the caller's vector.
        /// </summary>
        public float GetStickVectorAngle(Vector2 stick)
        {

            stick.Normalize();
            float value = (float)Math.Acos(stick.Y);
            if (stick.X < 0)
                value = (float)((2 * Math.PI) - value);

            return value;
        }

        /// <summary>
        /// Applies the same formula to the previous frame's stick reading. GetNewDirection uses it
        /// to detect a change of sector.
        /// </summary>
        public float GetStickAngleLast(PlayerIndex? player, Stick stick)
        {
            Vector2 stickVector = GetStickLast(player, stick);

            stickVector.Normalize();
            float value = (float)Math.Acos(stickVector.Y);
            if (stickVector.X < 0)
                value = (float)((2 * Math.PI) - value);

            return value;
        }

        /// <summary>
        /// A null player has no pad to read, so it yields a zero vector. Any Stick value other than
        /// LEFT or RIGHT also yields zero.
        /// </summary>
        public Vector2 GetStick(PlayerIndex? player, Stick stick)
        {
            if (!player.HasValue)
            {
                return Vector2.Zero;
            }
            switch (stick)
            {
                case Stick.LEFT:
                    return CurrentGamePadStates[(int)player.Value].ThumbSticks.Left;
                case Stick.RIGHT:
                    return CurrentGamePadStates[(int)player.Value].ThumbSticks.Right;
                default:
                    return Vector2.Zero;
            }
        }

        protected Vector2 GetStickLast(PlayerIndex? player, Stick stick)
        {
            if (!player.HasValue)
            {
                return Vector2.Zero;
            }
            switch (stick)
            {
                case Stick.LEFT:
                    return LastGamePadStates[(int)player.Value].ThumbSticks.Left;
                case Stick.RIGHT:
                    return LastGamePadStates[(int)player.Value].ThumbSticks.Right;
                default:
                    return Vector2.Zero;
            }
        }

        /// <summary>
        /// Returns the direction held this frame from the sector of the stick or from the face and
        /// d-pad buttons, or null when neither gives one. A is read as up, B as down, and Right and
        /// Left as sideways.
        /// </summary>
        protected Direction? GetDirection(PlayerIndex? controllingPlayer, Stick stick)
        {
            Direction? dir = null;

            float value = GetStickAngle(controllingPlayer, stick);
            // Each sector spans π/4 around a compass point. For example, an angle of 1.0 rad gives
            // round(1.27) = 1, which is NE. An angle near 2π rounds to 8, which is folded back to
            // 0 (N) on the next line.
            int cmpval = (int)Math.Round(value / (Math.PI / 4));
            if (cmpval == 8)
                cmpval = 0;

            //kind of cheezy. Only applies to gamepad controls.
            if (controllingPlayer.HasValue)
            {
                // When a player is given and the stick is shorter than 0.2, cmpval becomes
                // -1, so no stick sector matches and only buttons can give a direction.
                if (GetStick(controllingPlayer, stick).Length() < 0.2f)
                    cmpval = -1;
            }

            PlayerIndex pi;
            // The diagonals are tested before the single directions. Because of this, holding A
            // with Right yields NE rather than N, so the chain must keep this order.
            if ((IsButtonPress(Buttons.A, controllingPlayer, out pi) && IsButtonPress(Buttons.DPadRight, controllingPlayer, out pi)) || cmpval == 1)
            {
                dir = Direction.NE;
            }
            else if ((IsButtonPress(Buttons.B, controllingPlayer, out pi) && IsButtonPress(Buttons.DPadRight, controllingPlayer, out pi)) || cmpval == 3)
            {
                dir = Direction.SE;
            }
            else if ((IsButtonPress(Buttons.B, controllingPlayer, out pi) && IsButtonPress(Buttons.DPadLeft, controllingPlayer, out pi)) || cmpval == 5)
            {
                dir = Direction.SW;
            }
            else if ((IsButtonPress(Buttons.A, controllingPlayer, out pi) && IsButtonPress(Buttons.DPadLeft, controllingPlayer, out pi)) || cmpval == 7)
            {
                dir = Direction.NW;
            }
            else if (IsButtonPress(Buttons.A, controllingPlayer, out pi) || cmpval == 0)
            {
                dir = Direction.N;
            }
            else if (IsButtonPress(Buttons.DPadRight, controllingPlayer, out pi) || cmpval == 2)
            {
                dir = Direction.E;
            }
            else if (IsButtonPress(Buttons.B, controllingPlayer, out pi) || cmpval == 4)
            {
                dir = Direction.S;
            }
            else if (IsButtonPress(Buttons.DPadLeft, controllingPlayer, out pi) || cmpval == 6)
            {
                dir = Direction.W;
            }
            return dir;
        }

        /// <summary>
        /// Like GetDirection, but it reports a direction only on the frame it begins. For the
        /// stick, that means entering a new sector; for buttons, it means a fresh press.
        /// </summary>
        protected Direction? GetNewDirection(PlayerIndex? controllingPlayer, Stick stick)
        {
            Vector2 stickVector = GetStick(controllingPlayer, stick);
            Vector2 lastStickVector = GetStickLast(controllingPlayer, stick);
            Direction? dir = null;

            float value = GetStickAngle(controllingPlayer, stick);
            float valuelast = GetStickAngleLast(controllingPlayer, stick);
            // The current and previous stick angles are rounded to sectors the same way. A stick
            // shorter than 0.2 is marked -1 on either frame, so moving out of the centre into a
            // sector counts as a change.
            int cmpval = (int)Math.Round(value / (Math.PI / 4));
            if (cmpval == 8)
                cmpval = 0;
            if (stickVector.Length() < 0.2f)
                cmpval = -1;

            int cmpvallast = (int)Math.Round(valuelast / (Math.PI / 4));
            if (cmpvallast == 8)
                cmpvallast = 0;
            if (lastStickVector.Length() < 0.2f)
                cmpvallast = -1;

            PlayerIndex pi;
            // For a button diagonal, both buttons must go down on the same frame. For the stick, a
            // diagonal fires when the sector differs from last frame's. Holding the stick at NE
            // for several frames fires only on the first.
            if ((IsNewButtonPress(Buttons.A, controllingPlayer, out pi) && IsNewButtonPress(Buttons.DPadRight, controllingPlayer, out pi)) || (cmpval == 1 && cmpvallast != cmpval))
            {
                dir = Direction.NE;
            }
            else if ((IsNewButtonPress(Buttons.B, controllingPlayer, out pi) && IsNewButtonPress(Buttons.DPadRight, controllingPlayer, out pi)) || (cmpval == 3 && cmpvallast != cmpval))
            {
                dir = Direction.SE;
            }
            else if ((IsNewButtonPress(Buttons.B, controllingPlayer, out pi) && IsNewButtonPress(Buttons.DPadLeft, controllingPlayer, out pi)) || (cmpval == 5 && cmpvallast != cmpval))
            {
                dir = Direction.SW;
            }
            else if ((IsNewButtonPress(Buttons.A, controllingPlayer, out pi) && IsNewButtonPress(Buttons.DPadLeft, controllingPlayer, out pi)) || (cmpval == 7 && cmpvallast != cmpval))
            {
                dir = Direction.NW;
            }
            else if (IsNewButtonPress(Buttons.A, controllingPlayer, out pi) || (cmpval == 0 && cmpvallast != cmpval))
            {
                dir = Direction.N;
            }
            else if (IsNewButtonPress(Buttons.DPadRight, controllingPlayer, out pi) || (cmpval == 2 && cmpvallast != cmpval))
            {
                dir = Direction.E;
            }
            else if (IsNewButtonPress(Buttons.B, controllingPlayer, out pi) || (cmpval == 4 && cmpvallast != cmpval))
            {
                dir = Direction.S;
            }
            else if (IsNewButtonPress(Buttons.DPadLeft, controllingPlayer, out pi) || (cmpval == 6 && cmpvallast != cmpval))
            {
                dir = Direction.W;
            }
            return dir;
        }



        #endregion

        #region Control Queries

        /// <summary>
        /// Returns true as soon as any part of the named pattern fires. It tries gamepad buttons
        /// first, then keys, then stick directions, then mouse buttons, and returns false if
        /// GetPattern finds no pattern for the name.
        /// </summary>
        public bool IsControl(PlayerIndex? controllingPlayer, String control)
        {
            Controls.ControlPattern pattern;
            if (Controls.GetPattern(control, out pattern))
            {
                foreach (Buttons button in pattern.gamePadButtons)
                {
                    PlayerIndex pi;
                    // With canHold set, every category uses its held test, so the action repeats
                    // each frame. Otherwise it uses the edge test, which fires once per press.
                    if (pattern.canHold)
                    {
                        if (IsButtonPress(button, controllingPlayer, out pi))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (IsNewButtonPress(button, controllingPlayer, out pi))
                        {
                            return true;
                        }

                    }
                }
                // Keys are read only for player one or for any player, so the keyboard maps to
                // player one in this code.
                if (controllingPlayer == PlayerIndex.One || !controllingPlayer.HasValue)
                {
                    foreach (Keys key in pattern.keyboardKeys)
                    {
                        PlayerIndex pi;
                        if (pattern.canHold)
                        {
                            if (IsKeyPress(key, controllingPlayer, out pi))
                            {
                                return true;
                            }
                        }
                        else
                        {
                            if (IsNewKeyPress(key, controllingPlayer, out pi))
                            {
                                return true;
                            }
                        }
                    }
                }
                // Each stick direction pairs a stick with a target Direction. It compares the
                // result of GetDirection or GetNewDirection for that stick against the target.
                foreach (Controls.StickDirection sd in pattern.stickDirections)
                {
                    if (pattern.canHold)
                    {
                        if (GetDirection(controllingPlayer, sd.stick) == sd.direction)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (GetNewDirection(controllingPlayer, sd.stick) == sd.direction)
                        {
                            return true;
                        }
                    }
                }
                // Mouse buttons are checked whatever the controlling player is, so a click can
                // satisfy any player's query.
                foreach (MouseButton mb in pattern.mouseButtons)
                {
                    if (pattern.canHold)
                    {
                        if (IsMouseClick(mb))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (IsNewMouseClick(mb))
                        {
                            return true;
                        }
                    }
                }
            }

            // This is also the result when the pattern exists but none of its inputs fired.
            return false;
        }

        /// <summary>
        /// Each wrapper below passes a fixed pattern name to IsControl. Renaming a pattern in
        /// Controls means changing the matching string here.
        /// </summary>
        public bool IsMenuSelect(PlayerIndex? controllingPlayer)
        {
            return IsControl(controllingPlayer, "MenuSelect");
        }

        public bool IsMenuCancel(PlayerIndex? controllingPlayer)
        {
            return IsControl(controllingPlayer, "MenuCancel");
        }

        public bool IsMenuUp(PlayerIndex? controllingPlayer)
        {
            return IsControl(controllingPlayer, "MenuUp");
        }

        public bool IsMenuDown(PlayerIndex? controllingPlayer)
        {
            return IsControl(controllingPlayer, "MenuDown");
        }

        public bool IsMenuLeft(PlayerIndex? controllingPlayer)
        {
            return IsControl(controllingPlayer, "MenuLeft");
        }

        public bool IsMenuRight(PlayerIndex? controllingPlayer)
        {
            return IsControl(controllingPlayer, "MenuRight");
        }

        public bool IsMenuCycleTeam(PlayerIndex? controllingPlayer)
        {
            return IsControl(controllingPlayer, "MenuCycleTeam");
        }

        public bool IsMenuAddAI(PlayerIndex? controllingPlayer)
        {
            return IsControl(controllingPlayer, "MenuAddAI");
        }

        /// <summary>
        /// Unlike the other actions, this one is hard-coded rather than looked up: a new press of
        /// Back or F1, for the given player or any player.
        /// </summary>
        public bool IsToggleFPS(PlayerIndex? controllingPlayer)
        {
            PlayerIndex pi;
            return (IsNewButtonPress(Buttons.Back, controllingPlayer, out pi) ||
                IsNewKeyPress(Keys.F1, controllingPlayer, out pi));
        }

        public bool IsPauseGame(PlayerIndex? controllingPlayer)
        {
            return IsControl(controllingPlayer, "PauseGame");
        }

        public bool IsMoveLeft(PlayerIndex? controllingPlayer)
        {
            return IsControl(controllingPlayer, "MoveLeft");
        }

        public bool IsMoveRight(PlayerIndex? controllingPlayer)
        {
            return IsControl(controllingPlayer, "MoveRight");
        }

        public bool IsMoveDown(PlayerIndex? controllingPlayer)
        {
            return IsControl(controllingPlayer, "MoveDown");
        }

        public bool IsJump(PlayerIndex? controllingPlayer)
        {
            return IsControl(controllingPlayer, "Jump");
        }

        public bool IsBlock(PlayerIndex? controllingPlayer)
        {
            return IsControl(controllingPlayer, "Block");
        }

        public bool IsAttack(PlayerIndex? controllingPlayer)
        {
            return IsControl(controllingPlayer, "Attack");
        }

        public bool IsAugment(PlayerIndex? controllingPlayer)
        {
            return IsControl(controllingPlayer, "Augment");
        }

        public bool IsJoinGame(PlayerIndex? controllingPlayer)
        {
            // The method name and the pattern name differ here. The lookup uses "MenuJoinGame", as
            // do the leave and start queries below.
            return IsControl(controllingPlayer, "MenuJoinGame");
        }

        public bool IsLeaveGame(PlayerIndex? controllingPlayer)
        {
            return IsControl(controllingPlayer, "MenuLeaveGame");
        }

        public bool IsStartGame(PlayerIndex? controllingPlayer)
        {
            return IsControl(controllingPlayer, "MenuStartGame");
        }

        /// <summary>
        /// Like the others, this follows whatever press-or-hold mode the "Ready" pattern sets
        /// through canHold.
        /// </summary>
        public bool IsReady(PlayerIndex? controllingPlayer)
        {
            return IsControl(controllingPlayer, "Ready");
        }

        #endregion
    }

}
