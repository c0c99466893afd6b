/*
 * Checks reading of configuration and control files and the input queries built on them. Each
 * input file is written into the program folder, and DebugLog output is captured by diffing
 * log.txt before and after an action. The tests cover the keys in the shipped config.dat and how
 * IniParser handles comments, blank lines and malformed lines. They also cover Config's float
 * parsing, missing keys, repeated keys and save-then-load, ControlPattern's parsing of each
 * binding kind, and InputState's keyboard, stick and game pad queries. Config is static, so each
 * LoadConfig call decides what the following assertions see.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Firebird;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Talmevik;
using Xunit;

public class SettingsTests
{
    // The readers open files relative to the program folder (TitleContainer), so test files go there.
    private static string WriteFile(string name, string text)
    {
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, name), text);
        // Only the bare name is returned, because the readers resolve it against the program
        // folder themselves.
        return name;
    }

    // What DebugLog appended to log.txt while the action ran.
    private static string Logged(Action action)
    {
        // log.txt is read relative to the current directory. The StartsWith check below requires
        // that the action only appended to it.
        string before = File.Exists("log.txt") ? File.ReadAllText("log.txt") : "";
        action();
        string after = File.Exists("log.txt") ? File.ReadAllText("log.txt") : "";
        Assert.StartsWith(before, after);
        return after.Substring(before.Length);
    }

    [Fact]
    public void ShippedConfig_Loads_WithTheKeysBuiltFromTagsAndNames()
    {
        string log = Logged(() => Config.LoadConfig("config.dat"));

        Assert.DoesNotContain("Warning", log);
        foreach (string tag in new[] { "Nox", "Caleo", "Vitreus", "Tera" })
        {
            Assert.Contains(tag + "DefenseVelocityMultiplier", Config.LoadedKeys);
            Assert.Contains(tag + "animPose", Config.LoadedKeys);
        }
        for (int difficulty = 1; difficulty <= 3; difficulty++)
            Assert.Contains("AIDifficulty" + difficulty, Config.LoadedKeys);
        foreach (string anim in new[] { "T", "Walk", "Idle", "JumpUp", "JumpFall", "JumpLand" })
            Assert.True(Config.GetValue("Anim" + anim + "Start") <= Config.GetValue("Anim" + anim + "End"), anim);
        // The fighter's box between its two end circles needs a height above two widths.
        Assert.True(Config.GetValue("PlayerHeight") > 2 * Config.GetValue("PlayerWidth"));
    }

    [Fact]
    public void IniParser_SkipsCommentsAndBlankLines_AndLogsLinesWithoutEquals()
    {
        // '#' starts a comment only at the beginning of a line, and surrounding spaces and tabs
        // are trimmed. "broken line" has no '=', so it is skipped with a warning. In "x = y = z"
        // everything after the second '=' is dropped. The last line is read even without a
        // newline.
        WriteFile("settingstests.ini", "# Gravity = 1\n\n key =\tvalue \nbroken line\nx = y = z\nlast=1");
        List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();

        string log = Logged(() =>
        {
            IniParser parser = new IniParser("settingstests.ini");
            while (!parser.EndOfStream)
                pairs.Add(parser.GetNext());
            parser.Close();
        });

        Assert.Equal(new[]
        {
            new KeyValuePair<string, string>("key", "value"),
            new KeyValuePair<string, string>("x", "y"),
            new KeyValuePair<string, string>("last", "1"),
        }, pairs);
        Assert.Contains("Warning: syntax error in file 'settingstests.ini'", log);
    }

    [Fact]
    public void Config_SkipsValuesThatAreNotFloats_AnswersZeroForMissingKeys_AndRejectsRepeatedKeys()
    {
        // "fast" is not a float, and neither is "3 # ...", because '#' inside a line is not a
        // comment. That gives two warnings, and LoadedKeys then holds exactly Gravity and Jump, in
        // file order.
        WriteFile("settingstests.dat", "Gravity = 12.5\nSpeed = fast\nTrail = 3 # a comment only at the start of a line\nJump = 7\n");

        string log = Logged(() => Config.LoadConfig("settingstests.dat"));
        Assert.Equal(new[] { "Gravity", "Jump" }, Config.LoadedKeys);
        Assert.Equal(12.5f, Config.GetValue("Gravity"));
        Assert.Equal(2, log.Split("Warning: value is not a float").Length - 1);

        // A missing key gives 0 and logs a warning rather than throwing.
        log = Logged(() => Assert.Equal(0, Config.GetValue("Missing")));
        Assert.Contains("Warning: key 'Missing' not found", log);

        WriteFile("settingstests.dat", "Gravity = 1\nGravity = 2\n");
        // A key repeated in one file makes the load throw.
        Assert.Throws<ArgumentException>(() => Config.LoadConfig("settingstests.dat"));
    }

    [Fact]
    public void Config_SaveThenLoad_KeepsSetValues()
    {
        WriteFile("settingstests.dat", "Gravity = 12.5\nJump = 7\n");
        Config.LoadConfig("settingstests.dat");
        // SetValue overwrites an existing key and appends a new one. The save keeps that order and
        // writes 0.1 as "0.1".
        Config.SetValue("Gravity", 0.1f);
        Config.SetValue("Added", -3);

        // SaveConfig takes a full path, while LoadConfig takes a name it resolves itself.
        Config.SaveConfig(Path.Combine(AppContext.BaseDirectory, "settingstests.dat"));
        Config.LoadConfig("settingstests.dat");

        // Line endings are normalized so the comparison holds on any platform.
        Assert.Equal("Gravity = 0.1\nJump = 7\nAdded = -3\n", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "settingstests.dat")).Replace("\r\n", "\n"));
        Assert.Equal(0.1f, Config.GetValue("Gravity"));
        Assert.Equal(-3f, Config.GetValue("Added"));
    }

    [Fact]
    public void ControlPattern_ReadsEveryBindingKind_IgnoringCase()
    {
        Controls.ControlPattern pattern = new Controls.ControlPattern();
        // Kind keywords and values match in any case. A line starting with HOLD only sets canHold,
        // and the rest of that line is ignored.
        pattern.AddPattern("key space", 1);
        pattern.AddPattern("Button RightShoulder", 2);
        pattern.AddPattern("stickdirection LEFT ne", 3);
        pattern.AddPattern("mousebutton x1", 4);
        Assert.False(pattern.canHold);
        pattern.AddPattern("HOLD whatever follows", 5);

        Assert.Equal(new[] { Keys.Space }, pattern.keyboardKeys);
        Assert.Equal(new[] { Buttons.RightShoulder }, pattern.gamePadButtons);
        Assert.Equal(new[] { new Controls.StickDirection(Stick.LEFT, Direction.NE) }, pattern.stickDirections);
        Assert.Equal(new[] { MouseButton.X1 }, pattern.mouseButtons);
        Assert.True(pattern.canHold);
    }

    [Fact]
    public void ControlPattern_BadLines_AddNothing_AndAreLoggedWithTheirLine()
    {
        Controls.ControlPattern pattern = new Controls.ControlPattern();
        // Each bad line covers one failure. They are an unknown key name, a double space that
        // leaves an empty token, an unknown button, a stick with no direction, an unknown stick
        // name, an unknown mouse button, an unknown kind, and a kind with no value.
        string[] lines = { "key Nope", "key  Enter", "button Turbo", "stickdirection left", "stickdirection up n", "mousebutton huge", "joystick 1", "key" };

        string log = Logged(() =>
        {
            foreach (string line in lines)
                pattern.AddPattern(line, 7);
        });

        Assert.Empty(pattern.keyboardKeys);
        Assert.Empty(pattern.gamePadButtons);
        Assert.Empty(pattern.stickDirections);
        Assert.Empty(pattern.mouseButtons);
        Assert.False(pattern.canHold);
        // Exactly one warning per bad line, each ending with the number passed as AddPattern's
        // second argument.
        string[] warnings = log.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(lines.Length, warnings.Length);
        Assert.All(warnings, warning => Assert.EndsWith("line 7", warning));
    }

    private class StickProbe : InputState
    {
        /// <summary>
        /// Exposes the inherited GetDirection, which takes a player index and a stick.
        /// </summary>
        public Direction? HeldDirection(Stick stick) { return GetDirection(PlayerIndex.One, stick); }
    }

    [Fact]
    public void HeldStickDirection_ReadsTheStickItIsAskedFor()
    {
        StickProbe input = new StickProbe();
        // The right stick is pushed fully right at (1, 0), which reads as E. The left stick is
        // centred, which reads as no direction.
        input.CurrentGamePadStates[0] = new GamePadState(Vector2.Zero, new Vector2(1, 0), 0, 0, new Buttons[0]);

        Assert.Equal(Direction.E, input.HeldDirection(Stick.RIGHT));
        Assert.Null(input.HeldDirection(Stick.LEFT));
    }

    [Fact]
    public void ShippedControls_BindEveryControl_KeysToPlayerOne_ButtonsToEveryPad()
    {
        // Every listed control must have at least one keyboard key and one pad button.
        foreach (string control in new[] { "MenuSelect", "MenuCancel", "MenuUp", "MenuDown", "MenuLeft", "MenuRight",
            "MenuCycleTeam", "MenuAddAI", "MenuJoinGame", "MenuLeaveGame", "MenuStartGame", "PauseGame", "Ready",
            "MoveLeft", "MoveRight", "MoveDown", "Jump", "Block", "Attack", "Augment" })
        {
            Controls.ControlPattern pattern;
            Assert.True(Controls.GetPattern(control, out pattern), control);
            Assert.NotEmpty(pattern.keyboardKeys);
            Assert.NotEmpty(pattern.gamePadButtons);
        }

        InputState input = new InputState();
        // Enter in keyboard slot 0 counts for player one and for a null (any) player. The same key
        // in slot 1 does not count for player two.
        input.CurrentKeyboardStates[0] = new KeyboardState(Keys.Enter);
        Assert.True(input.IsMenuSelect(PlayerIndex.One));
        Assert.True(input.IsMenuSelect(null));
        input.CurrentKeyboardStates[1] = new KeyboardState(Keys.Enter);
        Assert.False(input.IsMenuSelect(PlayerIndex.Two));

        // Held a second frame: the match controls keep firing, the menu ones do not repeat.
        input.LastKeyboardStates[0] = input.CurrentKeyboardStates[0] = new KeyboardState(Keys.Left, Keys.Up);
        Assert.True(input.IsMoveLeft(PlayerIndex.One));
        Assert.True(input.IsJump(PlayerIndex.One));
        Assert.False(input.IsMenuLeft(PlayerIndex.One));

        for (int pad = 0; pad < InputState.MaxInputs; pad++)
        {
            // The pad has no previous state, so pressing A and X together counts as a new press
            // for the menu, jump and attack queries on every pad.
            input.CurrentGamePadStates[pad] = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, new[] { Buttons.A, Buttons.X });
            Assert.True(input.IsMenuSelect((PlayerIndex)pad));
            Assert.True(input.IsJump((PlayerIndex)pad));
            Assert.True(input.IsAttack((PlayerIndex)pad));
        }
    }
}
