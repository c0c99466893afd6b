/*
 * Drives the local-match setup screens with simulated key presses on player one's keyboard, then
 * checks the player slots, the screen stack and the match options. Each test builds a fresh Game1
 * and runs it for one frame. It then clears the static player slots and match options and pushes a
 * CharacterSelect onto the shared screen manager. Press sends each key to whichever screen is on
 * top at that moment, so a key that opens another screen sends the following keys there. Dispose
 * turns trial mode back on and resets the statics so the next test starts the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Firebird;
using Firebird.GameScreens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Talmevik;
using Xunit;

// Local match setup as player one runs it from the keyboard: character select, match options, level select.
public class SetupTests : IDisposable
{
    private readonly Game1 game;
    private readonly CharacterSelect select;
    /// <summary>
    /// One InputState serves every press; Press overwrites only index 0 of its keyboard state
    /// arrays.
    /// </summary>
    private readonly InputState input = new InputState();

    public SetupTests()
    {
        game = new Game1();
        // A Game1 disposed earlier in this process shut the sound system down; a new sound starts it again.
        new SoundEffect(new byte[4], 44100, AudioChannels.Mono).Dispose();
        game.RunOneFrame();
        // Players and match options are static, so they are reset here and again in Dispose;
        // otherwise one test's slots and options would carry into the next.
        CharacterSelect.players.Clear();
        LocalMatchConfig.matchOptions = new MatchOptions();
        select = new CharacterSelect();
        Game1.screenManager.AddScreen(select, PlayerIndex.One);
    }

    public void Dispose()
    {
        // The unlock test turns trial mode off, so it is switched back on here.
        Guide.IsTrialMode = true;
        CharacterSelect.players.Clear();
        LocalMatchConfig.matchOptions = new MatchOptions();
        game.Dispose();
    }

    private static PlayerSelection Slot(int i) { return CharacterSelect.players[i]; }

    private static GameScreen Top { get { return Game1.screenManager.Peek(); } }

    // Each key is one press seen by the screen on top; character select then runs its own Update
    // when it was that screen.
    private void Press(params Keys[] keys)
    {
        foreach (Keys key in keys)
        {
            GameScreen top = Top;
            // An empty previous state with the key down now makes each key a fresh press, even
            // when the same key repeats, as in Enter, Enter.
            input.LastKeyboardStates[0] = new KeyboardState();
            input.CurrentKeyboardStates[0] = new KeyboardState(key);
            top.HandleInput(input);
            // Compares against the screen captured before input, so select still runs its Update
            // for a key that pushed another screen.
            if (top == select)
                select.Update(new GameTime(), false, false);
        }
    }

    // Player one joins and takes Nox, then adds a computer player in the slot to the right.
    private void JoinAndAddComputer()
    {
        Press(Keys.Enter, Keys.Enter, Keys.Right, Keys.Enter);
    }

    [Fact]
    public void PlayerOneSetsUpAMatch_AndTheChosenLevelLoadsWithTheChosenFightersAndOptions()
    {
        JoinAndAddComputer();
        // These two Right, Enter pairs are expected to leave the computer slot on Caleo at
        // difficulty 3.
        Press(Keys.Right, Keys.Enter, Keys.Right, Keys.Enter);
        Assert.Equal(new[] { "Nox", "Caleo" }, CharacterSelect.players.Take(2).Select(p => p.SelectedCharacterName));
        Assert.Equal(3, Slot(1).AIdifficulty);

        Press(Keys.Tab);
        Assert.IsType<LocalMatchConfig>(Top);
        // The final asserts expect these option keys to give modifier 4 and Deathmatch; Escape
        // then returns to character select.
        Press(Keys.Enter, Keys.Down, Keys.Right, Keys.Down, Keys.Enter, Keys.Escape);
        Assert.IsType<CharacterSelect>(Top);

        Press(Keys.Enter);
        Assert.IsType<LevelSelect>(Top);
        Press(Keys.Right, Keys.Enter);
        Assert.Equal(1, select.MapNum);

        // Level select only sets MapNum; the assert after this extra Update expects a
        // LoadingScreen on the stack.
        select.Update(new GameTime(), false, false);
        Assert.Contains(Game1.screenManager.GetScreens(), s => s is LoadingScreen);
        // Loading can take several frames; the cap of 600 frames makes a stuck load fail the
        // assert instead of hanging.
        for (int i = 0; i < 600 && !(Top is IngameScreen); i++)
            game.RunOneFrame();
        Assert.IsType<IngameScreen>(Top);

        Assert.Equal(4, LocalMatchConfig.matchOptions.GameTypeModifier);
        Assert.Equal(GameType.Deathmatch, LocalMatchConfig.matchOptions.Mode);
        // The human slot gets GamePadControl even though it was set up from the keyboard, and both
        // fighters get maxHealth 4.
        Assert.Collection(CharacterManager.characters,
            c => { Assert.IsType<Nox>(c); Assert.IsType<GamePadControl>(c.ControlMethod); Assert.Equal(4, c.maxHealth); },
            c => { Assert.IsType<Caleo>(c); Assert.IsType<CaleoControl>(c.ControlMethod); Assert.Equal(4, c.maxHealth); });
    }

    // The middle row of the tip's first line, as the loading screen draws the tip on a slow load.
    private Color[] FirstTipLineRow(string tip)
    {
        // loadingTips is private and static, so reflection swaps in a single tip; the list is
        // cleared again after the capture.
        List<string> tips = (List<string>)typeof(LoadingScreen).GetField("loadingTips", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        tips.Clear();
        tips.Add(tip);
        // A fixed seed keeps every random choice the same across the two calls being compared.
        Game1.random = new Random(1);
        LoadingScreen.Load(Game1.screenManager, true, null);
        SpriteBatch batch = Game1.screenManager.SpriteBatch;

        IndependentResolutionRendering.Resolution.BeginDraw();
        batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null,
            IndependentResolutionRendering.Resolution.getTransformationMatrix());
        Top.Draw(new GameTime());
        batch.End();
        Viewport viewport = game.GraphicsDevice.Viewport;
        int width = game.GraphicsDevice.PresentationParameters.BackBufferWidth;
        Color[] screen = new Color[width * game.GraphicsDevice.PresentationParameters.BackBufferHeight];
        game.GraphicsDevice.GetBackBufferData(screen);
        tips.Clear();
        // Picks the back-buffer row at virtual y = ScreenHeight/2 + 16, scaled into the viewport
        // with integer division. For example, ScreenHeight 720 and a viewport at Y 0 with height
        // 1080 give 1080*376/720 = 564, so it skips 564 rows of width pixels.
        return screen.Skip(width * (viewport.Y + viewport.Height * (Game1.ScreenHeight / 2 + 16) / Game1.ScreenHeight)).Take(width).ToArray();
    }

    [Fact]
    public void LoadingTip_KeepsItsWordsInOrder_OnceOneWrapsToTheSecondLine()
    {
        string longWord = new string('M', 70);
        // The 70-letter word should wrap to line two, so appending " b" must leave the first
        // line's pixels unchanged; a difference would mean b was drawn on line one, ahead of the
        // longer word.
        Assert.Equal(FirstTipLineRow("A " + longWord), FirstTipLineRow("A " + longWord + " b"));
    }

    [Fact]
    public void CharacterSelect_MoveAnywherePastTheLastBox_StopsOnIt()
    {
        // Moving 7 boxes from box 0 is expected to stop at the last index.
        Assert.Equal(CharacterSelect.selRect.cBox.Count - 1, CharacterSelect.selRect.MoveAnywhere(0, 7));
    }

    [Fact]
    public void StartIsRefused_UntilEveryActiveSlotIsReady_TwoAreActive_AndOneIsHuman()
    {
        Press(Keys.Enter, Keys.Enter);
        Assert.True(Slot(0).isReady);
        // With only one active slot, this Enter is refused and leaves slot 0 unready.
        Press(Keys.Enter);
        Assert.IsType<CharacterSelect>(Top);
        Assert.False(Slot(0).isReady);

        Press(Keys.Enter, Keys.Right, Keys.Enter);
        // Start is still refused while the newly added computer slot is unready.
        Press(Keys.Enter);
        Assert.IsType<CharacterSelect>(Top);

        // Space selects without starting: a second computer player, then player one reopens the
        // choice of fighter and leaves, so two ready computers are the only active slots.
        Press(Keys.Space, Keys.Down, Keys.Space, Keys.Space, Keys.Space, Keys.Up, Keys.Left, Keys.Space, Keys.Back);
        Assert.True(Slot(1).isActive && Slot(3).isActive && !Slot(0).isActive);
        // Only computers are active, so Enter is refused and rejoins player one.
        Press(Keys.Enter);
        Assert.IsType<CharacterSelect>(Top);
        Assert.True(Slot(0).isActive);
    }

    [Fact]
    public void InTrial_LockedCharactersAndLevelsAreRefused_AndAcceptedOnceUnlocked()
    {
        // In trial mode Vitreus can be highlighted, but Enter does not ready it.
        Press(Keys.Enter, Keys.Right, Keys.Right, Keys.Enter);
        Assert.Equal("Vitreus", Slot(0).SelectedCharacterName);
        Assert.False(Slot(0).isReady);

        Press(Keys.Left, Keys.Left, Keys.Enter, Keys.Right, Keys.Enter, Keys.Left, Keys.Left, Keys.Enter);
        Assert.Equal("Tera", Slot(1).SelectedCharacterName);
        Assert.False(Slot(0).isReady);
        Press(Keys.Left, Keys.Left, Keys.Enter, Keys.Enter);

        Press(Keys.Enter);
        LevelSelect levels = Assert.IsType<LevelSelect>(Top);
        // Both level choices are refused: the same LevelSelect stays on top and MapNum keeps -1.
        Press(Keys.Down, Keys.Enter, Keys.Right, Keys.Enter);
        Assert.Same(levels, Top);
        Assert.Equal(-1, select.MapNum);

        Guide.IsTrialMode = false;
        // With trial mode off, the same highlighted level is accepted.
        Press(Keys.Enter);
        Assert.Equal(4, select.MapNum);
    }

    [Fact]
    public void ComputerSlot_CancelFreesIt_DifficultyStaysOneToThree_AndTheTeamKeyTogglesMatchOptions()
    {
        JoinAndAddComputer();
        // Escape on the computer slot frees it entirely, while player one stays ready.
        Press(Keys.Escape);
        Assert.False(Slot(1).isActive || Slot(1).isAI);
        Assert.True(Slot(0).isReady);

        // Three Rights stop at difficulty 3; the four Lefts below stop at 1.
        Press(Keys.Enter, Keys.Enter, Keys.Right, Keys.Right, Keys.Right);
        Assert.Equal(3, Slot(1).AIdifficulty);
        Press(Keys.Left, Keys.Left, Keys.Left, Keys.Left, Keys.Enter);
        Assert.Equal(1, Slot(1).AIdifficulty);
        Assert.True(Slot(1).isActive && Slot(1).isAI && Slot(0).isReady);

        // LeftShift opens match options just as Tab does; the three Lefts leave the modifier at 1.
        Press(Keys.LeftShift);
        Assert.IsType<LocalMatchConfig>(Top);
        Press(Keys.Left, Keys.Left, Keys.Left, Keys.Tab);
        Assert.IsType<CharacterSelect>(Top);
        Assert.Equal(1, LocalMatchConfig.matchOptions.GameTypeModifier);
    }
}
