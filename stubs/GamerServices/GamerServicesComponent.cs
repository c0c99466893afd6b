// Stand-in for Microsoft.Xna.Framework.GamerServices.GamerServicesComponent: routes window text and frames to the Guide.
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Gives the Guide the text typed into the game window.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        /// <summary>
        /// Hooks the game window's text input.
        /// </summary>
        public GamerServicesComponent(Game game)
            : base(game)
        {
            game.Window.TextInput += (sender, e) => Guide.OnTextInput(e.Character, e.Key);
        }

        /// <summary>
        /// Lets the Guide close a finished keyboard.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            Guide.Update();
        }
    }
}
