/*
 * Tracks one player's slot on the character selection screen: whether it is joined, which
 * character it shows, and whether it is ready or is setting up an AI in another slot. HandleInput
 * runs a small state machine over three flags (choosingCharacter, choosingAICharacter,
 * choosingAIDifficulty). A human first picks a character, then moves a cursor over the grid boxes
 * to recruit and set up an AI in another player's slot, or to reach the options box. Update
 * advances the idle animation and the arrow and pulse timers. DrawBg paints the tinted background,
 * the 3D portrait and the cursor, and DrawWidgets paints the chip, name, arrows, prompts and ready
 * marker. All instances share CharacterSelect.players and the CharacterSelect.selRect grid, and
 * one instance edits another slot through that list by box index.
 */
using System;
using System.Collections.Generic;
using Talmevik;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FarseerPhysics;
using SkinnedModel;
using Firebird.GameScreens;
using Firebird.GameScreens.SelectionParts;

namespace Firebird
{
    /// <summary>
    /// One instance per controller slot; PlayerIndex is used as this slot's index into both the
    /// shared players list and the grid's box list, so box n is paired with players[n].
    /// </summary>
    class PlayerSelection : PlayerTag
    {
        
        /// <summary>
        /// Reassigned from CharacterSelect.players in HandleInput and setPlayerRectangle, so a list
        /// that has been replaced is picked up before it is indexed.
        /// </summary>
        List<PlayerSelection> players = CharacterSelect.players;

        /// <summary>
        /// Options box geometry; DrawBg treats options.X as the horizontal centre, so with width
        /// 150 the cursor's left edge is ScreenWidth/2 - 75.
        /// </summary>
        int optionsX = Game1.ScreenWidth/2;
        int optionsY = 50;
        int optionsWidth = 150;
        int optionsHeight = 75;

        /// <summary>
        /// Panel size used by drawLocation to place each player's panel in a screen corner.
        /// </summary>
        Rectangle selectionRect = new Rectangle(0, 0, 597, 444);

        /// <summary>
        /// When set, the constructor adds this instance to the shared list and HandleInput forces
        /// the slot active and reads input with a null player index.
        /// </summary>
        bool isNetworked;

        /// <summary>
        /// Box grid shared by all players; indices 0 to 3 are player boxes and index 4 is handled
        /// as the options box.
        /// </summary>
        CharacterSelectRectangleGrid charRectList;

        public PlayerIndex PlayerIndex { get; private set; }

        bool mIsActive;

        public bool displayOptions;

        public Rectangle options;

        /// <summary>
        /// Box of this player's own slot, equal to (int)PlayerIndex after setPlayerRectangle;
        /// selectedRectangle is where the cursor currently sits.
        /// </summary>
        int ownBoxIndex;

        /// <summary>
        /// Count of player boxes; a cursor index at or above this value is not a player box.
        /// </summary>
        int characterRectangles;

        Rectangle myRect;

        /// <summary>
        /// Cursor position in the grid, reset to the own box by setPlayerRectangle; while setting
        /// up an AI it is also the index of the target in players.
        /// </summary>
        int selectedRectangle;

        /// <summary>
        /// Movement rules in HandleInput treat 0 and 1 as the top row and 2 and 3 as the bottom
        /// row, matching drawLocation, which puts One and Two at the top.
        /// </summary>
        int firstCharRect;
        int secondCharRect;
        int thirdCharRect;
        int fourthCharRect;
        /// <summary>
        /// Reached only by pressing up from the top row, and left again by pressing down, which
        /// returns to box 0.
        /// </summary>
        int optionsRect;

        SpriteFont characterNameFont;

        /// <summary>
        /// Any assignment, even of the current value, calls setPlayerRectangle and so snaps the
        /// cursor back to this player's own box; assigning false also clears the used flag on the
        /// own box.
        /// </summary>
        public bool isActive
        {
            get { return mIsActive; }
            set
            {
                mIsActive = value;
                if (!isActive)
                {
                    // charRectList must already be assigned (LoadContent does this) before the
                    // setter runs, or this lookup fails.
                    charRectList.cBox[ownBoxIndex].isUsed = false;
                }
                setPlayerRectangle();
            }
        }


        /// <summary>
        /// Starts true, so a newly built slot begins in the character choosing phase.
        /// </summary>
        bool choosingCharacter = true;

        /// <summary>
        /// Ready only when none of the three choosing flags is set, or at once for an AI slot; e.g.
        /// choosingCharacter false but choosingAIDifficulty true gives not ready for a human. The
        /// setter touches only choosingCharacter: assigning true clears it and leaves the AI flags
        /// alone.
        /// </summary>
        public bool isReady
        {
            get { return !(choosingCharacter || choosingAICharacter || choosingAIDifficulty) || isAI; }
            set { choosingCharacter = !value; }
        }

        public bool isAI;

        /// <summary>
        /// Empty until the first selection; DrawBg maps empty to the Random background, and
        /// UpdateAnimator compares against it to skip reloading the same model.
        /// </summary>
        public string SelectedCharacterName = "";

        
        /// <summary>
        /// Milliseconds that the highlighted arrow stays on after the selection or difficulty
        /// changes.
        /// </summary>
        const int SHOW_ARROW_TIME              = 300;
        
        /// <summary>
        /// Character index in the range 0 to 4 with wrap-around; 4 is Random, which the lock checks
        /// skip.
        /// </summary>
        int selectedCharacter;

