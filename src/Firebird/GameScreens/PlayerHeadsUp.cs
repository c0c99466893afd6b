/*
 * Draws one player's corner HUD panel (a character-specific base plate, a tinted cooldown pie with
 * emblem, a game-mode counter and health bubbles) and, while the round is playing or ended, an aim
 * reticule, arrow and name over the living character in screen space. The static texture and color
 * tables are shared by all instances, so LoadContentStatic must run before any instance draws, and
 * each instance's LoadContent must run before Draw or GetPieCooldownInfo. The constructor places
 * the panel by player number and subscribes to HealthDecreased, which starts a decaying shake that
 * Update advances each frame. Draw fades the panel to quarter alpha while isEclipsingPlayer is
 * set; AnyPlayerEclipsedBy sets that flag by testing every HUD's projected character position
 * against this panel's corner box.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Firebird.GameScreens
{
    class PlayerHeadsUp
    {
        /// <summary>
        /// Panel size in pixels, used both to place right and bottom panels and to build bounds.
        /// </summary>
        const int baseWidth = 241, baseHeight = 190;
        /// <summary>
        /// Used as the horizontal pixel step between health bubbles, not as a radius in Draw.
        /// </summary>
        const int Pie_radius = 35;
        public AbstractCharacter character;
        GameType gameType;
        /// <summary>
        /// projectedPos holds the character's screen position written by camera.Project in Draw;
        /// other HUDs read it in AnyPlayerEclipsedBy.
        /// </summary>
        public Vector2 basePosition, coolDownPos, readyCheckPos, projectedPos;
        Vector2 winCountPos, piePosition;
        RenderTarget2D renderedPie;
        Texture2D basePie; 
        private Vector2 currentShakeOffset;
        /// <summary>
        /// Shared four-entry tables indexed by (int)characterType, filled by LoadContentStatic; a
        /// characterType outside 0..3 would throw on lookup.
        /// </summary>
        static Texture2D[] emblems, bases, dead_emblems, dead_bases;
        static Color[] pieColors, dead_pieColors;
        /// <summary>
        /// aimingIndicators is indexed by character type, pointers by player index.
        /// </summary>
        static Texture2D[] aimingIndicators, pointers;
        public SpriteFont font;
        static Texture2D healthBubble;
        private Vector2 healthPosition; 
        private int pNum;
        /// <summary>
        /// Screen margin of 5% of width and 10% of height, taken from Game1.ScreenWidth and
        /// ScreenHeight when the class is first initialized.
        /// </summary>
        public static Vector2 buffer = new Vector2(Game1.ScreenWidth * 0.05f,Game1.ScreenHeight * 0.1f);
        /// <summary>
        /// Teams 1 to 4 map to red, blue, green and yellow; any other team value gives white. Alpha
        /// follows drawAlpha.
        /// </summary>
        private Color teamColor
        {
            get
            {
                switch (character.team)
                {
                    case 1: return new Color(1f, 0, 0, drawAlpha);
                    case 2: return new Color(0, 0, 1f, drawAlpha);
                    case 3: return new Color(0, 1f, 0, drawAlpha);
                    case 4: return new Color(1f, 1f, 0, drawAlpha);
                }
                return new Color(1f, 1f, 1f, drawAlpha);
            }
        }
        /// <summary>
        /// Swaps to the dimmed dead artwork whenever the character is dead, so the panel changes
        /// look without extra state.
        /// </summary>
        private Texture2D coolDownBase
        {
            get
            {
                if (character.isDead)
                    return dead_bases[(int)character.characterType];
                else
                    return bases[(int)character.characterType];
            }
        }
        private Texture2D aimingIndicator
        {
            get
            {
                return aimingIndicators[(int)character.characterType];
            }
        }
        private Texture2D emblem
        {
            get
            {
                if (character.isDead)
                    return dead_emblems[(int)character.characterType];
                else
                    return emblems[(int)character.characterType];
            }
        }
        private Color cooldownColor
        {
            get
            {
                if (character.isDead)
                    return dead_pieColors[(int)character.characterType];
                else
                    return pieColors[(int)character.characterType];
            }
        }
        private Texture2D pointer
        {
            get
            {
                return pointers[(int)character.playerIndex];
            }
        }
        /// <summary>
        /// Unshaken panel rectangle; it ignores currentShakeOffset.
        /// </summary>
        public Rectangle bounds
        {
            get
            {
                return new Rectangle((int)basePosition.X, (int)basePosition.Y, baseWidth, baseHeight);
            }
        }
        public bool isEclipsingPlayer;
        private Color drawColor
        {
            get
            {
                return new Color(1f, 1f, 1f, drawAlpha);
            }
        }
        /// <summary>
        /// Quarter alpha while a character overlaps this panel, so the panel does not hide the
        /// character.
        /// </summary>
        private float drawAlpha
        {
            get
            {
                if (!isEclipsingPlayer)
                    return 1f;
                return 0.25f;
            }
        }
        public PlayerHeadsUp(AbstractCharacter character, SpriteFont font, GameType gameType)
        {
            this.character = character;
            this.font = font;
            this.gameType = gameType;
            // pNum is 1 to 4 for player indices One to Four; any other value matches no case and
            // leaves basePosition at zero.
            pNum = (int)character.playerIndex + 1;
            int topY = 0;
            int bottomY = Game1.ScreenHeight;
            int leftX = 0;
            int rightX = Game1.ScreenWidth;

            // Odd players sit on the left and even players on the right, players 1 and 2 at the
            // top and 3 and 4 at the bottom, lifted a further 30 px. Right panels are mirrored.
            // With a 1280 px wide screen, player 2's X is 1280 - 64 - 241 = 975.
            switch (pNum)
            {
                case 1:
                    basePosition = new Vector2(leftX + buffer.X, topY + buffer.Y);
                    baseEffect = SpriteEffects.None;
                    // Health bubbles go below top panels (y + 160) and level with the top of
                    // bottom panels (y + 0), shifted 20 px left on the left side and 60 px right
                    // on the right side.
                    healthPosition = new Vector2(-20, 160) + basePosition;
                    break;
                case 2:
                    basePosition = new Vector2(rightX - buffer.X - baseWidth, topY + buffer.Y);
                    baseEffect = SpriteEffects.FlipHorizontally;
                    healthPosition = new Vector2(60, 160) + basePosition;
                    break;
                case 3:
                    basePosition = new Vector2(leftX + buffer.X, bottomY - buffer.Y - baseHeight - 30);
                    baseEffect = SpriteEffects.None;
                    healthPosition = new Vector2(-20, 0) + basePosition;
                    break;
                case 4:
                    basePosition = new Vector2(rightX - buffer.X - baseWidth, bottomY - buffer.Y - baseHeight - 30);
                    baseEffect = SpriteEffects.FlipHorizontally;
                    healthPosition = new Vector2(60, 0) + basePosition;
                    break;
            }
            // Cooldown anchor sits 120 px in and 108 px down, nudged 1 px left for odd players and
            // 1 px right for even ones.
            coolDownPos = new Vector2((basePosition.X + 120) + ((pNum % 2) == 0 ? +1 : -1), basePosition.Y + 95 + 13);
            // The counter uses a different X per side because the right-hand base art is mirrored.
            winCountPos = new Vector2(basePosition.X + ((pNum % 2) == 0 ? 38 : 133), basePosition.Y + 20);
            readyCheckPos = new Vector2(basePosition.X, basePosition.Y);

            // Example on a 1280x720 screen for player 1: basePosition (64, 72), coolDownPos (183,
            // 180), so piePosition is (183 - 52 + 1, 180) = (132, 180). Even players keep
            // coolDownPos.X + 1.
            piePosition = new Vector2(coolDownPos.X - ((pNum % 2) == 0 ? 0 : 52) + 1, coolDownPos.Y);

            // Shake duration is fixed at half a second for every shake this HUD plays.
            this.character.HealthDecreased += HealthDecreasedEventHandler;
            shakeTimeTotal = TimeSpan.FromSeconds(0.5f);

        }

        TimeSpan shakeTime, shakeTimeTotal;
        float shakeIntensity;
        /// <summary>
        /// Copies the cooldown meter's pixels into a render target of the same size, so renderedPie
        /// starts as an exact copy of the loaded texture.
        /// </summary>
        public void LoadContent()
        {
            basePie = Game1.content.Load<Texture2D>("InGameUI/CooldownMeter");
            renderedPie = new RenderTarget2D(basePie.GraphicsDevice, basePie.Width, basePie.Height);

            // The pixel copy is kept in a field after loading.
            piedata = new Color[basePie.Width * basePie.Height];
            basePie.GetData<Color>(piedata);
            renderedPie.SetData<Color>(piedata);
        }

        Color[] piedata;

        /// <summary>
        /// Fills the shared tables by Character and PlayerIndex enum values; each array has exactly
        /// four slots.
        /// </summary>
        public static void LoadContentStatic()
        {
            emblems = new Texture2D[4];
            emblems[(int)Character.CALEO] = Game1.content.Load<Texture2D>("InGameUI/HUD_Alive/CooldownEmblem_Caleo");
            emblems[(int)Character.NOX] = Game1.content.Load<Texture2D>("InGameUI/HUD_Alive/CooldownEmblem_Nox");
            emblems[(int)Character.TERA] = Game1.content.Load<Texture2D>("InGameUI/HUD_Alive/CooldownEmblem_Tera");
            emblems[(int)Character.VITREUS] = Game1.content.Load<Texture2D>("InGameUI/HUD_Alive/CooldownEmblem_Vitreus");
            dead_emblems = new Texture2D[4];
            dead_emblems[(int)Character.CALEO] = Game1.content.Load<Texture2D>("InGameUI/HUD_Dead/CooldownEmblem_Caleo");
            dead_emblems[(int)Character.NOX] = Game1.content.Load<Texture2D>("InGameUI/HUD_Dead/CooldownEmblem_Nox");
            dead_emblems[(int)Character.TERA] = Game1.content.Load<Texture2D>("InGameUI/HUD_Dead/CooldownEmblem_Tera");
            dead_emblems[(int)Character.VITREUS] = Game1.content.Load<Texture2D>("InGameUI/HUD_Dead/CooldownEmblem_Vitreus");

            bases = new Texture2D[4];
            bases[(int)Character.CALEO] = Game1.content.Load<Texture2D>("InGameUI/HUD_Alive/CooldownBase_Caleo");
            bases[(int)Character.NOX] = Game1.content.Load<Texture2D>("InGameUI/HUD_Alive/CooldownBase_Nox");
            bases[(int)Character.TERA] = Game1.content.Load<Texture2D>("InGameUI/HUD_Alive/CooldownBase_Tera");
            bases[(int)Character.VITREUS] = Game1.content.Load<Texture2D>("InGameUI/HUD_Alive/CooldownBase_Vitreus");
            dead_bases = new Texture2D[4];
            dead_bases[(int)Character.CALEO] = Game1.content.Load<Texture2D>("InGameUI/HUD_Dead/CooldownBase_Caleo");
            dead_bases[(int)Character.NOX] = Game1.content.Load<Texture2D>("InGameUI/HUD_Dead/CooldownBase_Nox");
            dead_bases[(int)Character.TERA] = Game1.content.Load<Texture2D>("InGameUI/HUD_Dead/CooldownBase_Tera");
            dead_bases[(int)Character.VITREUS] = Game1.content.Load<Texture2D>("InGameUI/HUD_Dead/CooldownBase_Vitreus");

            aimingIndicators = new Texture2D[4];
            aimingIndicators[(int)Character.CALEO] = Game1.content.Load<Texture2D>("InGameUI/AimReticule/RED");
            aimingIndicators[(int)Character.NOX] = Game1.content.Load<Texture2D>("InGameUI/AimReticule/PURPLE");
            aimingIndicators[(int)Character.TERA] = Game1.content.Load<Texture2D>("InGameUI/AimReticule/YELLOW");
            aimingIndicators[(int)Character.VITREUS] = Game1.content.Load<Texture2D>("InGameUI/AimReticule/BLUE");

            pointers = new Texture2D[4];
            pointers[(int)PlayerIndex.One] = Game1.content.Load<Texture2D>("InGameUI/arrow_1");
            pointers[(int)PlayerIndex.Two] = Game1.content.Load<Texture2D>("InGameUI/arrow_2");
            pointers[(int)PlayerIndex.Three] = Game1.content.Load<Texture2D>("InGameUI/arrow_3");
            pointers[(int)PlayerIndex.Four] = Game1.content.Load<Texture2D>("InGameUI/arrow_4");

            pieColors = new Color[4];
            pieColors[(int)Character.CALEO] = new Color(98, 8, 8);
            pieColors[(int)Character.NOX] = new Color(57, 0, 53);
            pieColors[(int)Character.TERA] = new Color(137, 90, 0);
            pieColors[(int)Character.VITREUS] = new Color(14, 25, 90);
            
            // Each dead color is its alive color with every channel halved and rounded down, e.g.
            // 98, 8, 8 becomes 49, 4, 4.
            dead_pieColors = new Color[4];
            dead_pieColors[(int)Character.CALEO] = new Color(49, 4, 4);
            dead_pieColors[(int)Character.NOX] = new Color(28, 0, 26);
            dead_pieColors[(int)Character.TERA] = new Color(68, 45, 0);
            dead_pieColors[(int)Character.VITREUS] = new Color(7, 12, 45);
            healthBubble = Game1.content.Load<Texture2D>("InGameUI/life");
        }
        SpriteEffects baseEffect;

        /// <summary>
        /// While shakeTime is positive, it counts down by frame time and a new random offset is
        /// picked; once it reaches zero or below, the offset is cleared.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (shakeTime > TimeSpan.Zero)
            {
                shakeTime -= gameTime.ElapsedGameTime;
                ShakeTarget();
            }
            else
                currentShakeOffset = Vector2.Zero;
        }
        /// <summary>
        /// The caller's batch must already be begun. Layer depths 0.7, 0.5 and 0.1 order base, pie
        /// and emblem only if that batch sorts by depth. The shake offset is added to every panel
        /// element so they move together.
        /// </summary>
        public void Draw(SpriteBatch sb, CameraManager camera)
        {
            Color c = drawColor;
            sb.Draw(coolDownBase, basePosition + currentShakeOffset, null, c, 0f, Vector2.Zero, 1.0f, baseEffect, 0.7f);
            // The tint is rebuilt from cooldownColor's channels scaled to 0..1 so its alpha can be
            // replaced by drawAlpha. The centered origin makes piePosition the pie's center.
            sb.Draw(renderedPie, piePosition + currentShakeOffset, null, new Color(cooldownColor.R / 255f, cooldownColor.G / 255f, cooldownColor.B / 255f, drawAlpha), 0,
                new Vector2(renderedPie.Width,renderedPie.Height)/2f, 1.0f, SpriteEffects.None,
                0.5f);
            // Emblem is centered on the pie, 1 px to the left.
            sb.Draw(emblem, piePosition + currentShakeOffset - new Vector2(1,0), null, c, 0, new Vector2(emblem.Width / 2, emblem.Height / 2), 1.0f, SpriteEffects.None, 0.1f);
            // Deathmatch shows rounds won, Survival shows remaining lives and TimeAttack shows
            // kills; other game types draw no counter.
            switch (gameType)
            {
                case GameType.Deathmatch:
                    Game1.font.DrawString(sb, "" + character.stats.roundsWon(), winCountPos + currentShakeOffset, 0.35f,
                        Talmevik.BitmapFont.Justification.LEFT, c);
                    break;
                case GameType.Survival:
                    Game1.font.DrawString(sb, "" + character.remainingLives, winCountPos + currentShakeOffset, 0.35f,
                        Talmevik.BitmapFont.Justification.LEFT, c);
                    break;
                case GameType.TimeAttack:
                    Game1.font.DrawString(sb, "" + character.stats.kills, winCountPos + currentShakeOffset, 0.35f,
                        Talmevik.BitmapFont.Justification.LEFT, c);
                    break;
            }
            // Health shows only when maxHealth exceeds 1. Below 5 points, one bubble is drawn per
            // point, e.g. 3 health gives bubbles at X offsets 0, 35 and 70. At 5 or more, a single
            // bubble and " x N" text are drawn.
            if (character.maxHealth > 1)
            {
                if (character.playerHealth < 5)
                    for (int i = 0; i < character.playerHealth; i++)
                        sb.Draw(healthBubble,
                            healthPosition + new Vector2(i * Pie_radius, 0),
                            null, c, 0, Vector2.Zero, 1f, SpriteEffects.None, 0);
                else
                {
                    sb.Draw(healthBubble,
                        healthPosition,
                        null, c, 0, Vector2.Zero, 1f, SpriteEffects.None, 0);
                    sb.DrawString(Game1.inGameFont, " x " + character.playerHealth,
                        healthPosition + new Vector2(40, 00),
                        c, 0, Vector2.Zero, 1f, SpriteEffects.None, 0);
                }
            }
           // World-space markers are drawn only for a living character during the Playing or Ended
           // round states.
           if (!character.isDead)
            {
                if (IngameScreen.levelManager.LevelRoundState == LevelManager.RoundState.Playing ||
                    IngameScreen.levelManager.LevelRoundState == LevelManager.RoundState.Ended)
                {
                    // Ends the caller's batch and redraws over the full viewport with no transform
                    // so the camera's projected coordinates match screen pixels. It then restores
                    // the viewport and restarts the batch with the resolution matrix, leaving the
                    // batch begun as the caller expects.
                    sb.End();
                    IndependentResolutionRendering.Resolution.FullViewport();
                    sb.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                    camera.Project(character.collider.Center, out projectedPos);
                    // The eclipse test runs after projection, so the panel drawn earlier in this
                    // call used the flag set by the previous call.
                    AnyPlayerEclipsedBy();
                    // The reticule is rotated by Atan2(X, Y) of the last projectile vector,
                    // turning around pixel (256, 256), and drawn at quarter scale.
                    sb.Draw(aimingIndicator, projectedPos,null, teamColor, (float)Math.Atan2(character.lastProjectileVector.X, character.lastProjectileVector.Y),
                        new Vector2(256, 256), 0.25f, SpriteEffects.None, 1);
                    // The arrow's bottom-center origin puts its tip 33 px above the character's
                    // center.
                    sb.Draw(pointer, projectedPos - new Vector2(0, 33)
                        , null,
                        CharacterManager.PlayerColor((int)character.playerIndex),
                        0, new Vector2(pointer.Width / 2, pointer.Height), 0.38f, SpriteEffects.None, 1f);
                    // The name is centered horizontally at 0.75 scale and raised by its scaled
                    // height plus 50 px.
                    sb.DrawString(Game1.debugFont, character.name, projectedPos - new Vector2(Game1.debugFont.MeasureString(character.name).X / 2 * 0.75f,
                        Game1.debugFont.MeasureString(character.name).Y * 0.75f + 50), teamColor, 0, Vector2.Zero, 0.75f, SpriteEffects.None, 0f);
                    sb.End();
                    IndependentResolutionRendering.Resolution.ResetViewport();
                    sb.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, IndependentResolutionRendering.Resolution.getTransformationMatrix());
                }
            }
        }
        /// <summary>
        /// The cooldown fraction is capped at 1 but has no lower bound; the pie texture itself is
        /// returned unchanged.
        /// </summary>
        public RenderTarget2D GetPieCooldownInfo(out float percentage)
        {
            percentage = Math.Min(1f, character.AugmentCooldown());
            return renderedPie;
        }
        /// <summary>
        /// Plays a star effect offset from the health area and starts a 3 px shake.
        /// </summary>
        public void HealthDecreasedEventHandler()
        {
            ParticleManager.triggerUIEffect(ParticleType.YellowWhiteStars, new Vector3(healthPosition + new Vector2(175, -65), 0));
            Shake(3f);
        }
        /// <summary>
        /// Picks a random direction with length intensity times the remaining fraction of shake
        /// time. Example: intensity 3 with 0.25 s left of 0.5 s gives a 1.5 px offset.
        /// </summary>
        private void ShakeTarget()
        {
            float randomAngle = (float)(Game1.random.NextDouble() * Math.PI * 2);
            float decayRate = (float)(shakeTime.TotalSeconds / shakeTimeTotal.TotalSeconds);
            currentShakeOffset = new Vector2((float)Math.Cos(randomAngle) * shakeIntensity * decayRate,
                (float)Math.Sin(randomAngle) * shakeIntensity * decayRate);
        }
        /// <summary>
        /// A new shake restarts the full timer and replaces any shake in progress, and it applies
        /// an offset at once instead of waiting for Update.
        /// </summary>
        public void Shake(float intensity)
        {
            shakeIntensity = intensity;
            shakeTime = shakeTimeTotal;
            ShakeTarget();
        }
        /// <summary>
        /// Checks every HUD, including this one. A hit from any of them sets the flag and returns
        /// early.
        /// </summary>
        public void AnyPlayerEclipsedBy()
        {
            foreach (PlayerHeadsUp playerHeadsUpInfo in IngameScreen.headsUp)
            {
                Rectangle uiBox = new Rectangle();
                // The box depends on this HUD's pNum, not the loop item's, and is sized from the
                // title-safe area: 25% wide, 30% tall, at 5% or at 100% - 30.5% on each axis. For
                // a 1280x720 area, player 2's box is X 889, Y 36, 320x216. Any other pNum leaves
                // an empty rectangle.
                switch (pNum)
                {
                    case 1:
                        uiBox = new Rectangle((int)((Game1.graphics.Device.Viewport.TitleSafeArea.Width) * 0.05),
                        (int)((Game1.graphics.Device.Viewport.TitleSafeArea.Height) * 0.05),
                        (int)((Game1.graphics.Device.Viewport.TitleSafeArea.Width) * 0.25),
                        (int)((Game1.graphics.Device.Viewport.TitleSafeArea.Height) * 0.3));
                        break;
                    case 2:
                        uiBox = new Rectangle((int)((Game1.graphics.Device.Viewport.TitleSafeArea.Width) - (Game1.graphics.Device.Viewport.TitleSafeArea.Width * 0.305)),
                        (int)((Game1.graphics.Device.Viewport.TitleSafeArea.Height) * 0.05),
                        (int)((Game1.graphics.Device.Viewport.TitleSafeArea.Width) * 0.25),
                        (int)((Game1.graphics.Device.Viewport.TitleSafeArea.Height) * 0.3));
                        break;
                    case 3:
                        uiBox = new Rectangle((int)((Game1.graphics.Device.Viewport.TitleSafeArea.Width) * 0.05),
                        (int)((Game1.graphics.Device.Viewport.TitleSafeArea.Height) - (Game1.graphics.Device.Viewport.TitleSafeArea.Height * 0.305)),
                        (int)((Game1.graphics.Device.Viewport.TitleSafeArea.Width) * 0.25),
                        (int)((Game1.graphics.Device.Viewport.TitleSafeArea.Height) * 0.3));
                        break;
                    case 4:
                        uiBox = new Rectangle((int)((Game1.graphics.Device.Viewport.TitleSafeArea.Width) - (Game1.graphics.Device.Viewport.TitleSafeArea.Width * 0.305)),
                        (int)((Game1.graphics.Device.Viewport.TitleSafeArea.Height) - (Game1.graphics.Device.Viewport.TitleSafeArea.Height * 0.305)),
                        (int)((Game1.graphics.Device.Viewport.TitleSafeArea.Width) * 0.25),
                        (int)((Game1.graphics.Device.Viewport.TitleSafeArea.Height) * 0.3));
                        break;
                    default:
                        break;
                }
                // Each character is treated as a 50x50 square around its last projected position;
                // a HUD that has never projected still holds (0, 0).
                Rectangle playerEclipseBox = new Rectangle((int)playerHeadsUpInfo.projectedPos.X - 25, (int)playerHeadsUpInfo.projectedPos.Y - 25, 50, 50);
                if (playerEclipseBox.Intersects(uiBox))
                {
                    isEclipsingPlayer = true;
                    return;
                }
            }
            // Reached only when no character overlaps, which restores full alpha.
            isEclipsingPlayer = false;
        }
    }
}
