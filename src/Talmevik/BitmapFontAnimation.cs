namespace Talmevik
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// An abstract BitmapFontAnimation: has a font, a length of time to run the animation, and how long should pass between animations
    /// </summary>
    abstract class BitmapFontAnimation
    {
        public string text;

        /// <summary>
        /// The BitmapFont that is animated
        /// </summary>
        public BitmapFont font;


        /// <summary>
        /// The total amount of time for a letter to do its thing
        /// </summary>
        protected TimeSpan letterAnimTime;

        /// <summary>
        /// The amount of time between letters animating
        /// </summary>
        private TimeSpan letterAnimDelay;
        
        /// <summary>
        /// When in animation can the next letter start?
        /// </summary>
        private TimeSpan nextLetter;

        /// <summary>
        /// Which letter, i.e. progress, is being animated right now?  Reset using Animate()
        /// </summary>
        protected int currentLetter;

        /// <summary>
        /// Where is each letter in its animation?
        /// </summary>
        protected TimeSpan[] progresses;


        /// <summary>
        /// Draw to the screen for the given amounts
        /// </summary>
        /// <param name="batch">the screenmanager batch, etc.</param>
        /// <param name="position">where text will go on the screen</param>
        /// <param name="scale">how big the text is</param>
        /// <param name="align">how the text is justified around the position</param>
        /// <param name="color">what color will this be?</param>
        public abstract void Draw(SpriteBatch batch, Vector2 position, float scale, BitmapFont.Justification align, Color color);

        /// <summary>
        /// Is the animation still running?
        /// </summary>
        public bool IsPlaying { get { return currentLetter < progresses.Length; } }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="font">the BitmapFont to animate</param>
        /// <param name="text">the string to be animated</param>
        /// <param name="letterAnimTime">the total amount of time for one letter to animate</param>
        /// <param name="letterAnimDelay">the total amount of time between letters animating (equal to letterAnimTime for instantaneous animation; 0 for all at once animation</param>
        public BitmapFontAnimation(BitmapFont font, string text, TimeSpan letterAnimTime, TimeSpan letterAnimDelay)
        {
            this.text = text;
            
            this.font = font;

            this.progresses = new TimeSpan[text.Length];
            for (int i = 0; i < progresses.Length; i++)
            {
                progresses[i] = TimeSpan.Zero;
            }

            this.letterAnimTime = letterAnimTime;
            this.letterAnimDelay = letterAnimDelay;
            this.currentLetter = progresses.Length;
        }


        /// <summary>
        /// Set the text for animation and reset the progresses.
        /// </summary>
        /// <param name="text"></param>
        public virtual void SetText(string text)
        {
            this.text = text;
            this.progresses = new TimeSpan[text.Length];
        }

        /// <summary>
        /// Play the animation with the given text
        /// </summary>
        public void Animate()
        {
            currentLetter = 0;
            if (currentLetter < progresses.Length)
                progresses[currentLetter] = letterAnimTime;
            nextLetter = letterAnimDelay;
        }


        /// <summary>
        /// Update all the progresses and stuff
        /// </summary>
        /// <param name="gameTime"></param>
        public void Update(GameTime gameTime)
        {
            nextLetter -= gameTime.ElapsedGameTime;
            if (nextLetter <= TimeSpan.Zero)
            {
                nextLetter = letterAnimDelay;
                currentLetter++;
                if (currentLetter < progresses.Length)
                {
                    progresses[currentLetter] = letterAnimTime;
                }
            }

            for (int i = 0; i < progresses.Length; i++)
            {
                progresses[i] -= gameTime.ElapsedGameTime;
                if (progresses[i] <= TimeSpan.Zero)
                {
                    progresses[i] = TimeSpan.Zero;
                }
            }
        }
    }

    /// <summary>
    /// A BitmapFontAnimation in which the letters wiggle
    /// </summary>
    class WiggleText : BitmapFontAnimation
    {
        public WiggleText(BitmapFont font, string text, TimeSpan letterAnimTime, TimeSpan letterAnimDelay)
            : base(font, text, letterAnimTime, letterAnimDelay)
        {
        }


        public override void Draw(SpriteBatch batch, Vector2 position, float scale, BitmapFont.Justification align, Color color)
        {
            // Set angles of this text using the progresses, times any trig function
            float[] angles = new float[text.Length];
            for (int i = 0; i < angles.Length; i++)
            {
                angles[i] = (float)Math.Sin(progresses[i].TotalSeconds * 40) / 5;
            }
            font.DrawString(batch, angles, null, text, position, scale, align, color);
        }
    }

    /// <summary>
    /// A BitmapFontAnimation in which the letters bounce
    /// </summary>
    class BounceText : BitmapFontAnimation
    {
        public BounceText(BitmapFont font, string text, TimeSpan letterAnimTime, TimeSpan letterAnimDelay)
            : base(font, text, letterAnimTime, letterAnimDelay)
        {
        }


        public override void Draw(SpriteBatch batch, Vector2 position, float scale, BitmapFont.Justification align, Color color)
        {
            // Set offsets of this text using trig functions for a parabolic bounce (up)
            Vector2[] offsets = new Vector2[text.Length];
            for (int i = 0; i < offsets.Length; i++)
            {
                offsets[i] = new Vector2(0, (float)(3000 * progresses[i].TotalSeconds * (progresses[i].TotalSeconds - letterAnimTime.TotalSeconds)));
            }
            font.DrawString(batch, new float[text.Length], offsets, text, position, scale, align, color);
        }
    }


    /// <summary>
    /// A slotmachine it has letters
    /// </summary>
    class SlotText : BitmapFontAnimation
    {
        /// <summary>
        /// The string that will be animating away from us
        /// </summary>
        public string oldText;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="font">the font to draw with</param>
        /// <param name="text">the target string</param>
        /// <param name="oldText">Where will this slotmachine come from?</param>
        /// <param name="letterAnimTime">how fast do the letters animate?</param>
        /// <param name="letterAnimDelay">how long between the start of one letter and the start of the animation for the next?  Equal to letterAnimTime for sequential slotting.</param>
        public SlotText(BitmapFont font, string text, string oldText, TimeSpan letterAnimTime, TimeSpan letterAnimDelay)
            : base(font, text, letterAnimTime, letterAnimDelay)
        {
            this.oldText = oldText;
        }


        public override void SetText(string text)
        {
            base.SetText(text);
            progresses = new TimeSpan[Math.Max(text.Length, oldText.Length)];
        }

        public override void Draw(SpriteBatch batch, Vector2 position, float scale, BitmapFont.Justification align, Color color)
        {
            int maxLength = Math.Max(oldText.Length, text.Length);
            if (oldText.Length < maxLength)
            {
                for (int i = 0; i < maxLength - oldText.Length; i++)
                {
                    oldText += " ";
                }
            }
            if (text.Length < maxLength)
            {
                string filler = "";
                for (int i = 0; i < maxLength - text.Length; i++)
                {
                    filler += " ";
                }
                SetText(text + filler);
            }

            Vector2[] offsets = new Vector2[text.Length];
            for (int i = 0; i < Math.Min(progresses.Length, offsets.Length); i++)
            {
                offsets[i] = new Vector2(0, (float)(-1000 * progresses[i].TotalSeconds * (progresses[i].TotalSeconds - letterAnimTime.TotalSeconds)));
            }

            string tempStr = "";
            if (text.Length > currentLetter)
            {
                tempStr = text.Substring(0, currentLetter) + oldText.Substring(currentLetter);
            }
            else
            {
                tempStr = text;
            }

            font.DrawString(batch, new float[text.Length], offsets, tempStr, position, scale, align, color);
        }
    }
}
