// Stand-in for IndependentResolutionRendering.Resolution: draws a fixed virtual screen scaled and letterboxed into the window.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IndependentResolutionRendering
{
    /// <summary>
    /// Keeps the virtual screen size the game draws in and the window size, and gives the
    /// viewports and the sprite transform that fit one into the other, keeping its aspect ratio.
    /// </summary>
    public static class Resolution
    {
        static GraphicsDeviceManager deviceManager;
        static int virtualWidth = 1440, virtualHeight = 1080;

        /// <summary>
        /// Takes the device manager whose back buffer is drawn into.
        /// </summary>
        public static void Init(GraphicsDeviceManager manager)
        {
            deviceManager = manager;
        }

        /// <summary>
        /// Sets the size of the screen the game draws in.
        /// </summary>
        public static void SetVirtualResolution(int width, int height)
        {
            virtualWidth = width;
            virtualHeight = height;
        }

        /// <summary>
        /// Sets the window (back buffer) size.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullScreen)
        {
            deviceManager.PreferredBackBufferWidth = width;
            deviceManager.PreferredBackBufferHeight = height;
            deviceManager.IsFullScreen = fullScreen;
            deviceManager.ApplyChanges();
        }

        /// <summary>
        /// The sprite transform from virtual screen coordinates into the letterboxed viewport.
        /// </summary>
        public static Matrix getTransformationMatrix()
        {
            Viewport viewport = LetterboxViewport();
            return Matrix.CreateScale((float)viewport.Width / virtualWidth, (float)viewport.Height / virtualHeight, 1f);
        }

        /// <summary>
        /// Clears the whole back buffer to black and sets the letterboxed viewport.
        /// </summary>
        public static void BeginDraw()
        {
            FullViewport();
            deviceManager.GraphicsDevice.Clear(Color.Black);
            ResetViewport();
        }

        /// <summary>
        /// Sets the viewport to the whole back buffer.
        /// </summary>
        public static void FullViewport()
        {
            PresentationParameters pp = deviceManager.GraphicsDevice.PresentationParameters;
            deviceManager.GraphicsDevice.Viewport = new Viewport(0, 0, pp.BackBufferWidth, pp.BackBufferHeight);
        }

        /// <summary>
        /// Sets the viewport to the largest centred rectangle of the virtual screen's aspect ratio.
        /// </summary>
        public static void ResetViewport()
        {
            deviceManager.GraphicsDevice.Viewport = LetterboxViewport();
        }

        static Viewport LetterboxViewport()
        {
            PresentationParameters pp = deviceManager.GraphicsDevice.PresentationParameters;
            float aspect = (float)virtualWidth / virtualHeight;
            int width = pp.BackBufferWidth;
            int height = (int)(width / aspect + 0.5f);
            if (height > pp.BackBufferHeight)
            {
                height = pp.BackBufferHeight;
                width = (int)(height * aspect + 0.5f);
            }
            return new Viewport((pp.BackBufferWidth - width) / 2, (pp.BackBufferHeight - height) / 2, width, height);
        }
    }
}
