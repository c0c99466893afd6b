/*
 * Edits one set of local match settings that is shared across the program, through a popup menu.
 * MatchOptions holds the values. LocalMatchConfig keeps a single static instance that every screen
 * instance reads and writes, so changes remain after the screen exits. Input moves a cursor over
 * five rows: the mode-dependent modifier, hits to defeat, and one row per game type. Left, right
 * or select adjusts the row under the cursor, and Draw renders the same rows from the same
 * position table. Game type rows use their array index as the GameType value.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Talmevik;

namespace Firebird.GameScreens
{
	/// <summary>
	/// GameTypeModifier has no single meaning: gameModifierString reads it as rounds to win in
	/// Deathmatch, minutes of time limit in TimeAttack and lives in Survival.
	/// </summary>
	class MatchOptions
	{
		public int GameTypeModifier;
		public int HitsToKill;
		public bool FriendlyFireOn;
		public GameType Mode;

		public MatchOptions()
		{
			// Defaults give a three-minute TimeAttack match with three hits to defeat and friendly
			// fire off.
			GameTypeModifier = 3;
			HitsToKill = 3;
			FriendlyFireOn = false;
			Mode = GameType.TimeAttack;
		}

		public MatchOptions(int GameTypeModifier, int HitsToKill, bool FriendlyFireOn, GameType Mode)
		{
			this.GameTypeModifier = GameTypeModifier;
			this.HitsToKill = HitsToKill;
			this.FriendlyFireOn = FriendlyFireOn;
			this.Mode = Mode;
		}

		
	}
	class LocalMatchConfig : GameScreen
	{
		/// <summary>
		/// Row indices into options; rows from OPTION_MODE_FIRST on map one-to-one to GameTypes
		/// entries, so with three types the valid cursor values are 0 to 4.
		/// </summary>
		const int OPTION_ROUNDS = 0;
		const int OPTION_HITS = 1;
		const int OPTION_MODE_FIRST = 2;
		static string[] GameTypes;

		public static MatchOptions matchOptions = new MatchOptions();

		private int currentMenuOption;
		private Vector2[] options;
		private Texture2D bg;
		private Texture2D selectionFrame;
		private Texture2D pixel;
		private Vector2 frameOffset = new Vector2(-40, -24);
		private Vector2 valueOffset = new Vector2(300, 0);

		public LocalMatchConfig()
		{
			GameTypes = new string[] { "Deathmatch", "TimeAttack", "Survival" };
			// Positions double as the cursor table: mode rows land at y 600, 680 and 760, below
			// the Game Mode label drawn at y 500.
			options = new Vector2[2 + GameTypes.Length];
			options[OPTION_ROUNDS] = new Vector2(425, 320);
			options[OPTION_HITS] = new Vector2(425, 400);
			for (int i = 0; i < GameTypes.Length; i++)
			{
				options[OPTION_MODE_FIRST + i] = new Vector2(475, 600 + 80 * i);
			}

			// Draw does not clear the screen; it only lays a half-transparent black layer over
			// what is already there.
			IsPopup = true;
		}

		public override void LoadContent()
		{
			InputState.LockMouse = true;
			bg = Game1.content.Load<Texture2D>("Menu/Networking/NetworkingUI-Paper");
			selectionFrame = Game1.content.Load<Texture2D>("Menu/Networking/NetworkingUI-SmallFrame");

			// Builds a 2x2 white texture so that Draw can fill any rectangle in any tint, for both
			// the dimming layer and the selected-mode marker; bg must be loaded first because its
			// GraphicsDevice creates it.
			Color[] colors = new Color[2 * 2];
            for (int i = 0; i < colors.Length; i++)
                colors[i] = Color.White;
            pixel = new Texture2D(this.bg.GraphicsDevice, 2, 2);
            pixel.SetData(colors);
		
			currentMenuOption = 0;
		}

		public override void UnloadContent()
		{
			// Only the generated pixel texture is disposed here; the two textures loaded through
			// the content manager stay with it.
			pixel.Dispose();
		}

		public override void HandleInput(InputState input)
		{
			// Select acts like pressing right, so on a mode row it picks that mode and on a number
			// row it adds one.
			if (input.IsMenuSelect(ControllingPlayer))
			{
				MusicManager.PlaySound("Menu_Select");
				changeMenuOption(true);
			}
			if (input.IsMenuDown(ControllingPlayer))
			{
				// Moving past either end clamps the cursor and stays silent, so the move sound
				// only plays when the cursor actually changes row.
				++currentMenuOption;
				if (currentMenuOption >= options.Length)
				{
					currentMenuOption = options.Length - 1;
				}
				else
				{
					MusicManager.PlaySound("Menu_Move");
				}
			}
			if (input.IsMenuUp(ControllingPlayer))
			{
				--currentMenuOption;
				if (currentMenuOption < 0)
				{
					currentMenuOption = 0;
				}
				else
				{
					MusicManager.PlaySound("Menu_Move");
				}
			}
			if (input.IsMenuRight(ControllingPlayer))
			{
				changeMenuOption(true);
			}
			if (input.IsMenuLeft(ControllingPlayer))
			{
				changeMenuOption(false);
			}
			PlayerIndex pi;
			// Cancel, Start and the cycle-team button all close the screen; every change is
			// already written to matchOptions, so nothing is saved on exit.
			if (input.IsMenuCancel(ControllingPlayer) || input.IsNewButtonPress(Buttons.Start, ControllingPlayer, out pi) ||
				input.IsMenuCycleTeam(ControllingPlayer))
			{
				ExitScreen();
			}
			base.HandleInput(input);
		}

		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
		}

		public override void Draw(GameTime gameTime)
		{	
			SpriteBatch batch = ScreenManager.SpriteBatch;
			batch.Draw(pixel, new Rectangle(0, 0, Game1.ScreenWidth, Game1.ScreenHeight), new Color(0f, 0f, 0f, 0.5f));
			batch.Draw(bg, new Vector2(Game1.ScreenWidth, Game1.ScreenHeight) / 2 - new Vector2(bg.Width, bg.Height) / 2, null, Color.White, 0, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
			Game1.font.DrawString(batch, "OPTIONS", new Vector2(Game1.ScreenWidth / 2 - 25, 200), 0.7f, BitmapFont.Justification.CENTER, Color.White);
			// The frame sits at the current row shifted 40 left and 24 up, drawn at 0.7 scale.
			batch.Draw(selectionFrame, options[currentMenuOption] + frameOffset, null, Color.White, 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 1f);

			Game1.font.DrawString(batch, gameModifierString(), options[OPTION_ROUNDS], 0.55f, BitmapFont.Justification.LEFT, Color.White);
			Game1.font.DrawString(batch, "Hits to Defeat: " + matchOptions.HitsToKill.ToString(), options[OPTION_HITS], 0.55f, BitmapFont.Justification.LEFT, Color.White);
			
			Game1.font.DrawString(batch, "Game Mode:", new Vector2(450, 500), 0.6f, BitmapFont.Justification.LEFT, Color.White);
			for (int i = 0; i < GameTypes.Length; i++)
			{
				Game1.font.DrawString(batch, TitleCase(GameTypes[i]), options[OPTION_MODE_FIRST + i], 0.55f, BitmapFont.Justification.LEFT, Color.White);
				// Marks the selected mode with an 8x8 black square 15 pixels left of its label,
				// comparing the row index directly with the enum value.
				if (i == (int)matchOptions.Mode)
				{
					batch.Draw(pixel, new Rectangle((int)options[OPTION_MODE_FIRST + i].X - 15, (int)options[OPTION_MODE_FIRST + i].Y + 5, 8, 8), Color.Black);
				}
			}
		}

		/// <summary>
		/// Upper-cases the first character and lowers the rest, e.g. TimeAttack becomes Timeattack;
		/// an empty string would make Substring throw.
		/// </summary>
		private String TitleCase(String s)
		{
			return s.Substring(0, 1).ToUpper() + s.Substring(1).ToLower();
		}
		private void changeMenuOption(bool pressedRight)
		{
			switch (currentMenuOption)
			{
				case OPTION_ROUNDS:
					if (pressedRight)
						matchOptions.GameTypeModifier++;
					else
						matchOptions.GameTypeModifier--;
					// Numeric rows only have a lower bound of 1; pressing left at 1 leaves the
					// value at 1.
					if (matchOptions.GameTypeModifier < 1)
						matchOptions.GameTypeModifier = 1;
					break;
				case OPTION_HITS:
					if (pressedRight)
						matchOptions.HitsToKill++;
					else
						matchOptions.HitsToKill--;
					if (matchOptions.HitsToKill < 1)
						matchOptions.HitsToKill = 1;
					break;
				default:
					// Any other row is a mode row; row 3 gives (GameType)1, and left and right set
					// the same mode as select.
					matchOptions.Mode = (GameType)(currentMenuOption - OPTION_MODE_FIRST);
					break;
			}
		}

		private string gameModifierString()
		{
			// The label follows the current mode, so switching mode relabels the same value: 3
			// reads as 3:00 in TimeAttack and as 3 lives in Survival.
			switch (matchOptions.Mode)
			{
				case GameType.Deathmatch:
					return "Rounds to Win:  " + matchOptions.GameTypeModifier;
				case GameType.TimeAttack:
					return "Time Limit:     " + matchOptions.GameTypeModifier + ":00";
				case GameType.Survival:
					return "Lives:          " + matchOptions.GameTypeModifier;
			}
			return "error";
		}

		private string gameTypeDescription()
		{
			// Returns a multi-line description of the current mode with embedded line breaks.
			switch (matchOptions.Mode)
			{
				case GameType.Deathmatch:
					return "Win each round by being \nthe last surviving wizard.  \nWizards respawn at the \nbeginning of each round.";
				case GameType.TimeAttack:
					return "Get as many kills as \nyou can within the \ntime limit.";
				case GameType.Survival:
					return "Be the last survivng  \nwizard with the given \namount of lives. ";
			}
			return "error";
		}
	}
}
