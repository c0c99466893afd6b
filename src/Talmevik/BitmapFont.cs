namespace Talmevik
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;


    /// <summary>
    /// "Bitmap font" class
    /// Handles all the (boring) stuff associated with loading and drawing fonts
    /// </summary>
    public class BitmapFont
    {
        /// <summary>
        /// Every character (including spaces) is kerned by this amount (in pixels)
        /// i.e. if char1 is "AB" and char2 is "CD", and kern==2, they'll be drawn like
        /// "AB  CD"
        /// </summary>
        public const int kern = 2;


        private const int ASCII_FIRST = 32;
        private const int ASCII_LAST = 131;

        /// <summary>
        /// The bitmap font itself
        /// </summary>
        private Texture2D[] image;
        private bool isSplit;

        /// <summary>
        /// Per-char bounding rectangle
        /// </summary>
        private Dictionary<byte, Rectangle> grids;

        /// <summary>
        /// Bounding rectangle for any given character
        /// </summary>
        private Vector2 gridSize;

        /// <summary>
        /// Font name
        /// </summary>
        private String filename;

        /// <summary>
        /// How many characters across
        /// </summary>
        private int tilesAcross;

        /// <summary>
        /// How many characters down
        /// </summary>
        private int tilesDown;

        
        /// <summary>
        /// Height of bitmap in pixels
        /// </summary>
        public int Height { get { return image[0].Height; } }

        /// <summary>
        /// How drawn text is aligned around the given position
        /// </summary>
        public enum Justification
        {
            LEFT,
            RIGHT,
            CENTER
        }


        /// <summary>
        /// The width, in pixels, of a space
        /// </summary>
        private int spaceKern = 32;

        /// <summary>
        /// Font... constructor
        /// </summary>
        /// <param name="filename">Font image name</param>
        /// <param name="isSplit">Whether each character is stored in its own image</param>
        public BitmapFont(String filename, bool isSplit)
        {
            this.filename = filename;
            this.isSplit = isSplit;
            tilesAcross = 10;
            tilesDown = 10;
        }


        /// <summary>
        /// Load content needed by the game's fonts
        /// </summary>
        /// <param name="content">The game's Content Manager</param>
        public void LoadContent(ContentManager content)
        {
            if (isSplit)
            {
                String[] files = Directory.GetFiles("Content/" + filename);
                image = new Texture2D[tilesAcross * tilesDown];
                foreach (String file in files)
                {
                    image[ConvertToIndex(Convert.ToInt32(Path.GetFileNameWithoutExtension(file)))] = content.Load<Texture2D>(filename + "/" + Path.GetFileNameWithoutExtension(file));
                }
                int i;
                for (i = 0; image[i] == null && i < image.Length; i++) { }
                gridSize = new Vector2(image[i].Width, image[i].Height);
            }
            else
            {
                image = new Texture2D[1];
                // Load the bitmap font
                image[0] = content.Load<Texture2D>(filename);
                gridSize = new Vector2(image[0].Width / tilesAcross, image[0].Height / tilesDown);
            }

            // Set grids sizes for every (drawable) ASCII character
            grids = new Dictionary<byte, Rectangle>();
            for (byte charVal = ASCII_FIRST; charVal <= ASCII_LAST; charVal++)
            {
                int index = 0;
                if (isSplit)
                    index = ConvertToIndex(charVal);
                Rectangle grid;


                if (image[index] != null)
                {
                    int imgSize = (int)(gridSize.X * gridSize.Y);
                    Color[] data = new Color[imgSize];

                    image[index].GetData<Color>(0, GetGrid((char)charVal), data, 0, imgSize);

                    int leftmost = (int)gridSize.X;
                    for (int i = 0; i < data.Length; i++)
                    {
                        if (data[i].A > 0 && i % (int)gridSize.X < leftmost)
                            leftmost = i % (int)gridSize.X;
                    }

                    int rightmost = 0;
                    for (int i = 0; i < data.Length; i++)
                    {
                        if (data[i].A > 0 && i % (int)gridSize.X > rightmost)
                            rightmost = i % (int)gridSize.X;
                    }

                    grid = GetGrid((char)charVal);
                    grid.X = grid.X + leftmost;

                    grid.Width = Math.Max(0, grid.Width - (leftmost + ((int)gridSize.X - 1 - rightmost)));

                    if (charVal == ASCII_FIRST)
                    {
                        grid.X = 0;
                        grid.Width = spaceKern;
                    }
                }
                else grid = Rectangle.Empty;

                grids.Add(charVal, grid);
            }
        }


        public int ConvertToIndex(int ascii)
        {
            return ascii - ASCII_FIRST;
        }


        public int ConvertToAscii(int index)
        {
            return index + ASCII_FIRST;
        }


        /// <summary>
        /// string largeNumber = "12513261233126656632";
        /// largeNumber = BitmapFont.FormatNumber(largeNumber);
        /// largeNumber = 12,513,261,233,126,656,632
        /// </summary>
        /// <param name="text">A number to be formatted</param>
        /// <returns>A formatted number</returns>
        public static string FormatNumber(string text)
        {
            string finalString = "";
            char[] chars = text.ToCharArray();

            int spacer = 0;
            for (int i = chars.Length - 1; i >= 0; i--)
            {
                spacer++;
                finalString = chars[i] + finalString;
                if (((spacer % 3) == 0) && (i != 0))
                {
                    finalString = "," + finalString;
                }
            }

            return finalString;
        }


        /// <summary>
        /// Cuts a time string down to the five characters starting at the fourth one
        /// </summary>
        /// <param name="time">The time to be formatted</param>
        /// <returns></returns>
        public static string FormatTime(string time)
        {
            if (time.Length <= 1)
                return time;

            time = time.Substring(3, 5);

            return time;
        }



        #region Draw Section
        /// <summary>
        /// Vertical string calc
        /// For use with, inter alia, ": 123,456,789,123"
        /// </summary>
        /// <param name="batch">The screen's spritebatch</param>
        /// <param name="text">The string to be drawn</param>
        /// <param name="position">A location to draw the string</param>
        /// <param name="scale">Scale factor for the string</param>
        /// <param name="align">Whether or not to center the string around the x and y passed in position</param>
        /// <param name="color">The color with which to draw the font (e.g. Color.White)</param>
        public void DrawStringVertical(SpriteBatch batch, String text, Vector2 position, float scale, Justification align, Color color)
        {
            int size = 0;

            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                size += grids[(byte)chars[i]].Height + kern;
            }
            size = (int)(size * scale);

            switch (align)
            {
                case Justification.CENTER:
                    position -= new Vector2(0, size / 2);
                    break;
                case Justification.RIGHT:
                    position -= new Vector2(0, size);
                    break;
            }

            int posY = 0;

            for (int i = 0; i < chars.Length; i++)
            {
                int index = 0;
                if (isSplit)
                    index = ConvertToIndex((byte)chars[i]);
                // Draw letters
                if (image[index] != null)
                {
                    // Can draw stuff now!
                    batch.Draw(image[index], position + new Vector2(0, posY), grids[(byte)chars[i]], color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);

                    posY += (int)((grids[(byte)chars[i]].Height + kern) * scale);
                }


            }
        }


        /// <summary>
        /// A font-specific method to determine the width of the given string
        /// </summary>
        /// <param name="str">The string we need to measure</param>
        /// <param name="scale">The current font scale</param>
        /// <returns>The width, in pixels, the string will occupy</returns>
        public int GetStringWidth(string str, float scale)
        {
            char[] chars = str.ToCharArray();
            int totalSize = 0;
            for (int i = 0; i < chars.Length; i++)
            {
                totalSize += grids[(byte)chars[i]].Width + kern;
            }
            return (int)(totalSize * scale);
        }


        /// <summary>
        /// Horizontal string calc
        /// For use with, inter alia, "Name: 123,456,789,123"
        /// </summary>
        /// <param name="batch">The screen's spritebatch</param>
        /// <param name="text">The string to be drawn</param>
        /// <param name="position">A location to draw the string</param>
        /// <param name="scale">Scale factor for the string</param>
        /// <param name="align">Whether or not to center the string around the x and y passed in position</param>
        /// <param name="color">The color with which to draw the font (e.g. Color.White)</param>
        public void DrawString(SpriteBatch batch, String text, Vector2 position, float scale, Justification align, Color color)
        {
            DrawString(batch, new float[text.Length], new Vector2[text.Length], text, position, scale, align, color);
        }

        /// <summary>
        /// Draw a fancy string, with a rotation and an offset for each character.
        /// </summary>
        /// <param name="batch">The screen's spritebatch</param>
        /// <param name="charAngles">Rotation of each character</param>
        /// <param name="charOffsets">Offset of each character</param>
        /// <param name="text">The string to be drawn</param>
        /// <param name="position">A location to draw the string</param>
        /// <param name="scale">Scale factor for the string</param>
        /// <param name="align">Whether or not to center the string around the x and y passed in position</param>
        /// <param name="color">The color with which to draw the font (e.g. Color.White)</param>
        public void DrawString(SpriteBatch batch, float[] charAngles, Vector2[] charOffsets, String text, Vector2 position, float scale, Justification align, Color color)
        {
            int size = 0;

            char[] chars = text.ToCharArray();

            if (charAngles == null)
            {
                charAngles = new float[chars.Length];
            }
            if (charOffsets == null)
            {
                charOffsets = new Vector2[chars.Length];
            }

            size = GetStringWidth(text, scale);


            switch (align)
            {
                case Justification.CENTER:
                    position -= new Vector2(size / 2, 0);
                    break;
                case Justification.RIGHT:
                    position -= new Vector2(size, 0);
                    break;
            }


            int posX = 0;

            for (int i = 0; i < chars.Length; i++)
            {
                int index = 0;
                if (isSplit)
                    index = ConvertToIndex((byte)chars[i]);
                // Draw letters
                if (image[index] != null)
                {
                    // Can draw stuff now!
                    batch.Draw(image[index],
                               position + new Vector2(posX, 0) + charOffsets[i] + scale * new Vector2(grids[(byte)chars[i]].Width, grids[(byte)chars[i]].Height) / 2,
                               grids[(byte)chars[i]], color,
                               charAngles[i], new Vector2(grids[(byte)chars[i]].Width / 2, grids[(byte)chars[i]].Height / 2), scale, SpriteEffects.None, 0);

                    posX += (int)((grids[(byte)chars[i]].Width + kern) * scale);
                }
            }
        }

        /// <summary>
        /// Draw a string stretched to fit within the given rectangle.
        /// </summary>
        /// <param name="batch">The screen's spritebatch</param>
        /// <param name="text">The string to be drawn</param>
        /// <param name="destination">A space to draw the string within (will scale down if necessary)</param>
        /// <param name="align">Whether or not to center the string around the x and y passed in position</param>
        /// <param name="color">The color with which to draw the font (e.g. Color.White)</param>
        public void DrawString(SpriteBatch batch, String text, Rectangle destination, Justification align, Color color)
        {
            int stringWidth = 0;
            int stringHeight = 0;

            char[] chars = text.ToCharArray();

            // Calculate string size
            for (int i = 0; i < chars.Length; i++)
            {
                stringWidth += grids[(byte)chars[i]].Width + kern;
                stringHeight = grids[(byte)chars[i]].Height;
            }

            // Calculate scalar
            float scale = Math.Min((float)destination.Height / stringHeight, (float)destination.Width / stringWidth);
            float yscale = (float)destination.Height / stringHeight;

            switch (align)
            {
                case Justification.CENTER:
                    destination.X = destination.X - (int)(stringWidth * scale) / 2 + destination.Width / 2;
                    break;
                case Justification.RIGHT:
                    destination.X = destination.X - (int)(stringWidth * scale) + destination.Width;
                    break;
            }

            int posX = 0;

            for (int i = 0; i < chars.Length; i++)
            {
                int index = 0;
                if (isSplit)
                    index = (byte)chars[i] - ASCII_FIRST;
                // Draw letters
                if (image[index] != null)
                {
                    batch.Draw(image[index],
                                new Rectangle(
                                    destination.X + posX,
                                    destination.Y,
                                    (int)(grids[(byte)chars[i]].Width * scale),
                                    (int)(grids[(byte)chars[i]].Height * yscale)
                                ),
                                grids[(byte)chars[i]], color, 0, Vector2.Zero, SpriteEffects.None, 0);

                    posX += (int)((grids[(byte)chars[i]].Width + kern) * scale);
                }
            }
        }
        #endregion


        private Rectangle GetGrid(char character)
        {

            if (isSplit)
            {
                if (image[ConvertToIndex((byte)character)] != null)
                {
                    return new Rectangle(0, 0, image[ConvertToIndex((byte)character)].Width, image[ConvertToIndex((byte)character)].Height);
                }
                else
                {
                    return Rectangle.Empty;
                }
            }
            else
            {
                return new Rectangle(
                    ((ConvertToIndex((byte)character) % tilesAcross) * (int)gridSize.X),
                    ((int)(Math.Floor(ConvertToIndex((byte)character) / (float)tilesAcross)) * (int)gridSize.Y),
                    (int)gridSize.X,
                    (int)gridSize.Y
                );
            }
        }
    }
}
