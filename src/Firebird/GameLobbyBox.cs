/*
 * Holds one listed game's settings and draws them as a single line of text in a lobby list, where
 * each row's place on screen comes from its ID.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Firebird.GameScreens.SelectionParts;

namespace Firebird
{
    class GameLobbyBox
    {
        private int ID;
        private string mapName;
        private int rounds;
        private int currentPlayers;
        private int maxPlayers;
        private string host;
        private bool isLocked;
        public string Password;
        public int ping;

        public GameLobbyBox(int id, int mapNum, int rounds, int currentPlayers, int maxPlayers, bool passworded, string host, int ping)
        {
            ID = id;
            // mapNum must be a valid index into LevelSelectRectangleGrid.MapNames; the name is
            // looked up once here rather than on every draw.
            mapName = LevelSelectRectangleGrid.MapNames[mapNum];
            this.rounds = rounds;
            this.currentPlayers = currentPlayers;
            this.maxPlayers = maxPlayers;
            isLocked = passworded;
            this.host = host;
            this.ping = ping;
         }

        public void Update()
        {
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            string toDisplay;
            toDisplay = "Host: " + host + " MapName: " + mapName + " Rounds: " + rounds + " Players: " + currentPlayers + "/" + maxPlayers;
            // A ping of -1 marks an unknown value and is shown as ???.
            if (ping != -1)
                toDisplay += " Ping: " + ping;
            else
                toDisplay += " Ping: ???";

            if (isLocked)
                toDisplay = "[LOCKED]" + toDisplay;

            // Both the screen size and the text size are divided by 3, so rows start around a
            // third across and down the screen. Each ID step moves a row 30 pixels lower, e.g. ID
            // 2 is drawn 60 pixels below ID 0.
            Vector2 position = new Vector2(Game1.ScreenWidth, Game1.ScreenHeight) / 3 - Game1.debugFont.MeasureString(toDisplay) / 3;
            position.Y += ID * 30;
            spriteBatch.DrawString(Game1.debugFont, toDisplay, position, Color.White);
        }
    }
}