        bool choosingAICharacter = false;
        bool choosingAIDifficulty = false;

        /// <summary>
        /// Copied into rectCursor's size by the constructor; DrawBg offsets the cursor by 10 pixels
        /// up and left of the box corner.
        /// </summary>
        public int cursorWidth = 629;

        public int cursorHeight = 479;

        /// <summary>
        /// Size of the offscreen portrait target and of the render camera.
        /// </summary>
        int meshRenderWidth { get { return 512; } }
        int meshRenderHeight { get { return 512; } }

        /// <summary>
        /// Static textures are shared by every instance and reassigned by each LoadContent call.
        /// </summary>
        static Texture2D playerCursor;
        static Texture2D[] playerChips;
        static Texture2D[] charBackgrounds;
        static Texture2D leftArrow;
        static Texture2D rightArrow;
        static Texture2D readinessIndicator;
        static Texture2D charLocked;

        static Texture2D leftCharArrow;
        static Texture2D rightCharArrow;

        static Texture2D leftCharArrowSel;
        static Texture2D rightCharArrowSel;

        /// <summary>
        /// Created next to renderTarget and disposed with it when LoadContent runs again.
        /// </summary>
        Texture2D meshRender;

        RenderTarget2D renderTarget;

        /// <summary>
        /// Null while Random is selected; Update then skips animation and RenderCharacter passes
        /// null skin transforms.
        /// </summary>
        AnimationPlayer animationPlayer;
        /// <summary>
        /// Static, so each constructed slot replaces the camera used by all slots.
        /// </summary>
        static CameraManager renderCamera;

        /// <summary>
        /// Corner placement with a 30 pixel side margin and 25 pixel top margin; e.g.
        /// PlayerIndex.Four gives X = ScreenWidth - 30 - 597 and Y = ScreenHeight - 30 - 444. Any
        /// other index leaves the point at the origin.
        /// </summary>
        public Rectangle drawLocation
        {
            get {
                Point point = Point.Zero; 
                switch (this.PlayerIndex)
                {
                    case PlayerIndex.One:
                        point = new Point(30, 25);
                        break;
                    case PlayerIndex.Three:
                        point = new Point(30, Game1.ScreenHeight - 30 - selectionRect.Height);
                        break;
                    case PlayerIndex.Two:
                        point = new Point(Game1.ScreenWidth - 30 - selectionRect.Width, 25);
                        break;
                    case PlayerIndex.Four:
                        point = new Point(Game1.ScreenWidth - 30 - selectionRect.Width, Game1.ScreenHeight - 30 - selectionRect.Height);
                        break;
                }
                return new Rectangle(point.X, point.Y, selectionRect.Width, selectionRect.Height);
            }
        }

        /// <summary>
        /// Centre of drawLocation, e.g. PlayerIndex.One gives (30 + 298, 25 + 222) = (328, 247)
        /// with integer halving.
        /// </summary>
        public Vector2 meshRenderPosition { get { 
            return new Vector2(drawLocation.Center.X, drawLocation.Center.Y); 
        } }

        public int cPosition;
        /// <summary>
        /// Counts down in Update; DrawWidgets shows the highlighted arrow on the side named by
        /// drawArrowRight while it is above zero.
        /// </summary>
        private TimeSpan ArrowDrawTimer;
        private bool drawArrowRight;

        /// <summary>
        /// Passed to CharacterManager.TeamColor to tint this slot's background in DrawBg.
        /// </summary>
        public byte teamNum;     

        /// <summary>
        /// selection box including an area to select ready / not ready
        /// </summary>
        public Rectangle rectCursor;

        public bool isSettingAI = false;

        public PlayerSelection AIPlayerBox;
        /// <summary>
        /// Clamped by changeDifficulty to the range 1 to 3; the constructor sets it to 2 again.
        /// </summary>
        public int AIdifficulty = 2;

        /// <summary>
        /// Lock flag per character index; while Game1.IsTrialMode is set, indices 2 and 3 cannot be
        /// confirmed and DrawWidgets shows the locked overlay for them. Index 4 is excluded from
        /// both checks.
        /// </summary>
        public static bool[] locked = new bool[]{false, false, true, true, false};

        /// <summary>
        /// Fills in the fields, loads content and grid, then sets the arrow timer; networked slots
        /// are appended to the shared list first, so their list position follows construction
        /// order.
        /// </summary>
        public PlayerSelection(PlayerIndex controllingPlayer, bool isNetworked)
        {

            if (isNetworked)
            {
                CharacterSelect.players.Add(this);
            }
            

            this.isAI = false;
            this.PlayerIndex = controllingPlayer;
            //the size of our options rectangle
            options.X = optionsX;
            options.Y = optionsY;
            options.Width = optionsWidth;
            options.Height = optionsHeight;
            //the size of our cursor
            rectCursor.Width = cursorWidth;
            rectCursor.Height = cursorHeight;
            //setting the default value of our dispaly ptions
            displayOptions = false;
            //these let us identify the rectangles that are joinable
            characterRectangles = 4;
            firstCharRect = 0;
            secondCharRect = 1;
            thirdCharRect = 2;
            fourthCharRect = 3;
            //this is for if the player moved themselves to the options box
            optionsRect = 4;
            AIdifficulty = 2;
            this.isNetworked = isNetworked;
            LoadContent();
            LoadContent();
            // A negative timer means neither arrow is highlighted until the first left or right
            // press.
            ArrowDrawTimer = TimeSpan.FromMilliseconds(-1);
            drawArrowRight = true;
        }

