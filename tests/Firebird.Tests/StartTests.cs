/*
 * Tests that start a real Game1 and check the first screens, the bitmap font's measuring and
 * drawing, and the F1 profiling overlay. Each test creates and disposes its own game and reads
 * static state such as Game1.screenManager, Game1.font and FpsCounter.toggled, so at least one
 * frame is run before that state is used. DrawnColumns draws a callback onto an offscreen target
 * and reads back which columns it coloured, and the font tests make their checks on that
 * horizontal extent.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Firebird;
using Firebird.GameScreens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Talmevik;
using Xunit;

namespace Firebird.Tests
{
    public class StartTests
    {
        [Fact]
        public void GameStartsWithSplashOverMainMenu()
        {
            using (Game1 game = new Game1())
            {
                // After thirty frames, MainMenu must be at the bottom of the screen stack, a
                // Splash must be somewhere in the stack, and log.txt must report that content has
                // loaded.
                for (int i = 0; i < 30; i++)
                    game.RunOneFrame();

                var screens = Game1.screenManager.GetScreens();
                Assert.IsType<MainMenu>(screens[0]);
                Assert.Contains(screens, s => s is Splash);
                Assert.Contains("Content loaded", File.ReadAllText("log.txt"));
            }
        }

        // The first and last columns that the drawing covers on an 800 x 600 target, or -1.
        private static int[] DrawnColumns(Game1 game, Action<SpriteBatch> draw)
        {
            using (RenderTarget2D target = new RenderTarget2D(game.GraphicsDevice, 800, 600))
            using (SpriteBatch batch = new SpriteBatch(game.GraphicsDevice))
            {
                game.GraphicsDevice.SetRenderTarget(target);
                game.GraphicsDevice.Clear(Color.Transparent);
                batch.Begin();
                draw(batch);
                batch.End();
                // Drawing goes back to the back buffer before the target's pixels are read.
                game.GraphicsDevice.SetRenderTarget(null);
                Color[] pixels = new Color[800 * 600];
                target.GetData(pixels);
                // The target was cleared to transparent, so any alpha above zero marks drawn
                // output; pixel index i lies in column i % 800, so index 1601 is column 1.
                int[] columns = Enumerable.Range(0, pixels.Length).Where(i => pixels[i].A > 0).Select(i => i % 800).ToArray();
                // A {-1, -1} result means nothing was drawn.
                return columns.Length == 0 ? new[] { -1, -1 } : new[] { columns.Min(), columns.Max() };
            }
        }

        [Fact]
        public void BitmapFont_MeasuresWholeGlyphs_AlignsRight_RotatesAboutTheGlyph_AndSkipsMissingImages()
        {
            using (Game1 game = new Game1())
            {
                game.RunOneFrame();

                Color[] glyph = new Color[56 * 64];
                game.Content.Load<Texture2D>("Font/65").GetData(glyph);
                int[] opaque = Enumerable.Range(0, glyph.Length).Where(i => glyph[i].A > 0).Select(i => i % 56).ToArray();
                // The expected width of "A" at scale 1 is the opaque column span of its 56 x 64
                // texture plus kern; opaque columns 4 to 51 would give 48 + kern.
                Assert.Equal(opaque.Max() - opaque.Min() + 1 + BitmapFont.kern, Game1.font.GetStringWidth("A", 1));

                // Half height: drawn at half scale against the box's right edge.
                int[] drawn = DrawnColumns(game, batch => Game1.font.DrawString(batch, "AA", new Rectangle(100, 100, 600, 32),
                    BitmapFont.Justification.RIGHT, Color.White));
                // The box spans columns 100 to 699, so right alignment must end the last opaque
                // column within kern of that edge.
                Assert.InRange(drawn[1], 700 - BitmapFont.kern, 699);

                BitmapFont sheet = new BitmapFont("Menu/ControlsScreen/Controls", false);
                sheet.LoadContent(game.Content);
                // With a rotation of pi about the glyph, the sheet glyph must stay in columns 99
                // to 180 instead of swinging to the left of its position.
                drawn = DrawnColumns(game, batch => sheet.DrawString(batch, new[] { MathHelper.Pi }, null, "A", new Vector2(100, 100), 1,
                    BitmapFont.Justification.LEFT, Color.White));
                Assert.InRange(drawn[0], 99, 101);
                Assert.InRange(drawn[1], 178, 180);

                // A copy of the font without texture "66" leaves "B" with no image, and "A" must
                // still be drawn within one glyph width of the left edge.
                Directory.CreateDirectory("Content/FontWithoutB");
                foreach (string file in Directory.GetFiles("Content/Font").Where(f => Path.GetFileNameWithoutExtension(f) != "66"))
                    File.Copy(file, Path.Combine("Content/FontWithoutB", Path.GetFileName(file)), true);
                BitmapFont split = new BitmapFont("FontWithoutB", true);
                split.LoadContent(game.Content);
                drawn = DrawnColumns(game, batch => split.DrawString(batch, "BA", new Rectangle(100, 100, 600, 64),
                    BitmapFont.Justification.LEFT, Color.White));
                Assert.InRange(drawn[0], 100, 100 + 56);
            }
        }

        [Fact]
        public void F1Overlay_DrawsATimedPartAsABarInTheProfilePanel()
        {
            using (Game1 game = new Game1())
            {
                game.RunOneFrame();
                // The overlay draws only while toggled, and the flag is static, so it is cleared
                // again after Draw.
                FpsCounter.toggled = true;
                int handle = FpsCounter.StartProfile(Color.Red, "Timed Part", ProfileType.UPDATE);
                // The sleep gives the timed part a nonzero duration, so its bar has visible width.
                Thread.Sleep(20);
                FpsCounter.EndProfile(handle);

                game.GraphicsDevice.Clear(Color.Black);
                FpsCounter.Draw();
                FpsCounter.toggled = false;
                Color[] screen = new Color[game.GraphicsDevice.PresentationParameters.BackBufferWidth
                    * game.GraphicsDevice.PresentationParameters.BackBufferHeight];
                game.GraphicsDevice.GetBackBufferData(screen);
                // Any red pixel shows that the part's bar was drawn in its own colour.
                Assert.Contains(Color.Red, screen);
            }
        }
    }
}
