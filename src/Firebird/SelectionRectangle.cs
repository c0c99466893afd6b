/*
 * Pairs a display name, an image name and a file name with a rectangle, an optional texture and
 * scale values for one selectable item. Callers position and size the rectangle through the
 * setters or the public field.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Firebird {
    class SelectionRectangle {
        /*--CONSTRUCTOR--*/
        public SelectionRectangle(string name, string image, string filename) {
            this.name = name;
            this.image = image;
            this.filename = filename;
        }

        /*--PUBLIC METHODS--*/
        public string GetImage() {
            return image;
        }

        public void SetRectanglePosition(int x, int y) {
            rect.X = x;
            rect.Y = y;
        }

        /// <summary>
        /// Resizing also resets scale to 1 and currentScale to 0.
        /// </summary>
        public void SetRectangleSize(int width, int height) {
            rect.Width = width;
            rect.Height = height;
            scale = 1;
            currentScale = 0;
        }

		public Rectangle GetRectangle() {
			return rect;
		}

        /*--MEMBER VARIABLES--*/
        public Texture2D rectangleImage;
        protected string image;

        public Rectangle rect;

        public int scale;

        public string name { get; private set; }

        public float currentScale;

        public string filename;
    }
}