        System.TimeSpan timeToPulseSelectionRect = TimeSpan.Zero;

        /// <summary>
        /// Starts the pulse of the selection rectangle.
        /// </summary>
        private void ActivateSelectionRectangle()
        {
            timeToPulseSelectionRect = TimeSpan.FromSeconds(0.25);
        }

        /// <summary>
        /// Sine offset between -10 and 10; DrawBg inflates the cursor by this plus 10, so each side
        /// grows by 0 to 20 pixels and back.
        /// </summary>
        float selectionRectPulse;

        /// <summary>
        /// Loads the shared textures and font, builds an animation player per character, recreates
        /// the portrait texture and render target, sets the static camera and takes the grid from
        /// CharacterSelect.selRect.
        /// </summary>
        private void LoadContent()
        {
            playerCursor = Game1.content.Load<Texture2D>("Menu/CharacterSelect/CursorRectangle");
            charBackgrounds = new Texture2D[5];
            charBackgrounds[0] = Game1.content.Load<Texture2D>("Menu/CharacterSelect/Nox/CharacterSelectionUI-PlayerColorsN");
            charBackgrounds[1] = Game1.content.Load<Texture2D>("Menu/CharacterSelect/Caleo/CharacterSelectionUI-PlayerColorsC");
            charBackgrounds[2] = Game1.content.Load<Texture2D>("Menu/CharacterSelect/Vitreus/CharacterSelectionUI-PlayerColorsV");
            charBackgrounds[3] = Game1.content.Load<Texture2D>("Menu/CharacterSelect/Tera/CharacterSelectionUI-PlayerColorsT");
            charBackgrounds[4] = Game1.content.Load<Texture2D>("Menu/CharacterSelect/Random/CharacterSelectionUI-PlayerColors");
            playerChips = new Texture2D[5];
            playerChips[0] = Game1.content.Load<Texture2D>("Menu/CharacterSelect/Chips/chip_1");
            playerChips[1] = Game1.content.Load<Texture2D>("Menu/CharacterSelect/Chips/chip_2");
            playerChips[2] = Game1.content.Load<Texture2D>("Menu/CharacterSelect/Chips/chip_3");
            playerChips[3] = Game1.content.Load<Texture2D>("Menu/CharacterSelect/Chips/chip_4");
            playerChips[4] = Game1.content.Load<Texture2D>("Menu/CharacterSelect/Chips/chip_ai");
            charLocked = Game1.content.Load<Texture2D>("Menu/CharacterSelect/CharLocked");
            leftArrow = Game1.content.Load<Texture2D>("Menu/Left");
            rightArrow = Game1.content.Load<Texture2D>("Menu/Right");

            readinessIndicator = Game1.content.Load<Texture2D>("Menu/CharacterSelect/ReadinessIndicator-Text");
            characterNameFont = Game1.content.Load<SpriteFont>("Menu/inGameFont");


            leftCharArrow = Game1.content.Load<Texture2D>("Menu/CharacterSelect/LeftArrow");
            rightCharArrow = Game1.content.Load<Texture2D>("Menu/CharacterSelect/RightArrow");
            leftCharArrowSel = Game1.content.Load<Texture2D>("Menu/CharacterSelect/LeftArrowSelected");
            rightCharArrowSel = Game1.content.Load<Texture2D>("Menu/CharacterSelect/RightArrowSelected");

            // Each pass replaces animationPlayer, so after the loop it belongs to the last
            // character whose model has skinning data; UpdateAnimator swaps it when a character is
            // picked.
            foreach (string s in CharacterManager.characterNames)
            {
                string path = "Game/Character/" + s + "/";
                // For a name such as Nox this loads Game/Character/Nox/mesh with
                // Game/Character/Nox/texture.
                SkinningData skinningData = Game1.graphics.GetModel(path + "mesh", path + "texture").skinningData;
                if (skinningData != null)
                {
                    animationPlayer = new AnimationPlayer(skinningData);
                    // Idle clip frame range and transition value are read from the config.
                    animationPlayer.CreateAnimation("idle", (int)Talmevik.Config.GetValue("AnimIdleStart"),
                                                            (int)Talmevik.Config.GetValue("AnimIdleEnd"),
                                                            Talmevik.Config.GetValue("AnimIdleTransition"));

                }
            }

            // A second load replaces the texture and target of the first
            if (renderTarget != null)
            {
                meshRender.Dispose();
                renderTarget.Dispose();
            }
            meshRender = new Texture2D(Game1.graphics.Device, meshRenderWidth, meshRenderHeight);
            // 16-bit depth buffer so the model depth-tests while rendered offscreen.
            renderTarget = new RenderTarget2D(Game1.graphics.Device, meshRenderWidth, meshRenderHeight, false, SurfaceFormat.Color, DepthFormat.Depth16);
            renderCamera = new CameraManager(meshRenderWidth, meshRenderHeight);

            // Orthographic volume 700 units tall and 700 times the display aspect ratio wide,
            // depth 0 to 2000, which holds the model that RenderCharacter places at z = 1000.
            renderCamera.Projection =
                Matrix.CreateOrthographic(Game1.graphics.Device.DisplayMode.AspectRatio * 700f, 700f, 0f, 2000f);
            // Camera at the origin looking down +Z with Y up, facing the model position used in
            // RenderCharacter.
            renderCamera.View = Matrix.CreateLookAt(new Vector3(0f, 0f, 0f), new Vector3(0, 0f, 1), Vector3.Up);
            // The grid must be assigned here before isActive or setPlayerRectangle index into
            // cBox.
            charRectList = CharacterSelect.selRect;
        }


