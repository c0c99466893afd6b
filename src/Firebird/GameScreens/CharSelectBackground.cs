/*
 * Loads an icon and a background texture for each of five level names and cross-fades between
 * backgrounds when the selected level changes. SetLevel restarts a fade timer, Update counts it
 * down and swaps the shown image halfway through, and Draw lays a dark blue tint over the image
 * whose opacity peaks at that swap.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Talmevik;
using Firebird.GameScreens.SelectionParts;

namespace Firebird.GameScreens
{
    class CharSelectBackground
    {
        private double fadeTime = 0.8;

        private String iconImagePath = "Menu/Level/LevelIcons/";
        private string[] bgImageNames = new string[5] { "RaceToTheTop", "TheSpire", "TheForge", "Library", "TheStronghold" };
      
        private Texture2D[] icons;
        private String bgImagePath = "Menu/Level/BackgroundImages/";
        private Texture2D[] images;

        private int image;
        private int nextimage;
        private double currentfadeTime;

        public Texture2D[] Icons { get { return icons; } }


        public CharSelectBackground()
        {
            Random r = Game1.random;
            int start = r.Next(bgImageNames.Length);
            images = new Texture2D[bgImageNames.Length];
            icons = new Texture2D[bgImageNames.Length];
            for (int i = 0; i < bgImageNames.Length; i++)
            {
                icons[i] = Game1.content.Load<Texture2D>(iconImagePath + bgImageNames[i]);
                images[i] = Game1.content.Load<Texture2D>(bgImagePath + bgImageNames[i]);
            }
        }

        public void SetLevel(int level)
        {
            // Negative levels leave the current image and the fade untouched.
            if (level < 0)
                return;
            nextimage = level;
            currentfadeTime = fadeTime;
        }

        public void Update(GameTime gameTime)
        {
            currentfadeTime -= gameTime.ElapsedGameTime.TotalSeconds;
            // The swap happens at the midpoint of the fade, while the tint is darkest.
            if (currentfadeTime < fadeTime / 2)
                image = nextimage;
            if (currentfadeTime < 0)
                currentfadeTime = 0;
        }

        public void Draw(LevelSelect levelSelect, Color alphaColor)
        {
            // The tint alpha rises and falls over the fade: 0.8 s left gives 0.2, 0.4 s left peaks
            // at 1.0, and 0 s left is back to 0.2.
            float f = (float)(2 * Math.Min(currentfadeTime, fadeTime - currentfadeTime) / fadeTime) * 0.8f + 0.2f;
            Color c = new Color(0, 0, 0.2f, f);
            levelSelect.DrawBackground(images[image], alphaColor);
            levelSelect.DrawBackground(Game1.white, c);
        }
    }
}
