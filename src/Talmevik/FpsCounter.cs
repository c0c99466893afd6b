/*
 * Keeps one static set of frame-rate graphs and a profile graph, and draws them as an overlay.
 * Init must run first, because it creates the sprite batch, lays out the label and graph rows from
 * the back buffer size and font, and builds the graphs used by every other method. Hit is called
 * once per frame to feed both rate graphs and start a new profile column. StartProfile and
 * EndProfile bracket timed work inside that frame. Draw uploads the profile column and shows the
 * FPS label, plus all three graphs when toggled is set.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Talmevik
{
    public static class FpsCounter
    {
        static FpsCounter()
        {
            toggled = false;
            lastFps = 0;
        }

        private const int paddingSize = 6;

        /// <summary>
        /// When false, Draw shows only the FPS label.
        /// </summary>
        public static bool toggled;

        static List<FpsSampleGraph> samples;
        static FpsProfileGraph profile;
        static GraphicsDevice device;
        static SpriteBatch batch;

        static int hitsThisSecond;
        /// <summary>
        /// Counts down to the next once-per-second sample. Because it starts at zero, the first Hit
        /// plots a count of 0 at once.
        /// </summary>
        static TimeSpan timeLeft = new TimeSpan();
        static float lastFps;

        static SpriteFont font;

        static int framerateHeight;
        static int ltFramerateHeight; // Long-term framerate
        static int profileHeight;
        static int graphWidth;
        static int fpsLabelPos;
        static int framerateLabelPos;
        static int frameratePos;
        static int ltFramerateLabelPos;
        static int ltFrameratePos;
        static int profileLabelPos;
        static int profilePos;

        public static void Init(GraphicsDevice device, SpriteFont font)
        {
            FpsCounter.device = device;
            batch = new SpriteBatch(device);
            FpsCounter.font = font;

            Vector2 screenregion = new Vector2(device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight);
            // Reserves room for the four labels and their four 6-pixel paddings; the profile graph
            // gets 65% of what is left.
            screenregion.Y -= font.LineSpacing * 4 + 24;

            framerateHeight = 62;
            ltFramerateHeight = 62;
            profileHeight = (int)(screenregion.Y * .65f);
            graphWidth = (int)screenregion.X;

            // Rows stack top to bottom, each built from the one above. With padding 6 and
            // LineSpacing 20, the instantaneous label sits at 32 and its graph at 52.
            fpsLabelPos = paddingSize;
            framerateLabelPos = paddingSize + font.LineSpacing + fpsLabelPos;
            frameratePos = font.LineSpacing + framerateLabelPos;
            ltFramerateLabelPos = paddingSize + framerateHeight + frameratePos;
            ltFrameratePos = font.LineSpacing + ltFramerateLabelPos;
            profileLabelPos = paddingSize + ltFramerateHeight + ltFrameratePos;
            profilePos = font.LineSpacing + profileLabelPos;

            samples = new List<FpsSampleGraph>();
            // Add instantaneous fps counter
            samples.Add(new FpsSampleGraph(device, graphWidth, framerateHeight));
            // Add resultant fps counter
            samples.Add(new FpsSampleGraph(device, graphWidth, ltFramerateHeight));

            profile = new FpsProfileGraph(device, graphWidth, profileHeight);
        }

        public static void Hit(GameTime gameTime)
        {
            // The instantaneous rate comes from this frame's length: 0.02 s elapsed plots 50. A
            // zero elapsed time gives infinity, which the graph skips.
            samples[0].Plot(1f / (float)gameTime.ElapsedGameTime.TotalSeconds);
            profile.Hit();

            timeLeft -= gameTime.ElapsedGameTime;
            if (timeLeft <= TimeSpan.Zero)
            {
                samples[1].Plot(hitsThisSecond);

                lastFps = hitsThisSecond;
                hitsThisSecond = 0;
                // Adding rather than assigning carries any overshoot into the next second, so the
                // samples do not drift.
                timeLeft += TimeSpan.FromSeconds(1);
            }

            // The count is raised after the check, so the current frame counts toward the next
            // second.
            hitsThisSecond += 1;
        }

        /// <summary>
        /// The id indexes the profile graph's list for the current frame and is valid only until
        /// the next Hit clears that list.
        /// </summary>
        public static int StartProfile(Color color, string name, ProfileType type)
        {
            return profile.StartProfile(color, name, type);
        }

        public static void EndProfile(int id)
        {
            profile.EndProfile(id);
        }

        public static void EventHit(Color color)
        {
            foreach (FpsSampleGraph sample in samples)
                sample.EventHit(color);
            profile.EventHit(color);
        }

        public static void Draw()
        {
            batch.Begin();

            // Pushes the column gathered since the last Draw into the texture, even while the
            // graphs are hidden.
            profile.UpdateImage();

            // Each text is drawn twice, black offset by 2 pixels and then white, to give a drop
            // shadow.
            batch.DrawString(font, "FPS: " + lastFps,
                             new Vector2(22f, fpsLabelPos + 12),
                             Color.Black);
            batch.DrawString(font, "FPS: " + lastFps,
                             new Vector2(20f, fpsLabelPos + 10),
                             Color.White);
            
            if (toggled)
            {
                batch.DrawString(font, "Instantaneous:",
                                 new Vector2(2f, framerateLabelPos + 2),
                                 Color.Black);
                batch.DrawString(font, "Instantaneous:",
                                 new Vector2(0f, framerateLabelPos),
                                 Color.White);
                batch.Draw(samples[0].Image, new Rectangle(0, frameratePos, graphWidth, framerateHeight), Color.White);
            
                batch.DrawString(font, "Over Time:",
                                 new Vector2(2f, ltFramerateLabelPos + 2),
                                 Color.Black);
                batch.DrawString(font, "Over Time:",
                                 new Vector2(0f, ltFramerateLabelPos),
                                 Color.White);
                batch.Draw(samples[1].Image, new Rectangle(0, ltFrameratePos, graphWidth, ltFramerateHeight), Color.White);

                batch.DrawString(font, "Profile:",
                                 new Vector2(2f, profileLabelPos + 2),
                                 Color.Black);
                batch.DrawString(font, "Profile:",
                                 new Vector2(0f, profileLabelPos),
                                 Color.White);
                batch.Draw(profile.Image, new Rectangle(0, profilePos, graphWidth, profileHeight), Color.White);
                // The key is drawn across the top of the profile graph, in the band where bars are
                // kept out.
                profile.DrawKey(batch, new Vector2(50, profilePos + 6), font);
            }
            batch.End();
        }
    }
}