        /// <summary>
        /// updates the scroll and defines how the individual system is operating
        /// </summary>
        /// <param name="input"></param>
        public void HandleInput(InputState input)
        {
            //defines our playerIndex
            Nullable<PlayerIndex> playerIndex = null;

            // Local play reads only this slot's controller; networked play leaves the index null
            // and sets isActive each call, which also resets the cursor to the own box.
            if (!isNetworked)
            {
                playerIndex = new Nullable<PlayerIndex>(PlayerIndex);
            }
            else
            {
                isActive = true;
            }

            players = CharacterSelect.players;
            //if the player's controller is not connected, they are no longer active. however, player 1 will always be defined as an active player
            if (isActive && !isNetworked && !(input.CurrentGamePadStates[(int)PlayerIndex]).IsConnected && PlayerIndex != PlayerIndex.One && !isAI)
            {
                isActive = false;
            }
            // Inactive slots only watch for a join press.
            if (!isActive)
            {
                // Joining resets the slot to a human choosing a character and snaps the cursor to
                // the own box.
                if (input.IsJoinGame(playerIndex))
                {
                    isActive = true;
                    isAI = false;
                    choosingCharacter = true;
                    setPlayerRectangle();
                    // The own box is marked used only if the shared list entry at this index is
                    // not an AI; otherwise the method falls through without marking it.
                    if (!players[(int)playerIndex].isAI)
                    {
                        charRectList.cBox[(int)playerIndex].isUsed = true;
                        return;
                    }
                }


            }
            else
            {
                // The team cycle press raises displayOptions in every active phase.
                if(input.IsMenuCycleTeam(playerIndex))
                {
                    displayOptions = true;
                }
                
                // First phase: the human browses characters in the own box.
                if (choosingCharacter)
                {
                    // Cancel here leaves the slot: the isActive setter frees the own box.
                    if (input.IsMenuCancel(playerIndex))
                    {
                        choosingCharacter = false;
                        isActive = false;
                        return;
                    }

                    if (input.IsMenuLeft(playerIndex))
                    {
                        selectedCharacter--;
                        drawArrowRight = false;
                        ArrowDrawTimer = TimeSpan.FromMilliseconds(SHOW_ARROW_TIME);
                    }
                    else if (input.IsMenuRight(playerIndex))
                    {
                        selectedCharacter++;
                        drawArrowRight = true;
                        ArrowDrawTimer = TimeSpan.FromMilliseconds(SHOW_ARROW_TIME);
                    }

                    // Wrap-around, e.g. right from 4 goes to 5 and wraps to 0, left from 0 goes to
                    // -1 and wraps to 4.
                    if (selectedCharacter > 4)
                    {
                        selectedCharacter = 0;
                    }
                    else if (selectedCharacter < 0)
                    {
                        selectedCharacter = 4;
                    }

                    // Runs every frame, but UpdateAnimator returns early when the name is
                    // unchanged, so the model is reloaded only when the choice changes; on the
                    // first frame the empty name makes it load Nox.
                    switch (selectedCharacter)
                    {
                        case 0:
                            UpdateAnimator("Nox");
                            SelectedCharacterName = "Nox";
                            break;
                        case 1:
                            UpdateAnimator("Caleo");
                            SelectedCharacterName = "Caleo";
                            break;
                        case 2:
                            UpdateAnimator("Vitreus");
                            SelectedCharacterName = "Vitreus";
                            break;
                        case 3:
                            UpdateAnimator("Tera");
                            SelectedCharacterName = "Tera";
                            break;
                        case 4:

                            UpdateAnimator("Random");
                            SelectedCharacterName = "Random";
                            break;
                    }

                    // Confirm is accepted for Random, for an unlocked character, or outside trial
                    // mode; e.g. index 2 in trial mode is ignored.
                    if (input.IsMenuSelect(playerIndex))
                    {
                        if (selectedCharacter == 4 || !locked[selectedCharacter] || !Game1.IsTrialMode)
                        {
                            choosingCharacter = false;
                            // Stops the previous character cue so repeated confirmations do not
                            // overlap, then plays two cues when no wait voice is playing; only the
                            // second cue is kept in currentVoice.
                            if (currentVoice != null)
                            {
                                currentVoice.Stop(AudioStopOptions.AsAuthored);
                            }
                            if (!MusicManager.WaitVoicePlaying)
                            {
                                MusicManager.PlayVoice("Select_" + SelectedCharacterName, true);
                                currentVoice = MusicManager.PlayVoice(SelectedCharacterName + "_Select", true);
                            }
                        }
                    }
                }
                else if (!choosingCharacter && !choosingAICharacter && !choosingAIDifficulty)
                {
                    if (input.IsMenuLeft(playerIndex))
                    {
                        
                            // Left moves only from boxes 1 to 3; Right moves only from boxes 0 to
                            // 2, so neither acts on the options box.
                            if (selectedRectangle > firstCharRect && selectedRectangle < characterRectangles )
                            {
                                selectedRectangle = charRectList.MoveLeft(selectedRectangle);
                            }
                        
                    }
                    if (input.IsMenuRight(playerIndex))
                    {
                        if (selectedRectangle < fourthCharRect)
                        {
                            selectedRectangle = charRectList.MoveRight(selectedRectangle);
                        }
                    }
                    // Up moves the bottom row (2, 3) to the top row and sends the top row (0, 1)
                    // to the options box.
                    if (input.IsMenuUp(playerIndex))
                    {
                        if (selectedRectangle > secondCharRect && selectedRectangle < characterRectangles)
                        {
                            selectedRectangle = charRectList.MoveUp(selectedRectangle);
                        }
                        else if (selectedRectangle <= secondCharRect)
                        {
                            selectedRectangle = charRectList.MoveAnywhere(selectedRectangle, optionsRect);
                        }
                    }
                    // Down moves the top row to the bottom row and sends the options box to box 0.
                    if (input.IsMenuDown(playerIndex))
                    {
                        if (selectedRectangle < thirdCharRect)
                        {
                            selectedRectangle = charRectList.MoveDown(selectedRectangle);
                        }
                        else if (selectedRectangle == optionsRect)
                        {
                            selectedRectangle = charRectList.MoveAnywhere(selectedRectangle, firstCharRect);
                        }
                    }
                    // Selecting the own box returns to character choosing.
                    if (input.IsMenuSelect(playerIndex) && selectedRectangle == ownBoxIndex)
                    {
                        choosingCharacter = true;
                        return;
                    }
                    else if (input.IsMenuSelect(playerIndex) && selectedRectangle != ownBoxIndex && selectedRectangle != optionsRect )
                    {
                        choosingAICharacter = true;
                        players[selectedRectangle].isAI = true;
                        players[selectedRectangle].isActive = true;

                    }
                    // The options box opens with either a select press or a new left mouse click
                    // while the cursor is on it.
                    if (input.IsMenuSelect(playerIndex) || input.IsNewMouseClick(MouseButton.LEFT))
                    {
                        if (selectedRectangle == optionsRect)
                        {
                            displayOptions = true;
                        }
                    }

                    // Clears the used flag on the box under the cursor, then the isActive setter
                    // clears the own box and resets the cursor.
                    if (input.IsMenuCancel(playerIndex) && isActive)
                    {
                        charRectList.cBox[selectedRectangle].isUsed = false;
                        isActive = false;
                    }

                }
                else if (choosingAICharacter || choosingAIDifficulty)
                {
                    // Cancel reverts the target to an inactive human; deactivating it first makes
                    // its setter free its own box.
                    if (input.IsMenuCancel(playerIndex))
                    {
                        choosingAICharacter = false;
                        choosingAIDifficulty = false;
                        players[selectedRectangle].isActive = false;
                        players[selectedRectangle].isAI = false;
                        return;
                    }
                    else
                    {
                        if (choosingAICharacter)
                        {
                            // Changes go to the target instance, so its name, model and arrows
                            // update in its own panel.
                            if (input.IsMenuLeft(playerIndex))
                            {
                                players[selectedRectangle].changeCharacter(false);
                            }
                            else if (input.IsMenuRight(playerIndex))
                            {
                                players[selectedRectangle].changeCharacter(true);
                            }

                            if (input.IsMenuSelect(playerIndex))
                            {
                                // Same lock rule as the human confirm, applied to the target's
                                // character index.
                                if (players[selectedRectangle].selectedCharacter == 4 || !locked[players[selectedRectangle].selectedCharacter] || !Game1.IsTrialMode)
                                {
                                    choosingAICharacter = false;
                                    choosingAIDifficulty = true;
                                }
                            }
                        }
                        else if (choosingAIDifficulty)
                        {
                            if (input.IsMenuLeft(playerIndex))
                            {
                                players[selectedRectangle].changeDifficulty(false);
                            }
                            else if (input.IsMenuRight(playerIndex))
                            {
                                players[selectedRectangle].changeDifficulty(true);
                            }

                            // Confirming difficulty returns this player to grid navigation with
                            // all flags clear, so isReady becomes true; the AI target is already
                            // ready because isAI is set.
                            if (input.IsMenuSelect(playerIndex))
                            {
                                players[selectedRectangle].isActive = true;
                                choosingAIDifficulty = false;
                            }
                        }
                    }
                }

                // Local human players can leave from any active phase; AI slots and networked
                // slots ignore this.
                if (!isNetworked && input.IsLeaveGame(playerIndex) && !isAI)
                {
                    isActive = false;
                }
            }
        }


