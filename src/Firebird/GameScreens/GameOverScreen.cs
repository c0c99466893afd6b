/*
 * Builds the end-of-match results screen. The constructor ranks the players by rounds won and
 * picks the winner, or flags a tie. It also collects the losing characters and works out the
 * layout. LoadContent creates the animated winner and loser figures. HandleInput marks players
 * ready, and Update exits once every player is ready, playing the victory or loss voice once. Draw
 * layers the background, figures, per-player stat columns, ready counter and the winner banner,
 * all faded by the transition alpha.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talmevik;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SkinnedModel;

namespace Firebird.GameScreens
{
    class GameOverScreen : GameScreen
    {
        // CONSTANTS
        private int meshRenderWidth { get { return 512; } }
        private int meshRenderHeight { get { return 512; } }
        /// <summary>
        /// Base size for the character figures: losers use it as is, while the winner's figure is
        /// scaled up from it in LoadContent.
        /// </summary>
        private Rectangle renderBounds = new Rectangle(0, 0, 480, 465);
        // member variables
        private Vector2[] places;
        private Vector2 resultsDataPosition;
        private Vector2 resultsDataScorePosition;

        private SpriteFont returnToCharacterSelect;
        private Texture2D placeholderCharacter, placeholderPlatform;
        private Texture2D gameOverBackground;
        private Texture2D border;
        private Texture2D frame;
        private SpriteFont inGameFont;

        /// <summary>
        /// Per-player stat text indexed by player slot; a null entry means that slot has no column,
        /// and each entry's lines are separated by '\n'.
        /// </summary>
        private string[] results;

        private List<Rectangle> characterRectangleList;
        private Rectangle platformRectangle;

        /// <summary>
        /// Per-player ranking state. Entries controlled by AI or the network start out ready, so
        /// only local humans must press to continue.
        /// </summary>
        private class PlayerInfo
        {
            public int roundsWon;
            public int place;
            public PlayerIndex playerNumber;
            public bool isReady;
            public bool isAI;
            public string characterTag;
            public PlayerInfo(int roundsWon, PlayerIndex player, bool isAI, string tag)
            {
                this.roundsWon = roundsWon;
                place = 0;
                playerNumber = player;
                this.isAI = isAI;
                isReady = isAI;
                characterTag = tag;
            }
            public void SetPlace(int place)
            {
                this.place = place;
            }
        }
        private List<Rectangle> resultsRectangle;

        private Rectangle rectBackgroundBorder;

        private int rectangleWidth;
        private int rectangleHeight;
        private int rectangleHorSpacing;
        private Vector2 rectanglePosition;

        /// <summary>
        /// Kept sorted by roundsWon, highest first, after the constructor runs; Draw and the voice
        /// lines rely on that order.
        /// </summary>
        private List<PlayerInfo> playerInfoList;
        private List<Texture2D> placeholderCharacterSpriteList;

        /// <summary>
        /// Only meaningful when tieGame is false.
        /// </summary>
        private PlayerIndex winner;
        private bool tieGame;

        private Texture2D greenCheck;

        private GameType gameType;

        //render target setup
        private static CameraManager renderCamera;
        private RenderTarget2D renderTarget;
        private AnimationPlayer animationPlayer;
        private Rectangle characterRect;
        private Rectangle loserRect1;
        private Rectangle loserRect2;
        private Rectangle loserRect3;


        //animations
        private List<string> loserTags;
        private List<AnimationPlayer> loserAnimations;
        private string winningCharacter;

        private CharacterDisplayGameOver winnerCharacterDisplay;
        private List<CharacterDisplayGameOver> loserCharacterDisplay;
        
        private bool playedVoice;

        /// <summary>
        /// winner is a player slot 0 to 3, or -1 for a tie. In TimeAttack it is replaced by the
        /// kill count comparison below.
        /// </summary>
        public GameOverScreen(int winner, string winningCharacter, int numPlayers, string[] results, GameType gameType)
        {
            this.winningCharacter = winningCharacter;
            loserCharacterDisplay = new List<CharacterDisplayGameOver>();
            TransitionOnTime = TimeSpan.FromSeconds(1.0);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            this.gameType = gameType;

            // Maps the slot number to PlayerIndex. Any value other than 0 to 3 or -1 leaves winner
            // at its default and tieGame false.
            if (winner != -1)
            {
                switch (winner)
                {
                    case 0:
                        this.winner = PlayerIndex.One;
                        break;
                    case 1:
                        this.winner = PlayerIndex.Two;
                        break;
                    case 2:
                        this.winner = PlayerIndex.Three;
                        break;
                    case 3:
                        this.winner = PlayerIndex.Four;
                        break;
                }
              
            }
            else {
                tieGame=true;
            }
            places = new Vector2[numPlayers];

            placeholderCharacterSpriteList = new List<Texture2D>();

            playerInfoList = new List<PlayerInfo>();

            loserTags = new List<string>();
            foreach (AbstractCharacter c in CharacterManager.characters)
            {
                // A character counts as AI for readiness if it is driven by either AIControl or
                // NetControl.
                playerInfoList.Add(new PlayerInfo(c.stats.roundsWon(), c.playerIndex, c.ControlMethod is AIControl || c.ControlMethod is NetControl, c.tag));
            }

            // Sorting must happen before Draw and Update, which read the list by position.
            SortPlaceWinners();

            // TimeAttack decides by kills, not rounds. For kills [2, 2, 1]: 2 beats 0, so the
            // first character wins and tie is cleared. The next 2 equals the max, which sets the
            // tie, and 1 changes nothing, so the result is a tie. For [0, 3], the 0 matches the
            // starting max and sets the tie, then 3 clears it and wins.
            if (gameType == GameType.TimeAttack)
            {
                int maxKills = 0;
                foreach (AbstractCharacter c in CharacterManager.characters)
                {
                    if (c.stats.kills == maxKills)
                        tieGame = true;
                    else if (c.stats.kills > maxKills)
                    {
                        tieGame = false;
                        maxKills = c.stats.kills;
                        this.winner = c.playerIndex;
                    }
                }
            }

            // In a tie every character is shown as a loser; otherwise it is everyone except the
            // winner.
            foreach (AbstractCharacter c in CharacterManager.characters)
            {
                if (tieGame || c.playerIndex != this.winner) {
                    loserTags.Add(c.tag);
                }
            }

            platformRectangle.Width = 1000;
            platformRectangle.Height = 350;

            // Centres the 1000 by 350 platform horizontally, with its vertical centre at 75% of
            // the screen height.
            platformRectangle.X = Game1.ScreenWidth / 2 - platformRectangle.Width / 2;
            float yCalcValue = .75f;
            platformRectangle.Y = (int)(Game1.ScreenHeight*yCalcValue) - platformRectangle.Height / 2;

            characterRectangleList = new List<Rectangle>();

            // Only slots with results get a rectangle, but X still comes from the slot index: slot
            // 2 sits at 350 + 700 = 1050 even if slot 1 was null.
            for (int i = 0; i < results.Length; i++)
            {
                if (results[i] != null)
                {
                    Rectangle newRect = new Rectangle();
                    newRect.Width = 200;
                    newRect.Height = 500;
                    newRect.X = 350 + 350 * i;
                    newRect.Y = 500;

                    characterRectangleList.Add(newRect);
                }
            }

            this.results = results;

            resultsRectangle = new List<Rectangle>();

            rectangleWidth = 325;
            rectangleHeight = 900;
            rectangleHorSpacing = 10;

            int maxNumPlayers = 4; // for now, we want rectangles to be spaced out like there were going to be four players regardless of true number
            int numExistingRectangles = 3;

            // Centres four 325-wide columns with three 10-pixel gaps: total 1330, so X =
            // ScreenWidth/2 - 650 - 15.
            rectanglePosition.X = Game1.ScreenWidth / 2 - rectangleWidth * maxNumPlayers / 2 - rectangleHorSpacing * numExistingRectangles/ 2;
            rectanglePosition.Y = Game1.ScreenHeight / 2 - rectangleHeight / 2; 

            rectBackgroundBorder = new Rectangle(0, 0, Game1.ScreenWidth, Game1.ScreenHeight);

            {
                float rectPortionX = .5f;
                float rectPortionY = .35f;
                // Labels sit halfway across the first column and 35% down it. Draw shifts them
                // right by 335 per player.
                resultsDataPosition = new Vector2(rectanglePosition.X + rectangleWidth * rectPortionX, rectanglePosition.Y + rectangleHeight * rectPortionY);
            }
            {
                float rectPortionX = .65f;
                float rectPortionY = .35f;
                // Values start 65% across the column at the same height as the labels.
                resultsDataScorePosition = new Vector2(rectanglePosition.X + rectangleWidth * rectPortionX, rectanglePosition.Y + rectangleHeight * rectPortionY);
            }

            for (int i = 0; i < numPlayers; i++)
            {
                // Each column starts 335 pixels (width plus gap) after the previous one.
                resultsRectangle.Add(new Rectangle((int)(rectanglePosition.X + (rectangleWidth + rectangleHorSpacing) * i), (int)rectanglePosition.Y, rectangleWidth, rectangleHeight));
            }

            loserAnimations = new List<AnimationPlayer>();
            
            loserRect1 = new Rectangle(Game1.ScreenWidth/3-(int)((renderBounds.Width*1.2))/2, Game1.ScreenHeight-(int)((renderBounds.Height*1.27)), renderBounds.Width, renderBounds.Height);
        }

        public override void LoadContent()
        {
            gameOverBackground = Game1.content.Load<Texture2D>("Menu/GameOverBackground");
            border = Game1.content.Load<Texture2D>("InGameUI/EndGame/MatchEndUI-Border");
            frame = Game1.content.Load<Texture2D>("InGameUI/EndGame/MatchEndUI-Frame");
            inGameFont = Game1.content.Load<SpriteFont>("Menu/inGameFont");

            placeholderCharacter = Game1.content.Load<Texture2D>(@"Testing\placeholderCharacter");
            placeholderPlatform = Game1.content.Load<Texture2D>(@"Testing\placeholderPlatform");

            returnToCharacterSelect = Game1.content.Load<SpriteFont>("Menu/inGameFont");

            greenCheck = Game1.content.Load<Texture2D>("Menu/greenCheck");

            // Loads numbered textures starting from 1, one per player.
            for (int i = 1; i < playerInfoList.Count + 1; i++)
            {
                placeholderCharacterSpriteList.Add(Game1.content.Load<Texture2D>(@"Testing\placeholderCharacter" + i));
            }
            float characterFractionOnPlatform = .4f;
            // Spots are chosen by player count. The first place is 40% across the platform, the
            // second at its left edge and the third flush with its right edge. For four or more
            // players the else branch places slot 3 at the origin.
            if (places.Length - 1 == 0)
            {
                places[0].X = platformRectangle.X + (int)(platformRectangle.Width * characterFractionOnPlatform);
                places[0].Y = platformRectangle.Y - placeholderCharacter.Height;
            }
            else if (places.Length - 1 == 1)
            {
                places[0].X = platformRectangle.X + (int)(platformRectangle.Width * characterFractionOnPlatform);
                places[0].Y = platformRectangle.Y - placeholderCharacter.Height;

                places[1].X = platformRectangle.X;
                places[1].Y = platformRectangle.Y - placeholderCharacter.Height;
            }
            else if (places.Length - 1 == 2)
            {
                places[0].X = platformRectangle.X + (int)(platformRectangle.Width * characterFractionOnPlatform);
                places[0].Y = platformRectangle.Y - placeholderCharacter.Height;

                places[1].X = platformRectangle.X;
                places[1].Y = platformRectangle.Y - placeholderCharacter.Height;

                places[2].X = platformRectangle.X + platformRectangle.Width - placeholderCharacter.Width;
                places[2].Y = platformRectangle.Y - placeholderCharacter.Height;
            }
            else
            {
                places[0].X = platformRectangle.X + (int)(platformRectangle.Width * characterFractionOnPlatform);
                places[0].Y = platformRectangle.Y - placeholderCharacter.Height;

                places[1].X = platformRectangle.X;
                places[1].Y = platformRectangle.Y - placeholderCharacter.Height;

                places[2].X = platformRectangle.X + platformRectangle.Width - placeholderCharacter.Width;
                places[2].Y = platformRectangle.Y - placeholderCharacter.Height;

                places[3].X = 0;
                places[3].Y = 0;
            }
            // Winner figure is 1.2 times renderBounds wide (576) and 1.3 times tall (604), centred
            // horizontally and raised by 1.27 times the height (590) from the bottom.
            winnerCharacterDisplay = new CharacterDisplayGameOver(winningCharacter, new Rectangle(Game1.ScreenWidth / 2 - (int)((renderBounds.Width * 1.2)) / 2,
                                                        Game1.ScreenHeight - (int)((renderBounds.Height * 1.27)), (int)(renderBounds.Width*1.2), (int)(renderBounds.Height*1.3)));
            int c = 0;
            foreach (string tag in loserTags)
            {
                // Losers use the unscaled 480 by 465 size, resting on the bottom edge. Each is
                // shifted 160 pixels (a third of the width) right of the previous one, starting 48
                // pixels left of centre.
                loserCharacterDisplay.Add(new CharacterDisplayGameOver(tag, new Rectangle(Game1.ScreenWidth / 2 - renderBounds.Width / 10 + renderBounds.Width/3 * c,
                                                        Game1.ScreenHeight - renderBounds.Height, renderBounds.Width, renderBounds.Height)));
                c++;
            }

        }

        /// <summary>
        /// Releases the figures created in LoadContent, so LoadContent must have run first.
        /// </summary>
        public override void UnloadContent()
        {
            winnerCharacterDisplay.UnloadContent();
            foreach (CharacterDisplayGameOver clDisplay in loserCharacterDisplay)
                clDisplay.UnloadContent();
        }

        /// <summary>
        /// Bubble sort, descending by roundsWon. Each pass pushes the next smallest to the end, so
        /// the scanned range shrinks by one per pass, and sorting stops after a pass with no swaps.
        /// The strict comparison keeps equal players in their original order. For [1, 3, 2]: pass
        /// one gives [3, 1, 2], then [3, 2, 1]; pass two swaps nothing and stops.
        /// </summary>
        private void SortPlaceWinners()
        {
            bool didSwap = true;
            int kThsLargest = 0;
            while (didSwap)
            {
                didSwap = false;

                kThsLargest++;
                for (int i = 0; i < playerInfoList.Count - kThsLargest; i++)
                {
                    if (playerInfoList[i].roundsWon < playerInfoList[i + 1].roundsWon)
                    {
                        PlayerInfo tempPlayerInfo = playerInfoList[i];

                        playerInfoList[i] = playerInfoList[i + 1];
                        playerInfoList[i + 1] = tempPlayerInfo;

                        didSwap = true;
                    }
                }
            }
        }
   
        public override void HandleInput(InputState input)
        {
            foreach (PlayerInfo player in playerInfoList)
            {
                // During a network session null is passed rather than the player's own index.
                // Readiness only ever turns on; nothing clears it.
                if (input.IsMenuSelect(NetworkManager.IsNetworkActive ? null : (PlayerIndex?)player.playerNumber))
                {
                    player.isReady = true;
                }
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The figures animate every frame, even while waiting for players.
            winnerCharacterDisplay.Update(gameTime);
            foreach (CharacterDisplayGameOver clDisplay in loserCharacterDisplay)
            {
                clDisplay.Update(gameTime);
            }
            // Once all entries are ready, an active in-game network session is ended before the
            // screen exits.
            if (NumPlayersReadyToTransition == playerInfoList.Count)
            {
                if (NetworkManager.IsNetworkActive && NetworkManager.IsInGame)
                {
                    NetworkManager.NetworkSession.EndGame();
                }
                ExitScreen();
            }

            // Plays voices only once, and only when this screen is visible and focused. The flag
            // is set before playing so no later frame repeats the voice.
            if (!playedVoice && !otherScreenHasFocus && !coveredByOtherScreen)
            {
                playedVoice = true;
                if (tieGame)
                {
                    // On a tie, only the top two entries in the sorted list get loss lines, which
                    // needs at least two players.
                    MusicManager.PlayVoice(playerInfoList[0].characterTag + "_Loss", true);
                    MusicManager.PlayVoice(playerInfoList[1].characterTag + "_Loss", true);
                }
                else
                {
                    PlayerInfo victor = playerInfoList.Find(p => p.playerNumber == winner);
                    MusicManager.PlayVoice(victor.characterTag + "_Victory", true);
                    // Only the first entry that is not the victor gets a loss line.
                    MusicManager.PlayVoice(playerInfoList.Find(p => p != victor).characterTag + "_Loss", true);

                }

            }
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Counts ready entries each time it is read; Update compares the total to the player
        /// count.
        /// </summary>
        private byte NumPlayersReadyToTransition
        {
            get
            {
                byte readyPlayers = 0;
                foreach (PlayerInfo player in playerInfoList)
                {
                    if (player.isReady)
                    {
                        readyPlayers++;
                    }
                }
                return readyPlayers;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            // Fading all three channels by TransitionAlpha darkens everything drawn with this
            // colour during transitions.
            Color color = new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha);

            // Background, border and frame each stretch over the whole screen, in that order.
            spriteBatch.Draw(gameOverBackground, rectBackgroundBorder, color);
            spriteBatch.Draw(border, rectBackgroundBorder, color);
            spriteBatch.Draw(frame, rectBackgroundBorder, color);

            // Losers are drawn first so the winner's figure ends up on top.
            foreach (CharacterDisplayGameOver clDisplay in loserCharacterDisplay) {
                clDisplay.Draw(gameTime, spriteBatch);
            }
            winnerCharacterDisplay.Draw(gameTime, spriteBatch);

            {
                for (int i = 0; i < playerInfoList.Count; i++)
                {
                    // Places are 1-based ranks taken from the sorted order, reassigned every
                    // frame.
                    playerInfoList[i].SetPlace(i + 1);

                    Vector2 continueTextPos = Vector2.Zero;
                    continueTextPos.X = 150;
                    continueTextPos.Y = Game1.ScreenHeight - 150;
                    Game1.font.DrawString(spriteBatch, "Press 'A' to continue.", continueTextPos, .4f, BitmapFont.Justification.LEFT, color);
                }


                // One column per non-null result. Four labels stacked 50 pixels apart sit left of
                // the values, which are raised by the measured height of the whole result string.
                for (int i = 0; i < results.Length; i++)
                {
                    if (results[i] != null)
                    {
                        Vector2 pos = Vector2.Zero;
                        Vector2 scale = new Vector2(.9f, 1);
                        float size = .4f;
                        pos.X = resultsDataPosition.X - inGameFont.MeasureString("Player").X * scale.X + (rectangleWidth + rectangleHorSpacing) * i;
                        pos.Y = resultsDataScorePosition.Y - (int)(inGameFont.MeasureString(results[i]).Y * scale.Y);
                        float offset = 0;
                        Game1.font.DrawString(spriteBatch, "Player", pos, size, BitmapFont.Justification.LEFT, color);
                        offset += 50;
                        Game1.font.DrawString(spriteBatch, "Wins", pos + new Vector2(0, offset), size, BitmapFont.Justification.LEFT, color);
                        offset += 50;
                        Game1.font.DrawString(spriteBatch, "Kills", pos + new Vector2(0, offset), size, BitmapFont.Justification.LEFT, color);
                        offset += 50;
                        Game1.font.DrawString(spriteBatch, "Deaths", pos + new Vector2(0, offset), size, BitmapFont.Justification.LEFT, color);

                        Vector2 resultPos = Vector2.Zero;
                        resultPos.X = resultsDataScorePosition.X + (rectangleWidth + rectangleHorSpacing) * i;
                        resultPos.Y = resultsDataScorePosition.Y - (int)(inGameFont.MeasureString(results[i]).Y * scale.Y); ;

                        // Each '\n'-separated line is drawn 50 pixels below the previous one to
                        // line up with the labels.
                        string[] subResults = results[i].Split('\n');
                        for (int j = 0; j < subResults.Length; j++)
                        {
                            Game1.font.DrawString(spriteBatch, subResults[j], resultPos + new Vector2(0, 50 * j), size, BitmapFont.Justification.LEFT, color);
                        }

                    }


                }
                {
                    // Checkmark and "N out of M" counter sit at the top right, 90 pixels plus the
                    // icon width from the back-buffer's right edge.
                    Vector2 readyPos = new Vector2( Game1.graphics.Device.PresentationParameters.BackBufferWidth - (greenCheck.Width + 90), 40);

                    spriteBatch.Draw(greenCheck, readyPos, color);
                    Game1.font.DrawString(spriteBatch, NumPlayersReadyToTransition.ToString() + " out of " + playerInfoList.Count, readyPos, .3f, BitmapFont.Justification.LEFT, Color.White);
                    {
                        string str;
                        if (!tieGame)
                        {
                            // winner is a PlayerIndex, so the enum name is printed, e.g. "Player
                            // Two Wins!".
                            str = "Player " + winner + " Wins!";
                        }
                        else
                        {
                            str = "Tie Game";
                        }
                        // Banner is centred horizontally at 1.25 times the label row's Y position.
                        Game1.font.DrawString(spriteBatch, str, new Vector2(Game1.ScreenWidth / 2, resultsDataPosition.Y * 1.25f), .6f, BitmapFont.Justification.CENTER, color);
                    }
                }
            }
        }
    }
}
