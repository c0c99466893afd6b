/*
 * Plots one value per call as a single green pixel in a scrolling graph texture, with a white
 * column marking the next write position. The full pixel array is kept in memory, indexed as x + y
 * * width, and is uploaded whole after each change.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Talmevik
{
    class FpsSampleGraph
    {
        Color bgcolor = new Color(0f, 0f, 0f, 0.6f);


        Texture2D render;
        int currentPoint;

        int width;

        int height;

        Color[] data;

        public Texture2D Image
        {
            get { return render; }
        }

        public FpsSampleGraph(GraphicsDevice device, int pwidth, int pheight)
        {
            width = pwidth;
            height = pheight;
            currentPoint = 0;
            render = new Texture2D(device, width, height);
            data = new Color[render.Width * render.Height];
        }

        public void Plot(float fps)
        {
            for (int y = 1; y < height - 1; y++)
                data[currentPoint + (y * width)] = bgcolor;

            if (!float.IsInfinity(fps))
                data[currentPoint + (height - 1 - Math.Min(59, (int)Math.Round(fps))) * width] = new Color(0, 255, 0);

            currentPoint += 1;
            
            if (currentPoint > width - 1)
                currentPoint = 0;
            
            for (int y = 0; y < height; y++)
                data[currentPoint + (y * width)] = Color.White;

            render.SetData(data);
        }

        public void EventHit(Color color)
        {
            // Targets the column just plotted, one left of the cursor, wrapping to the last
            // column.
            int point = currentPoint - 1;
            if (point < 0)
                point = width - 1;
            for (int y = 0; y < height; y++)
            {
                if (data[point + y*width] == bgcolor)
                    data[point + y*width] = color;
            }
            render.SetData(data);
        }
    }
}
