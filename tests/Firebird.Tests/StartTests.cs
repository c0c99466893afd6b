using System.IO;
using Firebird;
using Firebird.GameScreens;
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
    }
}
