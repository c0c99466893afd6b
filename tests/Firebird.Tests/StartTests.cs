using System.IO;
using System.Threading;
using Firebird;
using Firebird.GameScreens;
using Microsoft.Xna.Framework;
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
                for (int i = 0; i < 30; i++)
                    game.RunOneFrame();

                var screens = Game1.screenManager.GetScreens();
                Assert.IsType<MainMenu>(screens[0]);
                Assert.Contains(screens, s => s is Splash);
                Assert.Contains("Content loaded", File.ReadAllText("log.txt"));
            }
        }

        [Fact]
        public void F1Overlay_DrawsATimedPartAsABarInTheProfilePanel()
        {
            using (Game1 game = new Game1())
            {
                game.RunOneFrame();
                FpsCounter.toggled = true;
                int handle = FpsCounter.StartProfile(Color.Red, "Timed Part", ProfileType.UPDATE);
                Thread.Sleep(20);
                FpsCounter.EndProfile(handle);

                game.GraphicsDevice.Clear(Color.Black);
                FpsCounter.Draw();
                FpsCounter.toggled = false;
                Color[] screen = new Color[game.GraphicsDevice.PresentationParameters.BackBufferWidth
                    * game.GraphicsDevice.PresentationParameters.BackBufferHeight];
                game.GraphicsDevice.GetBackBufferData(screen);
                Assert.Contains(Color.Red, screen);
            }
        }
    }
}
