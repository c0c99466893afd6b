/*
 * Draws a scrolling stacked bar chart of per-frame timings, one pixel column per frame.
 * StartProfile opens a timed section. EndProfile closes it and stacks a bar of its color upward in
 * a single column buffer. Hit starts a new column by moving the write position, resetting the
 * stack and moving the finished sections into the key list. UpdateImage copies the column into the
 * texture and clears the buffer for the next frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Talmevik
{
    class FpsProfileGraph
    {
        /// <summary>
        /// This is one timed section, and its stopwatch starts on construction. Equality and hash
        /// use only the name, so the key keeps one entry per name, with the first color seen.
        /// </summary>
        class Profile
        {
            public System.Diagnostics.Stopwatch stopwatch;
            public Color color;
            public string name;
            public ProfileType type;

            public Profile(Color color, string name, ProfileType type)
            {
                this.color = color;
                this.name = name;
                this.type = type;

                stopwatch = new System.Diagnostics.Stopwatch();
                stopwatch.Start();
            }

            public void End()
            {
                stopwatch.Stop();
            }

            public float time
            {
                // Converts ticks to milliseconds: 50,000 ticks at a frequency of 10,000,000 give 5
                // ms.
                get { return (1000 * stopwatch.ElapsedTicks) / (float)System.Diagnostics.Stopwatch.Frequency; }
            }

            public override bool Equals(object obj)
            {
                if (obj is Profile)
                {
                    if (((Profile)obj).name == this.name)
                        return true;
                }
                return false;
            }

            public override int GetHashCode()
            {
                return name.GetHashCode();
            }
        }

        Color bgcolor = new Color(0f, 0f, 0f, 0.6f);

        Texture2D render;
        int currentPoint;
        int currentHeight;
        int width;
        int height;
        Color[] data;

        /// <summary>
        /// The number of milliseconds that fills the whole graph height.
        /// </summary>
        float millisHeight = 50;

        List<Profile> currentProfiles;
        List<Profile> displayProfiles;

        /// <summary>
        /// Sums of the DRAW and UPDATE times this frame. ALLDRAW and ALLUPDATE subtract them, so
        /// those bars show only the time the finer sections did not cover.
        /// </summary>
        float totalDrawRecorded;
        float totalUpdateRecorded;

        /// <summary>
        /// The top rows are kept free of bars so the key drawn there stays readable.
        /// </summary>
        static int keyBufferSize = 50;

        public Texture2D Image
        {
            get { return render; }
        }

        public FpsProfileGraph(GraphicsDevice device, int pwidth, int pheight)
        {
            width = pwidth;
            height = pheight;
            currentPoint = 0;
            render = new Texture2D(device, width, height, false, SurfaceFormat.Color);
            // Holds one column, matching the 1-pixel-wide rectangle that UpdateImage writes.
            data = new Color[render.Height];
            currentProfiles = new List<Profile>();
            displayProfiles = new List<Profile>();
        }

        public int StartProfile(Color color, string name, ProfileType type)
        {
            currentProfiles.Add(new Profile(color, name, type));
            // The id is the section's index in this frame's list; nested sections get distinct ids
            // because each start appends.
            return currentProfiles.Count - 1;
        }

        public void EndProfile(int id)
        {
            currentProfiles[id].End();
            int limit = 0;

            switch (currentProfiles[id].type)
            {
                case ProfileType.DRAW:
                    totalDrawRecorded += currentProfiles[id].time;
                    // Bar length in pixels is time * height / millisHeight, placed above the
                    // previous bar: 10 ms on a 300-pixel graph gives 60 pixels.
                    limit = currentHeight - (int)(currentProfiles[id].time * height / millisHeight);
                    break;
                case ProfileType.UPDATE:
                    totalUpdateRecorded += currentProfiles[id].time;
                    limit = currentHeight - (int)(currentProfiles[id].time * height / millisHeight);
                    break;
                case ProfileType.ALLDRAW:
                    limit = currentHeight - (int)((currentProfiles[id].time - totalDrawRecorded) * height / millisHeight);
                    break;
                case ProfileType.ALLUPDATE:
                    limit = currentHeight - (int)((currentProfiles[id].time - totalUpdateRecorded) * height / millisHeight);
                    break;
            }
            // Clamping to keyBufferSize keeps bars out of the key. Once the stack reaches row 50,
            // later sections draw nothing.
            limit = Math.Max(keyBufferSize,limit);
            for (int y = currentHeight; y > limit; y--)
            {
                if (y < height)
                    data[y] = currentProfiles[id].color;
            }
            currentHeight = limit;
        }

        public void Hit()
        {
            // Bars start just above the white bottom border row.
            currentHeight = height - 2;
            currentPoint += 1;

            if (currentPoint >= width)
                currentPoint = 0;

            Reset();
        }

        private void Reset()
        {
            foreach (Profile profile in currentProfiles)
            {
                // Contains uses the name-based Equals, so a repeated section adds no new key
                // entry.
                if (!displayProfiles.Contains(profile))
                    displayProfiles.Add(profile);
            }
            currentProfiles.Clear();

            totalDrawRecorded = 0;
            totalUpdateRecorded = 0;
        }

        public void EventHit(Color color)
        {
            for (int y = 0; y < height; y++)
            {
                // Only background pixels take the event color, so bars and borders stay visible.
                if (data[y] == bgcolor)
                    data[y] = color;
            }
        }

        public void UpdateImage()
        {
            Rectangle rect = new Rectangle(currentPoint, 0, 1, height);
            // Writes the buffer into column currentPoint, then resets it to background with white
            // top and bottom rows.
            render.SetData<Color>(0, rect, data, 0, height);
            for (int y = 1; y < height - 1; y++)
                data[y] = bgcolor;
            data[0] = Color.White;
            data[height - 1] = Color.White;
        }

        public void DrawKey(SpriteBatch batch, Vector2 position, SpriteFont font)
        {
            float original = position.X;
            float scale = 0.6f;
            for (int i = 0; i < displayProfiles.Count; i++)
            {
                // Each entry takes its text width plus 50 pixels, all scaled by 0.6. An entry that
                // would cross the graph width starts a new row.
                int stringWidth = (int)((font.MeasureString(displayProfiles[i].name).X + 50) * scale);
                if (position.X + stringWidth > width)
                {
                    position.X = original;
                    position.Y += (font.MeasureString("Kj").Y + 10) * scale;
                }
                batch.DrawString(font, displayProfiles[i].name, position, displayProfiles[i].color, 0f, Vector2.Zero, scale, SpriteEffects.None, 1f);
                position.X += stringWidth;
            }
        }
    }
}
