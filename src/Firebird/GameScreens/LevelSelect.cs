/*
 * Runs the stage-picking step as its own screen. LevelSelector turns menu input into an index into
 * a LevelSelectRectangleGrid's rectList. Each frame the screen grows the tile at that index and
 * shrinks the others, and it passes the returned index to the background. On select, the screen
 * writes the index into the screen just below it in the manager's list, then exits. LoadContent
 * must run before HandleInput, Update or Draw, because those use selRect, player and cursor.
 */
namespace Firebird.GameScreens
{
    #region Using Statements
    using System;
    using System.Threading;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Media;
    using Talmevik;
    #endregion

    /// <summary>
    /// This screen represents the map selection part of the character select screen.
    /// The map selection screen is implemented as a separate screen which gets rendered
    /// over the character select screen upon request
    /// </summary>
    class LevelSelect : GameScreen
    {
        #region Fields

        protected Texture2D rectangleImageBorder;
        protected Firebird.GameScreens.SelectionParts.LevelSelectRectangleGrid selRect;
                
       private LevelSelector player;
       private Texture2D border;
       private Texture2D cursor;

       private CharSelectBackground bgImage;
        #endregion

        //Offset used to float the title up and down on the screen
        private float m_floatOffset = 0f;



        /// <summary>
        /// A constructor for this through which it floats into and out of view
        /// </summary>
        public LevelSelect()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.1);
                     
        }

        public override void LoadContent()
        {
            selRect = new Firebird.GameScreens.SelectionParts.LevelSelectRectangleGrid(100,100,3, 0, 0, 200, 200);
                        
            rectangleImageBorder = Game1.content.Load<Texture2D>(@"Menu\Level\selectRectangleHighlighted");
            // ControllingPlayer is nullable. PlayerIndex.Two gives 2, which loads
            // "InGameUI/arrow_2", and null falls back to 1.
            int ControllerNum = ControllingPlayer.HasValue ? (int)ControllingPlayer.Value + 1 : 1;
            cursor = Game1.content.Load<Texture2D>(@"InGameUI/arrow_" + ControllerNum);

            player = new LevelSelector(ControllingPlayer, this);

            border = Game1.content.Load<Texture2D>(@"Menu\Level\LevelSelectBorder");
            bgImage = new CharSelectBackground();          
        }


        public override void HandleInput(InputState input)
        {
            if (input.IsMenuSelect(player.player))
            {
                //checks to see if locked
                if (!Game1.IsTrialMode || !Firebird.GameScreens.SelectionParts.LevelSelectRectangleGrid.Lock[player.selectedRectangle])
                {
                    GameScreen[] gameScreens = Game1.screenManager.GetScreens();

                    // This assumes the screen is last in the list and its parent sits one slot
                    // before it. If the parent is neither type, nothing is stored but the screen
                    // still exits.
                    if (gameScreens[gameScreens.Length - 2] is CharacterSelect)
                    {
                        CharacterSelect charSelect = (CharacterSelect)gameScreens[gameScreens.Length - 2];
                        charSelect.MapNum = player.selectedRectangle;
                    }
                    else if (gameScreens[gameScreens.Length - 2] is OnlineMatchConfig)
                    {
                        OnlineMatchConfig matchConfig = (OnlineMatchConfig)gameScreens[gameScreens.Length - 2];
                        matchConfig.MapIndex = player.selectedRectangle;
                    }
                    ExitScreen();
                }
            }
            // HandleInput returns -1 on frames with no move key or on cancel, so SetLevel also
            // receives -1. This call still runs on the frame ExitScreen was requested.
            bgImage.SetLevel(player.HandleInput(input, selRect));
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            animateLevelRectangles();
            bgImage.Update(gameTime);
            // The title bobs up to 12 pixels each way, completing a cycle every 2π seconds of game
            // time.
            m_floatOffset = (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds) * 12;
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }


        
        protected void animateLevelRectangles()
        {
            // The selected tile grows 2 pixels in width and height and 0.05 in currentScale per
            // frame until currentScale reaches its scale. Going from 0 to 1.0 takes roughly 20
            // frames and adds about 40 pixels.
            if (selRect.rectList[player.selectedRectangle].currentScale < selRect.rectList[player.selectedRectangle].scale)
            {
                selRect.rectList[player.selectedRectangle].rect.Width += 2;
                selRect.rectList[player.selectedRectangle].rect.Height += 2;
                selRect.rectList[player.selectedRectangle].currentScale += 0.05f;
            }
            
            for(int i = 0; i < selRect.rectList.Count; i++){
                // Entries are compared by reference. Every other tile shrinks by the same steps
                // while its currentScale stays above zero, so tiles left behind ease back down.
                if (selRect.rectList[i] != selRect.rectList[player.selectedRectangle] && selRect.rectList[i].currentScale > 0.0f)
                {
                    selRect.rectList[i].rect.Width -= 2;
                    selRect.rectList[i].rect.Height -= 2;
                    selRect.rectList[i].currentScale -= 0.05f;
                }
            }
        }

        private void drawHighlightedBorder(SelectionRectangle value, Color screenAlpha)
        {
            float percentWidthChange = .15f;
            // The border is drawn 15% larger than the tile, with its texture center placed at the
            // tile's X,Y.
            ScreenManager.SpriteBatch.Draw(rectangleImageBorder, new Rectangle(value.rect.X, value.rect.Y, value.rect.Width + (int)(value.rect.Width * percentWidthChange),
                value.rect.Height + (int)(value.rect.Height * percentWidthChange)), null, screenAlpha, 0, new Vector2(rectangleImageBorder.Width / 2, rectangleImageBorder.Height / 2), SpriteEffects.None, 1);
            // With the origin at the cursor's bottom-center, the arrow's lower edge sits 90 pixels
            // above the tile, shifted 15 pixels right.
            ScreenManager.SpriteBatch.Draw(cursor, new Vector2(value.rect.X + 15, value.rect.Y - 90), null, screenAlpha, 0.0f, new Vector2(cursor.Width / 2, cursor.Height), 1.0f, SpriteEffects.None, 1.0f);
        }

        public override void Draw(GameTime gameTime)
        {
            Color fade = new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha);

            SpriteBatch sb = ScreenManager.SpriteBatch;
            
            //draw the background
            bgImage.Draw(this, fade);
            // The border is drawn with plain White, so it does not follow the transition fade the
            // rest of the screen uses.
            DrawStretchedBackground(border, Color.White);

            //draw the title
            Game1.font.DrawString(sb, "Stage Selection", new Vector2(Game1.ScreenWidth / 2, Game1.ScreenHeight * .10f + m_floatOffset), 1.0f, BitmapFont.Justification.CENTER, Color.White);

            //draw the grid
            drawHighlightedBorder(selRect.rectList[player.selectedRectangle], fade);
            // The background's icon textures serve as the grid's mapImages.
            selRect.Draw(sb, fade, bgImage.Icons);

            //draw the name of the selected stage
            Game1.font.DrawString(sb, selRect.rectList[player.selectedRectangle].name, new Vector2(Game1.ScreenWidth / 2, Game1.ScreenHeight * .80f), 1.0f, BitmapFont.Justification.CENTER, Color.White);

         }
    }

    class LevelSelector
    {
        private LevelSelect owner;
        public PlayerIndex? player { get; private set; }
        /// <summary>
        /// Index into the grid's rectList. HandleInput also copes with negative values, which the
        /// grid's move methods may return.
        /// </summary>
        public int selectedRectangle;

        public LevelSelector(PlayerIndex? player, LevelSelect owner)
        {
            this.player = player;
            this.owner = owner;
            this.selectedRectangle = 0;
        }

        public int HandleInput(InputState input , Firebird.GameScreens.SelectionParts.LevelSelectRectangleGrid selRect)
        {
            // The else-if chain applies only one action per frame, in the priority left, right,
            // up, down, cancel. Left and right are ignored while the index is negative.
            if (input.IsMenuLeft(player) && (selectedRectangle >= 0))
            {
                selectedRectangle = selRect.MoveLeft(selectedRectangle);
                return selectedRectangle;
            }

            else if (input.IsMenuRight(player) && selectedRectangle >= 0)
            {
                selectedRectangle = selRect.MoveRight(selectedRectangle);
                return selectedRectangle;
            }
            else if (input.IsMenuUp(player))
            {
                selectedRectangle = selRect.MoveUp(selectedRectangle);
                return selectedRectangle;
            }
            else if (input.IsMenuDown(player))
            {
                // A negative index maps back to a tile: -1 becomes 0 and -3 becomes 2. Otherwise
                // the grid decides the next index.
                selectedRectangle = selectedRectangle < 0?-(selectedRectangle + 1) : selRect.MoveDown(selectedRectangle);
                return selectedRectangle;
            }
            else if (input.IsMenuCancel(player))
            {
                // Cancel closes the screen without writing any choice to the parent.
                owner.ExitScreen();
                return -1;
            }    
            return -1;
        }
    }
}