        /// <summary>
        /// assigns a rectangle for the player to start at
        /// </summary>
        public void setPlayerRectangle()
        {
            // Resets both the cursor and the own box to this slot's index, then copies that box's
            // position into myRect, which later draws use as the panel origin.
            players = CharacterSelect.players;
            selectedRectangle = (int)PlayerIndex;
            ownBoxIndex = (int)PlayerIndex;
            //makes the selection tile the x and y coordinate of our selection rectangle
            try
            {
                myRect.X = charRectList.cBox[selectedRectangle].rect.X;
                myRect.Y = charRectList.cBox[selectedRectangle].rect.Y;
            }
            catch (Exception)
            {
                charRectList = CharacterSelect.selRect;
                myRect.X = charRectList.cBox[selectedRectangle].rect.X;
                myRect.Y = charRectList.cBox[selectedRectangle].rect.Y;
            }
        }

        /// <summary>
        /// changes the character the player wants to select
        /// </summary>
        /// <param name="up">true if they go up, false if they go down</param>
        public void changeCharacter(bool up)
        {
            // Same wrap rule as HandleInput, e.g. up from 4 gives 0 and down from 0 gives 4;
            // called on an AI target by another player's input.
            if (up)
            {
                selectedCharacter++;

                if (selectedCharacter > 4)
                {
                    selectedCharacter = 0;
                }
            }
            else
            {
                selectedCharacter--;
                if (selectedCharacter < 0)
                {
                    selectedCharacter = 4;
                }
            }
            // Highlights the arrow on the side of the change for SHOW_ARROW_TIME milliseconds.
            drawArrowRight = up;
            ArrowDrawTimer = TimeSpan.FromMilliseconds(SHOW_ARROW_TIME);
            switch (selectedCharacter)
            {
                case 0:
                    UpdateAnimator("Nox");
                    SelectedCharacterName = "Nox";
                    break;
                case 1:
                    UpdateAnimator("Caleo");
                    SelectedCharacterName = "Caleo";
                    break;
                case 2:
                    UpdateAnimator("Vitreus");
                    SelectedCharacterName = "Vitreus";
                    break;
                case 3:
                    UpdateAnimator("Tera");
                    SelectedCharacterName = "Tera";
                    break;
                case 4:
                    UpdateAnimator("Random");
                    SelectedCharacterName = "Random";
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// changes the AI's difficulty
        /// </summary>
        /// <param name="up">true if it increases, false if it decreases</param>
        public void changeDifficulty(bool up)
        {
            if (up)
            {
                AIdifficulty++;
            }
            else
            {
                AIdifficulty--;
            }

            // Keeps difficulty between 1 and 3, e.g. up from 3 gives 4, which clamps back to 3.
            AIdifficulty = (int)MathHelper.Clamp((float)AIdifficulty, 1, 3);

            drawArrowRight = up;
            ArrowDrawTimer = TimeSpan.FromMilliseconds(SHOW_ARROW_TIME);
        }

        public void Update(GameTime gameTime)
        {
            // The idle clip advances only while the slot is active and a model with skinning data
            // is loaded.
            if (isActive && animationPlayer != null)
            {
                animationPlayer.Update(gameTime.ElapsedGameTime, Matrix.Identity);
            }

            // Timers keep decreasing past zero; only their sign is tested when drawing.
            ArrowDrawTimer -= gameTime.ElapsedGameTime;

            // sin(2t) repeats about every 3.14 seconds, and the amplitude is 10 pixels.
            selectionRectPulse = (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 2) * 10.0f;

            timeToPulseSelectionRect -= gameTime.ElapsedGameTime;
        }

        /// <summary>
        /// Draws the background of the character selection box. It'll draw the selected player's character background art and it'll draw their player selection cursor.
        /// </summary>
        /// <param name="spriteBatch">The instance of the spritebatch.</param>
        public void DrawBg(SpriteBatch spriteBatch)
        {
            // Inactive slots draw nothing.
            if (isActive)
            {
                Texture2D background = null;
                // Names other than the four characters, including Random and empty, use background
                // index 4.
                switch (SelectedCharacterName)
                {
                    case "Nox":
                        background = charBackgrounds[0];
                        break;
                    case "Caleo":
                        background = charBackgrounds[1];
                        break;
                    case "Vitreus":
                        background = charBackgrounds[2];
                        break;
                    case "Tera":
                        background = charBackgrounds[3];
                        break;
                    default:
                        background = charBackgrounds[4];
                        break;
                }

                // The cursor follows the box under selectedRectangle, which can be another
                // player's box or the options box.
                rectCursor.X = charRectList.cBox[selectedRectangle].rect.X;
                rectCursor.Y = charRectList.cBox[selectedRectangle].rect.Y;

                // The background fills the own box at myRect with the team tint, at layer depth
                // 0.5.
                spriteBatch.Draw(background,
                    new Rectangle(myRect.X, myRect.Y, charRectList.cBox[ownBoxIndex].rect.Width, charRectList.cBox[ownBoxIndex].rect.Height),
                    null, CharacterManager.TeamColor(teamNum), 0f, Vector2.Zero, SpriteEffects.None, 0.5f);

                if (isActive || isAI)
                {
                    // The portrait is rendered only for a real character, not for Random or an
                    // empty name.
                    if (SelectedCharacterName != "Random" && SelectedCharacterName != "")
                    {
                        this.RenderCharacter(new Viewport(0, 0, drawLocation.Width, drawLocation.Height), spriteBatch);
                    }
                }

                // Only human slots draw a cursor, coloured by player index.
                if (!isAI)
                {
                    Color color = CharacterManager.PlayerColor((int)PlayerIndex);

                    // On the options box the cursor is centred on options.X and options.Center.Y,
                    // e.g. Y = 87 - 37 = 50 for the default options rectangle.
                    Rectangle cursorRect = selectedRectangle != optionsRect ?
                        new Rectangle(rectCursor.X - 10, rectCursor.Y - 10, rectCursor.Width, rectCursor.Height) :
                        new Rectangle(options.X - options.Width / 2, options.Center.Y - options.Height / 2, options.Width, options.Height);

                    // The pulse applies only during grid navigation; while choosing, the cursor
                    // keeps its fixed size.
                    if (choosingCharacter == false && choosingAICharacter == false && choosingAIDifficulty == false)
                    {
                        cursorRect.Inflate((int)selectionRectPulse + 10, (int)selectionRectPulse + 10);
                    }

                    spriteBatch.Draw(playerCursor, cursorRect, null, color);
                }
            }
        }

        /// <summary>
        /// Draws the widgets for the character selection screen. The widgets are the player number chips, the 3d model character, the selection cursors, etc.
        /// </summary>
        /// <param name="spriteBatch">The instance of the game's spritebatch.</param>
        public void DrawWidgets(SpriteBatch spriteBatch)
        {
            // Everything below draws only for active slots.
            if (isActive)
            {
                // Draw the locked sign over the character if needed
                if (selectedCharacter != 4 && locked[selectedCharacter] && Game1.IsTrialMode)
                {
                    spriteBatch.Draw(charLocked,
                        new Rectangle(myRect.X, myRect.Y, charLocked.Width, charLocked.Height),
                        Color.White);
                }

                Texture2D chip = null;
                // Chip offset by slot: odd indices use the right column and indices above 1 the
                // bottom row; e.g. PlayerIndex.Four (3) gives X offset 445 + 34 = 479 and Y offset
                // 323 + 30 = 353 from its box corner.
                int chipOffsetX = ((int)PlayerIndex % 2 != 0 ? 445 : 0) + 34;
                int chipOffsetY = ((int)PlayerIndex > 1 ? 323 : 0) + 30;

                if (isAI == false)
                {
                    // Human slots show their numbered chip; AI slots show chip 4.
                    chip = playerChips[(int)PlayerIndex];
                }
                else
                {
                    chip = playerChips[4];
                }

                if (chip != null)
                {
                    spriteBatch.Draw(chip,
                        new Vector2(charRectList.cBox[(int)PlayerIndex].rect.X + chipOffsetX,
                            charRectList.cBox[(int)PlayerIndex].rect.Y + chipOffsetY),
                        Color.White);
                }

                // Centres the name in the slot's box at scale 0.7 by subtracting half its measured
                // width, 350 pixels below the box top.
                int offSet = charRectList.cBox[(int)PlayerIndex].rect.Width / 2 + charRectList.cBox[(int)PlayerIndex].rect.X - Game1.font.GetStringWidth(SelectedCharacterName, .7f) / 2;
                int y = charRectList.cBox[(int)PlayerIndex].rect.Y + 350;

                Game1.font.DrawString(spriteBatch, SelectedCharacterName, new Vector2(offSet, y), .7f, Talmevik.BitmapFont.Justification.LEFT, Color.White);

                if (choosingCharacter == true)
                {
                    //=========DRAW SELECTOR ARROWS=========
                    float leftSide = .1f;
                    float rightSide = .9f;
                    // Arrows sit at 10% and 90% of the own box width, centred on their own width
                    // and on the box's vertical middle.
                    int leftXPos = myRect.X + (int)((charRectList.cBox[ownBoxIndex].rect.Width * leftSide) - leftCharArrow.Width / 2);
                    int leftYPos = myRect.Y + (charRectList.cBox[ownBoxIndex].rect.Height / 2 - leftCharArrow.Height / 2);
                    int rightXPos = myRect.X + (int)((charRectList.cBox[ownBoxIndex].rect.Width * rightSide) - rightCharArrow.Width / 2);
                    int rightYPos = myRect.Y + (charRectList.cBox[ownBoxIndex].rect.Height / 2 - rightCharArrow.Height / 2);

                    // The left arrow is highlighted only after a left change whose timer has not
                    // run out; otherwise the plain arrow is drawn.
                    if (!drawArrowRight && ArrowDrawTimer > TimeSpan.Zero)
                    {
                        spriteBatch.Draw(
                            leftCharArrowSel,
                            new Rectangle(
                                leftXPos,
                                leftYPos,
                                leftCharArrowSel.Width,
                                leftCharArrowSel.Height)
                            , null, Color.White);
                    }
                    else
                    {
                        spriteBatch.Draw(
                            leftCharArrow,
                            new Rectangle(
                                leftXPos,
                                leftYPos,
                                leftCharArrow.Width,
                                leftCharArrow.Height)
                            , null, Color.White);
                    }

                    // Mirror of the left arrow test for right changes.
                    if (drawArrowRight && ArrowDrawTimer > TimeSpan.Zero)
                    {
                        spriteBatch.Draw(
                           rightCharArrowSel,
                           new Rectangle(
                               rightXPos,
                               rightYPos,
                               rightCharArrowSel.Width,
                               rightCharArrowSel.Height)
                           , null, Color.White);
                    }
                    else
                    {
                        spriteBatch.Draw(
                           rightCharArrow,
                           new Rectangle(
                               rightXPos,
                               rightYPos,
                               rightCharArrow.Width,
                               rightCharArrow.Height)
                           , null, Color.White);
                    }
                }

                // The AI prompts are drawn in the target slot's panel, using that instance's
                // myRect, not this player's.
                if (choosingAICharacter || choosingAIDifficulty)
                {
                    string prompt = "";
                    if (choosingAICharacter)
                    {
                        prompt = "Choose AI character";
                    }
                    else if (choosingAIDifficulty == true)
                    {
                        prompt = "Choose AI Difficulty";
                    }

                    Game1.font.DrawString(spriteBatch, prompt, new Vector2(players[selectedRectangle].myRect.X + 30, players[selectedRectangle].myRect.Y + 20), 0.35f, Talmevik.BitmapFont.Justification.LEFT, Color.White);
                }

                if (choosingAIDifficulty == true)
                {
                    // The difficulty line sits one line height of inGameFont below the prompt.
                    SpriteFont font = Game1.inGameFont;
                    string text = "Difficulty: " + players[selectedRectangle].AIdifficulty.ToString();
                    Game1.font.DrawString(spriteBatch, text, new Vector2(players[selectedRectangle].myRect.X + 30, players[selectedRectangle].myRect.Y + 20 + font.MeasureString(text).Y), 0.35f, Talmevik.BitmapFont.Justification.LEFT, Color.White);

                }

                // The ready marker is centred in the own box.
                if (isReady)
                {
                    int xPosition = myRect.X + (charRectList.cBox[ownBoxIndex].rect.Width / 2 - readinessIndicator.Width / 2);
                    int yPosition = myRect.Y + (charRectList.cBox[ownBoxIndex].rect.Height / 2 - readinessIndicator.Height / 2);
                    spriteBatch.Draw(readinessIndicator, new Rectangle(xPosition, yPosition, readinessIndicator.Width, readinessIndicator.Height), null, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0);
                }
            }
        }

        /// <summary>
        /// Updates the animator to play the selected character's animation cycle.
        /// </summary>
        /// <param name="selChar">The string name for the selected character.</param>
        public void UpdateAnimator(string selChar)
        {
            // Null, empty or unchanged names return at once, so repeated calls with the same name
            // keep the running animation.
            if (selChar == null || selChar == "" || selChar.Equals(SelectedCharacterName))
            {
                return;
            }
            // The name is stored before loading so the early-return check sees it on the next
            // call.
            SelectedCharacterName = selChar;
            // Random has no model, so the animator is dropped and RenderCharacter is skipped in
            // DrawBg.
            if (selChar.ToLower().Equals("random"))
            {
                animationPlayer = null;
                return;
            }
            string path = "Game/Character/" + selChar + "/";
            SkinningData skinningData = Game1.graphics.GetModel(path + "mesh").skinningData;
            // Without skinning data the current animationPlayer is left as it was.
            if (skinningData != null)
            {
                animationPlayer = new AnimationPlayer(skinningData);
                animationPlayer.CreateAnimation("idle", (int)Talmevik.Config.GetValue("AnimIdleStart"),
                                                        (int)Talmevik.Config.GetValue("AnimIdleEnd"),
                                                        Talmevik.Config.GetValue("AnimIdleTransition"));
                // The pose clip uses the same config value as start and end frame, read from a key
                // such as NoxanimPose for Nox.
                animationPlayer.CreateAnimation("pose", (int)Talmevik.Config.GetValue(SelectedCharacterName + "animPose"),
                                                        (int)Talmevik.Config.GetValue(SelectedCharacterName + "animPose"), .01f);
                // Only the idle clip is started, looping, at 0.6 speed.
                animationPlayer.StartClip("idle", true);
                animationPlayer.Speed = .6f;
            }
        }
        
        /// <summary>
        /// RenderCharacter method.
        /// Renders an instance of the character's model. Later, the render target piece is turned into a texture.
        /// Then, the resulting texture2d rendering of the model is drawn to the screen.
        /// </summary>
        /// <param name="viewport"></param>
        /// <param name="batch"></param>
        private void RenderCharacter(Viewport viewport, SpriteBatch batch)
        {
            if (SelectedCharacterName != null && SelectedCharacterName != "Random" && SelectedCharacterName.Length > 0)
            {
                // The model is drawn twice with the same position, rotation and skin, once before
                // and once after StopDeferredStartLighting, then FinalizePortrait works on the
                // render target.
                Game1.graphics.StartDrawingCharacters(new GameTime(TimeSpan.MinValue, TimeSpan.MinValue), renderCamera, renderTarget, viewport);
                // Placed at y = -760 and z = 1000 in front of the origin camera, turned half a
                // turn about the vertical axis and scaled by 3.
                Game1.graphics.DrawModel(Game1.graphics.GetModel("Game/Character/" + SelectedCharacterName + "/mesh"),
                    new Vector3(0f, -760f, 1000f),
                    Quaternion.CreateFromYawPitchRoll(MathHelper.Pi, 0f, 0f), 3f,
                    animationPlayer != null ? animationPlayer.GetSkinTransforms() : null);

                Game1.graphics.StopDeferredStartLighting();

                Game1.graphics.DrawModel(Game1.graphics.GetModel("Game/Character/" + SelectedCharacterName + "/mesh"),
                    new Vector3(0f, -760f, 1000f),
                        Quaternion.CreateFromYawPitchRoll(MathHelper.Pi, 0f, 0f), 3f,
                        animationPlayer != null ? animationPlayer.GetSkinTransforms() : null);

                Game1.graphics.FinalizePortrait(renderTarget);

                Game1.graphics.Device.Clear(Color.Black);

                // The viewport is reset before the sprite batch draws the portrait to the screen.
                IndependentResolutionRendering.Resolution.ResetViewport();


                // myRect takes the own box height, and the portrait is drawn as a square of that
                // height, 40 pixels down; e.g. a box 400 tall gives a 400 by 400 portrait at
                // (myRect.X, myRect.Y + 40).
                myRect.Height = charRectList.cBox[ownBoxIndex].rect.Height;
                Rectangle r = myRect;
                r.Width = r.Height;
                r.Y += 40;

                batch.Draw(renderTarget, r, null, Color.White);
            }
            
        }

        /// <summary>
        /// Cue of the last character confirmation voice, stopped before a new confirmation plays.
        /// </summary>
        Cue currentVoice;
    }
}
