/*
 * Lays out the character-select boxes and moves a selection cursor between them while tracking
 * which boxes are taken. The constructor copies the layout settings and runs createGrid.
 * createGrid builds one box per player in rows of charactersPerLine and then appends a final
 * Options box. Each Move method takes the current index and returns the new one. The non-CharSel
 * moves only enter a box whose isUsed is false; they clear the old box's flag and set the new one,
 * so a cursor keeps other cursors out of its box.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Firebird.GameScreens.SelectionParts
{
    class CharacterSelectRectangleGrid : AbstractSelectionRectangleGrid
    {
        /// <summary>
        /// After construction this holds numPlayers player boxes followed by the Options box, so
        /// Count is numPlayers + 1.
        /// </summary>
        public List<CharactersBox> cBox;
        private int numPlayers = 4;

        public CharacterSelectRectangleGrid(int horRectSpacing, int vertRectSpacing, int charPerLine,
                                             int horNumber, int vertNumber, int charRectWidth, int charRectHeight)
        {
            this.horizontalRectSpacing = horRectSpacing;
            this.verticalRectSpacing = vertRectSpacing;
            this.charactersPerLine = charPerLine;
            charRectangle.Width = charRectWidth;
            charRectangle.Height = charRectHeight;
            // horNumber and vertNumber are the starting column and row counters, which createGrid
            // advances as it places boxes.
            this.horizontalNumber = horNumber;
            this.verticalNumber = vertNumber;
            cBox = new List<CharactersBox>();

            // createGrid appends to cBox without clearing it and changes the counters, so a second
            // call would add more boxes.
            createGrid();
        }
        // Creates the position and dimensional information of the rectangles.
        public override void createGrid()
        {
            //Set starting position to the center of the level select grid
            //Accounts for the size of rectangles so that grid is centered
            rectanglePosition.X = (Game1.ScreenWidth / 2) - charRectangle.Width;
            // Starts one box width left of and one box height above the screen centre.
            rectanglePosition.Y = (Game1.ScreenHeight / 2) - charRectangle.Height;

            //New position used to position each rectangle
            newRectanglePosition.X = rectanglePosition.X;
            newRectanglePosition.Y = rectanglePosition.Y;

            // The number of rectangles depends on the number of players
            for (int i = 0; i < numPlayers; i++)
            {
                //When column of rectangles is done, make a new line
                if (horizontalNumber == charactersPerLine)
                {
                    // Starts a new row once a line is full. For example, with charactersPerLine 2
                    // and horNumber 0, boxes 0 and 1 fill the first row, and box 2 wraps to column
                    // 0 of the next row.
                    newRectanglePosition.Y += charRectangle.Height;
                    newRectanglePosition.X = rectanglePosition.X;
                    horizontalNumber = 0;
                    verticalNumber++;
                }

                if (i < numPlayers)
                {
                    cBox.Add(new CharactersBox(null));
                        
                    // Set the size of each box.
                    cBox[i].SetRectangleSize(charRectangle.Width, charRectangle.Height); 
                    //  Set the position of a rectangle after the first.
                    cBox[i].rect.X = (int)newRectanglePosition.X-85;
                    cBox[i].rect.Y = (int)newRectanglePosition.Y-67;
                    // X = rowStartX − 85 + width × column. The next block then adds
                    // horizontalRectSpacing × column, so with width 100, spacing 20 and column 2
                    // the offset is 200 + 40 = 240.
                    cBox[i].rect.X = cBox[i].rect.X + (this.charRectangle.Width * this.horizontalNumber);
                    // Y gets both the row's height step from the wrap and verticalRectSpacing ×
                    // verticalNumber.
                    cBox[i].rect.Y = cBox[i].rect.Y + (this.verticalRectSpacing * this.verticalNumber);
                }

                if (horizontalNumber < charactersPerLine)
                {
                    cBox[i].rect.X = cBox[i].rect.X + (this.horizontalRectSpacing * this.horizontalNumber);
                    // Advances the column after the box's spacing has been applied, so the first
                    // box in each row gets no extra spacing.
                    horizontalNumber++;
                }
            }

            // Create the last box that will have the Options texture.
            cBox.Add(new CharactersBox("Menu//Character//Frames//OptionsFrame"));
        }

        // No need to draw, texture file is declared and drawn in the CharacterSelectionScreen
        public override void Draw(SpriteBatch sb, Color alpha, Texture2D[] mapImages)
        {
        }
        /*
         *  Moves the selector according to whether or not a selectionBox is selected already.
         */
        public int MoveLeft(int currentSelection)
        {
            // Stays in place at index 0 or when the box to the left is taken.
            if (currentSelection > 0)
            {
                if (cBox[currentSelection-1].isUsed == false)
                {
                    cBox[currentSelection].isUsed = false;
                    cBox[currentSelection-1].isUsed = true;
                    return currentSelection-1;
                }
                else
                {
                    return currentSelection;
                }
            }
            else
            {
                return currentSelection;
            }
        }
        /// <summary>
        /// Moves without reading or changing isUsed, so several cursors can point at the same box.
        /// </summary>
        public int MoveLeftCharSel(int currentSelection)
        {
            if (currentSelection > 0)
            {
                return currentSelection - 1;
            }
            else
            {
                return currentSelection;
            }
        }
        public int MoveRightCharSel(int currentSelection)
        {
            // The bound includes the Options box, so the cursor can reach the last index.
            if (currentSelection < cBox.Count-1)
            {
                return currentSelection + 1;
            }
            else
            {
                return currentSelection;
            }
        }
        public int MoveRight(int currentSelection)
        {
            if (currentSelection < cBox.Count-1)
            {
                if (cBox[currentSelection + 1].isUsed == false)
                {
                    cBox[currentSelection].isUsed = false;
                    cBox[currentSelection + 1].isUsed = true;
                    return currentSelection + 1;
                }
                else
                {
                    return currentSelection;
                }
            }
            else
            {
                return currentSelection;
            }
        }
        public int MoveUp(int currentSelection)
        {
            // Moves up by one row length. For example, with charactersPerLine 2, index 3 goes to
            // 1, but index 1 stays because it is in the first row.
            if (currentSelection >= charactersPerLine)
            {
                if (cBox[(currentSelection - charactersPerLine)].isUsed == false)
                {
                    cBox[currentSelection].isUsed = false;
                    cBox[(currentSelection - charactersPerLine)].isUsed = true;
                    currentSelection -= charactersPerLine;
                    return currentSelection;
                }
                else
                {
                    return currentSelection;
                }
            }
            else
            {
                return currentSelection;
            }
        }
        public int MoveDown(int currentSelection)
        {
            // Allowed only when index + charactersPerLine is still inside the list. For example,
            // with Count 5 and charactersPerLine 2, index 2 moves to 4 (the Options box), while
            // index 3 stays.
            if (currentSelection < (cBox.Count - charactersPerLine))
            {
                if (cBox[currentSelection + charactersPerLine].isUsed == false)
                {
                    cBox[currentSelection].isUsed = false;
                    cBox[currentSelection + charactersPerLine].isUsed = true;
                    currentSelection += charactersPerLine;
                    return currentSelection;
                }
                else
                {
                    return currentSelection;
                }
            }
            else
            {
                return currentSelection;
            }
        }
        /*
         * Moves the selector anywhere it wants.  Used for Touch.
         */
        public int MoveAnywhere(int currentSelection, int newSelection)
        {
            // Indexes past the end are clamped to the last box, the Options box.
            if (newSelection > cBox.Count - 1)
                newSelection = cBox.Count - 1;
            // If the target is taken, the old index is returned unchanged and no flags are
            // altered.
            if (cBox[newSelection].isUsed == false)
            {
                cBox[currentSelection].isUsed = false;
                cBox[newSelection].isUsed = true;
                return newSelection;
            }
            else
            {
                return currentSelection;
            }
        }

    }
}
