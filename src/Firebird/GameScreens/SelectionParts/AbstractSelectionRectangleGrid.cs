namespace Firebird.GameScreens.SelectionParts
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System.Collections.Generic;



    abstract class AbstractSelectionRectangleGrid
    {
        #region Fields

        /// <summary>
        /// top left and modified versions of it
        /// </summary>
        protected Vector2 rectanglePosition, newRectanglePosition;

        /// <summary>
        /// vertical and  horizontal spacing
        /// </summary>
        protected int verticalRectSpacing, charactersPerLine, horizontalRectSpacing;
        
        /// <summary>
        /// List containing the all the rectangles
        /// </summary>
        public List<SelectionRectangle> rectList;

        /// <summary>
        /// rectangles to contain the pictures of the characters
        /// </summary>
        protected Rectangle charRectangle;
        
        protected int horizontalNumber, verticalNumber;

        #endregion

        /// <summary>
        /// A method to create a grid using the various sections of the rectangle.
        /// </summary>
        public abstract void createGrid();

        /// <summary>
        /// A method to draw the grid. Requirements may differ on concrete classes.
        /// </summary>
        /// <param name="sb">Spritebatch with which to draw the selection rectangles</param>
        /// <param name="color">Color to render the rectangles</param>
        public abstract void Draw(SpriteBatch sb, Color color, Texture2D[] mapImages);        
    }

}
