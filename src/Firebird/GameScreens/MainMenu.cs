/*
 * Runs the title menu: a pulsing "Press Start" prompt until some player presses Start or Enter,
 * then a row of five options chosen with left and right and confirmed with select. HandleInput
 * sets the controlling player, the selected index and the direction of a one-second start
 * transition. Update advances that transition, the bracket pulse timer, the local particle list
 * and the star effects. Draw reads the same timers to fade the prompt out and the selection frame
 * in. Moving the selection bursts particles from the frame's border, and a star trail and random
 * sparkles share one countdown.
 */
namespace Firebird.GameScreens
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Talmevik;


    internal class MainMenu : GameScreen
    {
        /// <summary>
        /// Only the number of options is used here, to space the frames and to clamp the selection.
        /// </summary>
        string[] options;
        /// <summary>
        /// Index into options, which HandleInput keeps within 0..options.Length-1.
        /// </summary>
        private int m_iCurrentOption = 0;

        /// <summary>
        /// Length in seconds of the transition between prompt and frame; Draw uses its first half
        /// to fade the prompt out and its second half to fade the frame in.
        /// </summary>
        private float startTransTimeTotal = 1f;
        /// <summary>
        /// 1 makes startTransTimeCurrent rise, -1 makes it fall and 0 holds it, since Update
        /// multiplies elapsed seconds by this value.
        /// </summary>
        private int startTransDirection = 0;
        private float startTransTimeCurrent = 0;

        Texture2D background;
        Texture2D selectFrame;

        /// <summary>
        /// A menu move sets bracketPulseCurrentTime to this, and Draw scales the frame by the
        /// fraction that remains.
        /// </summary>
        TimeSpan bracketPulseTime = new TimeSpan(0, 0, 0, 0, 100);
        TimeSpan bracketPulseCurrentTime;
        /// <summary>
        /// Extra scale at the start of a pulse: 0.08 gives 1.08 right after a move, easing back to
        /// 1 over the 100 ms.
        /// </summary>
        float bracketPulseScale = 0.08f;

        Texture2D[] mparticles;
        List<Particle> particles;

        /// <summary>
        /// Shared countdown: UpdateStarTrail subtracts elapsed time, and UpdateSparkles fires when
        /// it reaches zero and adds half a second back.
        /// </summary>
        TimeSpan timeBetweenParticles = TimeSpan.Zero;

        /// <summary>
        /// Read from the graphics device when the screen is constructed, so the device must exist
        /// by then; both ends sit a quarter of the way down the back buffer.
        /// </summary>
        Vector2 trailStart = new Vector2(Game1.graphics.Device.PresentationParameters.BackBufferWidth / 5,
                                         Game1.graphics.Device.PresentationParameters.BackBufferHeight / 4);
        Vector2 trailEnd = new Vector2(Game1.graphics.Device.PresentationParameters.BackBufferWidth * 3 / 4,
                                       Game1.graphics.Device.PresentationParameters.BackBufferHeight / 4);
        Vector2 trailPos;

        bool isGoingLeft = false;
        /// <summary>
        /// Phase in radians of the prompt's pulse, kept between 0 and π by Update.
        /// </summary>
        float pressStartPosition;
        float pressStartSpeed = 0.9f;


        public MainMenu() 
            : base()
        {
            this.trailPos = this.trailStart;

            options = new string[5];
            options[0] = "local";
            options[1] = "online";
            options[2] = "controls";
            options[3] = "credits";
            options[4] = "Exit";

            particles = new List<Particle>();
            
            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }


        public override void LoadContent()
        {
            background = Game1.content.Load<Texture2D>("Menu/Main/MainMenuBackground");
            selectFrame = Game1.content.Load<Texture2D>("Menu/Main/SmallFrame");

            // MakeRectangleBorderDistribution picks from this array, so it must be loaded before
            // the first menu move.
            mparticles = new Texture2D[2];
            mparticles[0] = Game1.content.Load<Texture2D>("Menu/Main/mparticle1");
            mparticles[1] = Game1.content.Load<Texture2D>("Menu/Main/mparticle2");
        }


        public override void HandleInput(InputState input )
        {
            PlayerIndex playerIdx;

            if (!ControllingPlayer.HasValue)
            {
                // If we don't have a player assigned to control the menu, the first
                // person to hit Start/Enter will gain control.
                if (input.IsButtonPress(Buttons.Start, null, out playerIdx)
                    || input.IsKeyPress(Keys.Enter, null, out playerIdx))
                {
                    // Any player's Start or Enter claims the menu; restarting the transition from
                    // zero fades the prompt out and then the frame in over one second.
                    ControllingPlayer = playerIdx;
                    startTransTimeCurrent = 0;
                    startTransDirection = 1;
                    MusicManager.PlaySound("Menu_Select");
                    MusicManager.PlayVoice("Title_MageCage", true);
                }
                
            }
            else
            {
                // Otherwise, if we already have control of the menu,
                // check if that player is trying to move between options.
                Boolean changed = false;
                // A move past either end is clamped and leaves changed false, so no sound or
                // particles play at the ends.
                if (input.IsMenuLeft(ControllingPlayer))
                {
                    m_iCurrentOption--;
                    if (m_iCurrentOption < 0)
                    {
                        m_iCurrentOption = 0;
                    }
                    else
                    {
                        changed = true;
                    }
                }
                if (input.IsMenuRight(ControllingPlayer))
                {
                    m_iCurrentOption++;
                    if (m_iCurrentOption > (options.Length - 1))
                    {
                        m_iCurrentOption = options.Length - 1;
                    }
                    else
                    {
                        changed = true;
                    }
                }

                if (changed)
                {
                    MusicManager.PlaySound("Menu_Move");
                    bracketPulseCurrentTime = bracketPulseTime;
                    // Scatters 40 particles along the border of the newly selected frame.
                    MakeRectangleBorderDistribution(getFrameRectangle(m_iCurrentOption), 40);
                }

                // ...or if they've made a selection...
                if (input.IsMenuSelect(ControllingPlayer))
                {
                    MusicManager.PlaySound("Menu_Select");
                    // Uses the index after this frame's moves. Case 0 goes through LoadingScreen,
                    // cases 1 to 3 push a screen on top of this one, and case 4 only sets
                    // Game1.HackyExit.
                    switch (m_iCurrentOption)
                    {
                        case 0:
                            LoadingScreen.Load(ScreenManager, true, ControllingPlayer, new CharacterSelect());
                        break;
                        case 1:
                            ScreenManager.AddScreen(new OnlineMainScreen(), ControllingPlayer);
                            break;
                        case 2:
                        ScreenManager.AddScreen(new ControlsScreen(), ControllingPlayer);
                        break;
                        case 3:
                            ScreenManager.AddScreen(new Credits(), ControllingPlayer);
                            break;
                        case 4:
                            Game1.HackyExit = true;
                            break;
                        default:
                            break;
                    }
                }

                if (input.IsMenuCancel(ControllingPlayer))
                {
                    // Starting the reverse run from the full length fades the frame out and then
                    // the prompt back in, even when the forward run had not finished; clearing
                    // ControllingPlayer lets anyone claim the menu again.
                    startTransTimeCurrent = startTransTimeTotal;
                    startTransDirection = -1;
                    ControllingPlayer = null;
                }
            }
        }


        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // While another screen is on top, only keep the star trail moving during transition off.
            if (otherScreenHasFocus || coveredByOtherScreen)
            {
                if (ScreenState == Talmevik.ScreenState.TransitionOff)
                {
                    // UpdateSparkles is skipped here, so the shared countdown can fall well below
                    // zero; once focus returns, sparkles fire on each call, adding 0.5 s each
                    // time, until it is positive again.
                    UpdateStarTrail(gameTime);
                }

                return;
            }
            else
            {
                // Advances 0.9 rad/s. Subtracting π leaves no jump, because Draw uses |sin|, which
                // repeats every π; one pulse takes π/0.9, about 3.5 s.
                pressStartPosition += (float)gameTime.ElapsedGameTime.TotalSeconds * pressStartSpeed;
                if (pressStartPosition > (float)Math.PI)
                {
                    pressStartPosition = pressStartPosition - (float)Math.PI;
                }

                if (bracketPulseCurrentTime > TimeSpan.Zero)
                {
                    // Counts down to zero and is clamped there, so the frame's scale never goes
                    // below 1.
                    bracketPulseCurrentTime = bracketPulseCurrentTime - gameTime.ElapsedGameTime;
                    if (bracketPulseCurrentTime < TimeSpan.Zero)
                        bracketPulseCurrentTime = TimeSpan.Zero;
                }

                // Update bracket
                startTransTimeCurrent = MathHelper.Clamp(startTransTimeCurrent + startTransDirection * (float)gameTime.ElapsedGameTime.TotalSeconds, 0, startTransTimeTotal);

                int i;
                // Walks backward so that RemoveAt cannot shift a particle not yet visited into the
                // current index.
                for (i = particles.Count - 1; i >= 0; i--)
                {
                    particles[i].Update(gameTime);
                    if (particles[i].dead)
                        particles.RemoveAt(i);
                }

                UpdateStarTrail(gameTime);
                UpdateSparkles(gameTime);
            }
        }


        private void UpdateStarTrail(GameTime gameTime)
        {

            // The step grows with the cube of X and is per call, not scaled by elapsed time: on a
            // 1920-wide buffer it is about 2.3 px at X 384 and about 119 px at X 1440.
            float movScale = trailPos.X * trailPos.X * trailPos.X * 0.00000004f;
            
            // After the trail reaches trailEnd.X, every later call takes this branch, so no more
            // trail stars appear and only the shared countdown advances.
            if (isGoingLeft)
            {
                timeBetweenParticles -= gameTime.ElapsedGameTime;
                return;
            }
            else
            {
                trailPos.X += (isGoingLeft ? -movScale : movScale);
                if (trailPos.X >= trailEnd.X)
                {
                    isGoingLeft = true;
                }
                if (trailPos.X <= trailStart.X)
                {
                    isGoingLeft = false;
                }
            }
            // The fraction (end − X)/(end − start) runs from 1 to 0, so the sine is 0 at both ends
            // and 1 at the midpoint, lifting the trail 30 px above trailEnd.Y there.
            trailPos.Y = trailEnd.Y - (float) Math.Sin((trailEnd.X - trailPos.X) / (trailEnd.X - trailStart.X) * Math.PI) * 30f;

            ParticleManager.triggerEffect(ParticleType.YellowWhiteStars, trailPos);
            timeBetweenParticles -= gameTime.ElapsedGameTime;
        }


        private void UpdateSparkles(GameTime gameTime)
        {
            // Fires at most once per call; adding 0.5 s instead of resetting carries any overshoot
            // into the next interval.
            if (timeBetweenParticles.TotalSeconds <= 0.0)
            {
                // One sparkle always, plus two more at 50% each: 1 to 3 per interval, two on
                // average, at random back-buffer positions.
                ParticleManager.triggerEffect(ParticleType.YellowWhiteStars,
                    new Vector2(Game1.random.Next(Game1.graphics.Device.PresentationParameters.BackBufferWidth),
                                Game1.random.Next(Game1.graphics.Device.PresentationParameters.BackBufferHeight)));

                if (Game1.random.NextDouble() < 0.5)
                {
                    ParticleManager.triggerEffect(ParticleType.YellowWhiteStars,
                        new Vector2(Game1.random.Next(Game1.graphics.Device.PresentationParameters.BackBufferWidth),
                                    Game1.random.Next(Game1.graphics.Device.PresentationParameters.BackBufferHeight)));
                }

                if (Game1.random.NextDouble() < 0.5)
                {
                    ParticleManager.triggerEffect(ParticleType.YellowWhiteStars,
                        new Vector2(Game1.random.Next(Game1.graphics.Device.PresentationParameters.BackBufferWidth),
                                    Game1.random.Next(Game1.graphics.Device.PresentationParameters.BackBufferHeight)));
                }

                timeBetweenParticles += TimeSpan.FromSeconds(0.5);
            }
        }


        private Rectangle getFrameRectangle(int option)
        {
            // Spreads frames evenly: with ScreenWidth 1920 and a 320-px frame, (1920 − 320) / 4 =
            // 400, so option 0 sits at X 0 and option 4 at X 1600, touching the right edge.
            // Multiplying before dividing keeps integer precision. Needs at least two options,
            // since it divides by options.Length − 1.
            return new Rectangle(option * (Game1.ScreenWidth - selectFrame.Width) / (options.Length - 1), 793, selectFrame.Width, selectFrame.Height);
        }


        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            DrawBackground(background, Color.White);

            // Prompt alpha is 1 − 2·min(0.5, t), so t = 0.25 gives 0.5 and anything from 0.5 on
            // gives 0; it is then multiplied by |sin| of the pulse phase.
            Game1.font.DrawString(spriteBatch, "Press Start",
                              new Vector2(Game1.ScreenWidth / 2, 500), 1f, BitmapFont.Justification.CENTER,
                              new Color(1f, 1f, 1f, (1f - 2 * Math.Min(startTransTimeTotal / 2, startTransTimeCurrent) / startTransTimeTotal) * (float)Math.Abs(Math.Sin(pressStartPosition)))); 


            // Mirrors the prompt: zero until t = 0.5, then 2t − 1, so t = 0.75 gives 0.5, or 127
            // of 255.
            Color modColor = new Color(255, 255, 255, (int)((2 * Math.Max(startTransTimeTotal / 2, startTransTimeCurrent) / startTransTimeTotal - 1) * 255));
            // Drawn about its center so the pulse scale grows it evenly on all sides.
            spriteBatch.Draw(selectFrame, new Vector2(getFrameRectangle(m_iCurrentOption).Center.X, getFrameRectangle(m_iCurrentOption).Center.Y),
                         null, modColor, 0f, new Vector2(selectFrame.Width, selectFrame.Height) / 2f, 1 + bracketPulseScale * (float)(bracketPulseCurrentTime.TotalMilliseconds / bracketPulseTime.TotalMilliseconds), SpriteEffects.None, 0.01f);

            foreach (Particle p in particles)
            {
                p.Draw(spriteBatch);
            }

            base.Draw(gameTime);
        }



        private void MakeRectangleBorderDistribution(Rectangle r, int count)
        {
            for (int i = 0; i < count; i++)
            {
                // ±1 chooses one of two opposite edges; Next(2) returns 0 or 1, so the two
                // branches below cover every case.
                int offset = Game1.random.Next(2) * 2 - 1;
                int isHorizontal = Game1.random.Next(2);
                if (isHorizontal == 0)
                {
                    // Starts 10 px inside the left or right edge at a random height, pushed
                    // outward at up to 100 px/s with up to 60 px/s of vertical drift, all scaled
                    // by one random factor below 1.
                    particles.Add(new Particle(
                        new Vector2(r.Center.X + offset * (r.Width / 2 - 10), r.Center.Y + (float) (Game1.random.NextDouble() * r.Height / 2) * (Game1.random.Next(2) * 2 - 1)),
                        new Vector2(offset * 100, 60 * (Game1.random.Next(2) * 2 - 1)) * (float)Game1.random.NextDouble(),
                        new TimeSpan(0, 0, 0, 0, 700), mparticles[Game1.random.Next(mparticles.Length)]));
                }
                else if (isHorizontal == 1)
                {
                    // Same as above for the top or bottom edge, with the axes swapped.
                    particles.Add(new Particle(
                        new Vector2(r.Center.X + (float) (Game1.random.NextDouble() * r.Width / 2) * (Game1.random.Next(2) * 2 - 1), r.Center.Y + offset * (r.Height / 2 - 10)),
                        new Vector2(60 * (Game1.random.Next(2) * 2 - 1), offset * 100) * (float) Game1.random.NextDouble(),
                        new TimeSpan(0, 0, 0, 0, 700), mparticles[Game1.random.Next(mparticles.Length)]));
                }
            }
        }

        class Particle
        {
            public Vector2 position, velocity;
            public TimeSpan lifetime, age;
            /// <summary>
            /// The comparison is strictly greater, so a particle is still alive in the frame where
            /// its age equals its lifetime.
            /// </summary>
            public bool dead { get { return age > lifetime; } }
            private Texture2D tex;

            public Particle(Vector2 position, Vector2 velocity, TimeSpan lifetime, Texture2D tex)
            {
                this.position = position;
                this.velocity = velocity;
                this.lifetime = lifetime;
                this.age = TimeSpan.Zero;
                this.tex = tex;
            }

            public void Update(GameTime gameTime)
            {
                age += gameTime.ElapsedGameTime;
                // Euler step: velocity in pixels per second times elapsed seconds.
                position += velocity * (float)gameTime.ElapsedGameTime.TotalSeconds;
            }

            public void Draw(SpriteBatch batch)
            {
                // Alpha falls linearly from 1 to 0 over the lifetime, and the origin is the
                // texture's center.
                batch.Draw(tex, position, null, new Color(1f, 1f, 1f, 1f - (float)(age.TotalMilliseconds / lifetime.TotalMilliseconds)), 0f, new Vector2(tex.Width, tex.Height) / 2f, 1f, SpriteEffects.None, 1f);
            }
        }
    }
}
