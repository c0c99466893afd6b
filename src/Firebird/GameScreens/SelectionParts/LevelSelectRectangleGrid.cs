/*
 * Reads up to five level entries from LevelData/uselevels.txt into static arrays once, when the
 * type is first used. Each instance then lays out five selection rectangles, each labelled with a
 * map name and tied to a level file. In trial mode, entries flagged as locked use the locked
 * image. The constructor stores the layout values, builds the grid and then loads each rectangle's
 * texture. Draw paints each map preview shrunk and centred on its rectangle, then draws the frame
 * over it. The Move methods turn directional input into a new selection index.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Firebird.GameScreens.SelectionParts
{
    class LevelSelectRectangleGrid : AbstractSelectionRectangleGrid
    {
        public static string[] MapNames;
        public static string[] FileNames;
        public static bool[] Lock;
        public static Dictionary<string, string> songs;

        static LevelSelectRectangleGrid()
        {
            // An exception thrown here reaches callers as a TypeInitializationException on first
            // use of the class.
            StreamReader reader = new StreamReader(TitleContainer.OpenStream(@"LevelData/uselevels.txt"));
            FileNames = new string[5];
            songs = new Dictionary<string, string>();
            MapNames = new string[5];
            Lock = new bool[5];
            int i = 0;
            // At most five lines are read; if the file has fewer, the remaining slots stay null
            // and false.
            while (!reader.EndOfStream && i < 5)
            {
                try {
                    string line = reader.ReadLine();
                    // Each line holds file;song;map name;lock flag, so "a.xml;b.mp3;Name;true"
                    // gives the file "LevelData/a.xml" and the song "Audio/b".
                    string[] sub; sub = line.Split(';');
                    FileNames[i] = "LevelData/" + sub[0];
                    // Songs are keyed by the full level path. A duplicate file name makes Add
                    // throw, and a missing field throws as an index error; both become a
                    // FormatException.
                    songs.Add(FileNames[i], "Audio/" + sub[1].Split('.')[0]);
                    MapNames[i] = sub[2];
                    // Only the exact lowercase text "true" locks an entry.
                    Lock[i] = sub[3].Equals("true");
                    i++;
                }catch(Exception e){
                    // The reader is closed here because the Close after the loop is never reached
                    // once an exception is rethrown.
                    reader.Close();
                    throw new FormatException("Invaid syntax in uselevels.txt file: " + e.Message);
                }
            }
            reader.Close();
        }

        /// <summary>
        /// Constructor that requires parameters to create a grid
        /// </summary>
        /// <param name="horRectSpacing">Horizontal Rectangle Spacing</param>
        /// <param name="vertRectSpacing">Vertical Rectangle Spacing</param>
        /// <param name="charPerLine">Maximum Number of Characters in one line</param>
        /// <param name="horNumber">Rectangles per line</param>
        /// <param name="vertNumber">Number of lines</param>
        /// <param name="charRectWidth">Width of the rectangle</param>
        /// <param name="charRectHeight">Height of the rectangle</param>
        public LevelSelectRectangleGrid(int horRectSpacing, int vertRectSpacing, int charPerLine, int horNumber, int vertNumber, int charRectWidth, int charRectHeight)
        {
            horizontalRectSpacing = horRectSpacing;
            verticalRectSpacing = vertRectSpacing;
            charactersPerLine = charPerLine;
            charRectangle.Width = charRectWidth;
            charRectangle.Height = charRectHeight;
            horizontalNumber = horNumber;
            verticalNumber = vertNumber;
            // createGrid appends to rectList, so the list must exist first; textures are loaded
            // afterwards because the rectangles are only created there.
            rectList = new List<SelectionRectangle>();
            createGrid();

            foreach (SelectionRectangle rect in rectList)
            {
                rect.rectangleImage = Game1.content.Load<Texture2D>(rect.GetImage());
            }
        }

        /// <summary>
        /// Creates the grid of rectangles using horizontal and vertical layout numbers
        /// </summary>
        public override void createGrid()
        {
            int horGap = 2;
            int vertGap = 2;
            int maxHorNumber = 1;
            // Example: width 100, charactersPerLine 3 and horizontalRectSpacing 20 give X = (300 +
            // 40) / 2 = 170.
            rectanglePosition.X = ((charRectangle.Width * charactersPerLine) + (horizontalRectSpacing * horGap)) / 2;
            rectanglePosition.Y = (charRectangle.Height / 2) +
                (Game1.ScreenHeight / 2) - (((charRectangle.Height * vertGap) + (verticalRectSpacing * maxHorNumber)) / 2);
            newRectanglePosition.X = rectanglePosition.X;
            newRectanglePosition.Y = rectanglePosition.Y;

            // Always builds five entries to match the static arrays.
            for (int i = 0; i < 5; i++)
            {
                // horizontalNumber and verticalNumber start from the constructor arguments and act
                // as column and row counters. With 3 per line and a start of 0, entries 0 to 2
                // form row 0 and entries 3 and 4 wrap to row 1, starting at 1.5 ×
                // rectanglePosition.X.
                if (horizontalNumber == charactersPerLine)
                {
                    newRectanglePosition.Y += charRectangle.Height;
                    newRectanglePosition.X = rectanglePosition.X + (rectanglePosition.X * 0.5f);
                    horizontalNumber = 0;
                    verticalNumber += 1;
                }

                rectList.Add(new SelectionRectangle(MapNames[i], (Game1.IsTrialMode && Lock[i]) ? "Menu\\Level\\selectRectangleLocked" : "Menu\\Level\\selectRectangle", FileNames[i]));
                rectList[i].SetRectangleSize(charRectangle.Width, charRectangle.Height);
                rectList[i].rect.X = (int)newRectanglePosition.X;
                rectList[i].rect.Y = (int)newRectanglePosition.Y;
                // X becomes the row start plus column × (width + horizontalRectSpacing), with the
                // spacing part added below; Y adds row × verticalRectSpacing.
                rectList[i].rect.X += charRectangle.Width * horizontalNumber;
                rectList[i].rect.Y += verticalRectSpacing * verticalNumber;

                if (horizontalNumber < charactersPerLine)
                {
                    rectList[i].rect.X += horizontalRectSpacing * horizontalNumber;
                    horizontalNumber += 1;
                }
            }
        }

        public override void Draw(SpriteBatch sb, Color screenAlpha, Texture2D[] mapImages)
        {
            // i indexes mapImages in step with rectList, so mapImages needs at least as many
            // entries as the grid.
            int i = 0;
            foreach (SelectionRectangle rect in rectList)
            {
                Vector2 offset = new Vector2((rectList[i].rectangleImage.Width) / 2, (rectList[i].rectangleImage.Height) / 2);
                Rectangle rectangle = rectList[i].rect;
                Point rectOriginal = new Point(rectangle.X, rectangle.Y);
                // The preview is scaled to 65% and shifted so its centre lands on rect.X/Y, so
                // 200×100 at (300,200) becomes 130×65 at (235,168).
                rectangle.Width = (int)(rectangle.Width * 0.65f);
                rectangle.Height = (int)(rectangle.Height * 0.65f);
                rectangle.X = rectOriginal.X - (rectangle.Width / 2);
                rectangle.Y = rectOriginal.Y - (rectangle.Height / 2);
                sb.Draw(mapImages[i],
                        rectangle,
                        null, Color.White);
                // The frame uses half its texture size as the origin, so it is also centred on
                // rect.X/Y, at layer depth 0.2.
                sb.Draw(rect.rectangleImage, rectList[i].rect, null, screenAlpha, 0, offset, SpriteEffects.None, 0.2f);
                i += 1;
            }
        }

        /// <summary>
        /// Stops at index 0.
        /// </summary>
        public int MoveLeft(int currentSelection)
        {
            if (currentSelection > 0)
                return --currentSelection;
            return currentSelection;
        }

        /// <summary>
        /// Stops at the last rectangle.
        /// </summary>
        public int MoveRight(int currentSelection)
        {
            if (currentSelection < rectList.Count - 1)
                return ++currentSelection;
            else
                return currentSelection;
        }

        /// <summary>
        /// Moves back a full row, but only when the selection is not in the first row.
        /// </summary>
        public int MoveUp(int currentSelection)
        {
            if (currentSelection >= charactersPerLine)
            {
                currentSelection -= charactersPerLine;
                return currentSelection;
            }
            return currentSelection;
        }

        public int MoveDown(int currentSelection)
        {
            // Index 2 jumps straight to 4. Otherwise the selection moves down a row only if one
            // exists: with 3 per line and 5 rectangles, 0 goes to 3, 1 goes to 4, and 3 stays.
            if (currentSelection == 2)
            {
                currentSelection = 4;
                return currentSelection;
            }
            if (currentSelection < rectList.Count - charactersPerLine)
            {
                currentSelection += charactersPerLine;
                return currentSelection;
            }
            return currentSelection;
        }
    }
}
