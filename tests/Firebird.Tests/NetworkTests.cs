using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Firebird;
using Firebird.GameScreens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Talmevik;
using Xunit;

public class NetworkTests
{
    // Pumps the sessions until the condition holds or five seconds pass.
    private static void Pump(Func<bool> condition, params NetworkSession[] sessions)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!condition() && watch.ElapsedMilliseconds < 5000)
        {
            foreach (NetworkSession session in sessions)
                session.Update();
            Thread.Sleep(2);
        }
        Assert.True(condition());
    }

    // Runs a blocking call (Find, Join) while another thread pumps the host, as the host's game loop would.
    private static T WhilePumping<T>(NetworkSession host, Func<T> call)
    {
        ManualResetEventSlim done = new ManualResetEventSlim();
        Thread pump = new Thread(() => { while (!done.Wait(2)) host.Update(); });
        pump.Start();
        try
        {
            return call();
        }
        finally
        {
            done.Set();
            pump.Join();
        }
    }

    private static NetworkSession JoinOnlySession(NetworkSession host)
    {
        AvailableNetworkSessionCollection found = WhilePumping(host, () => NetworkSession.Find(NetworkSessionType.PlayerMatch, 4, null));
        Assert.Equal(1, found.Count);
        return WhilePumping(host, () => NetworkSession.Join(found[0]));
    }

    // Signs in, hosts a session through NetworkManager and opens the networked character select.
    private static NetworkSession HostCharacterSelect(Game1 game)
    {
        game.RunOneFrame();
        Guide.ShowSignIn(1, false);
        NetworkSessionProperties properties = new NetworkSessionProperties();
        properties[2] = 1;
        Assert.True(NetworkManager.CreateNetworkSession(properties));
        Game1.screenManager.AddScreen(new CharacterSelect(), null);
        NetworkManager.NetworkSession.Update();
        return NetworkManager.NetworkSession;
    }

    [Fact]
    public void HostCharacterSelect_AcceptsTheRightPasswordAndRefusesAWrongOne()
    {
        using (Game1 game = new Game1())
        {
            NetworkSession host = HostCharacterSelect(game);
            NetworkManager.Password = "secret";
            try
            {
                NetworkSession right = JoinOnlySession(host);
                NetworkSession wrong = JoinOnlySession(host);
                bool wrongEnded = false;
                wrong.SessionEnded += (s, e) => wrongEnded = true;
                Pump(() => host.AllGamers.Count == 3, host, right, wrong);
                Assert.Null(host.AllGamers[1].Tag);

                Assert.True(Answer(game, host, right, "secret"));
                PlayerSelection remote = Assert.IsType<PlayerSelection>(host.AllGamers[1].Tag);

                // The joiner's confirmed pick shows as ready on its cursor here.
                PacketWriter pick = new PacketWriter();
                pick.Write((byte)PacketHeader.CharacterSelect);
                pick.Write(true);
                pick.Write(true);
                pick.Write(false);
                pick.Write((byte)2);
                pick.Write("Caleo");
                right.LocalGamers[0].SendData(pick, SendDataOptions.InOrder, right.Host);
                Pump(() => { game.RunOneFrame(); return remote.SelectedCharacterName == "Caleo"; }, host, right, wrong);
                Assert.True(remote.isReady);

                Assert.False(Answer(game, host, wrong, "guess"));
                Pump(() => wrongEnded && host.AllGamers.Count == 2, host, right, wrong);
                right.Dispose();
                wrong.Dispose();
            }
            finally
            {
                EndSession();
            }
        }
    }

    // A gamer whose password is still unchecked has no cursor, and sits out a game the host starts.
    [Fact]
    public void HostStartsTheGame_WithoutAGamerWhosePasswordIsUnchecked()
    {
        HostAndJoin((game, host, joiner) =>
        {
            host.AllGamers[1].Tag = null;
            host.StartGame();
            Assert.IsType<NetworkedPlayerInGame>(host.AllGamers[0].Tag);
            Assert.Null(host.AllGamers[1].Tag);
        });
    }

    // On the joiner's online screen Enter picks the button under the cursor.
    private static void PressEnter(OnlineMainScreen online, InputState input)
    {
        input.CurrentKeyboardStates[0] = new KeyboardState(Keys.Enter);
        online.HandleInput(input);
        input.CurrentKeyboardStates[0] = new KeyboardState();
    }

    [Fact]
    public void PasswordKeyboard_CancelKeepsTheOldPasswordAndJoinsNothing_AnEmptyOneIsAnswered()
    {
        using (Game1 game = new Game1())
        {
            game.RunOneFrame();
            Guide.ShowSignIn(1, false);
            OnlineMatchConfig config = new OnlineMatchConfig();
            Game1.screenManager.AddScreen(config, PlayerIndex.One);
            config.ChangePassword();
            Guide.OnTextInput('p', Keys.P);
            Guide.OnTextInput('\r', Keys.Enter);
            config.Update(new GameTime(), false, false);
            game.RunOneFrame();
            config.ChangePassword();
            Guide.OnTextInput('\u001b', Keys.Escape);
            config.Update(new GameTime(), false, false);
            Assert.Equal("p", config.password);
            Game1.screenManager.RemoveScreen(config);
            game.RunOneFrame();

            NetworkSessionProperties properties = new NetworkSessionProperties();
            properties[0] = 0;
            properties[1] = 2;
            properties[2] = 1;
            OnlineMainScreen online = new OnlineMainScreen();
            InputState input = new InputState();
            using (NetworkSession host = NetworkSession.Create(NetworkSessionType.PlayerMatch, 1, 4, 0, properties))
            {
                try
                {
                    Game1.screenManager.AddScreen(online, PlayerIndex.One);
                    online.HandleInput(input);
                    FieldInfo listed = typeof(OnlineMainScreen).GetField("debugSessions", BindingFlags.NonPublic | BindingFlags.Instance);
                    Pump(() => listed.GetValue(online) != null, host);

                    // The locked session is listed; the cursor moves from the screen's centre onto
                    // the Join button, and Enter opens the password keyboard.
                    Point neutral = InputState.MouseNeutral;
                    input.CurrentMouseState = new MouseState(neutral.X + 160 - Game1.ScreenWidth / 2, neutral.Y + 710 - Game1.ScreenHeight / 2, 0,
                        ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
                    online.HandleInput(input);
                    online.Update(new GameTime(), false, false);
                    input.CurrentMouseState = new MouseState(neutral.X, neutral.Y, 0,
                        ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
                    PressEnter(online, input);
                    Assert.True(Guide.IsVisible);
                    Guide.OnTextInput('\u001b', Keys.Escape);
                    WhilePumping(host, () => { online.Update(new GameTime(), false, false); return 0; });
                    Assert.Null(NetworkManager.NetworkSession);
                    game.RunOneFrame();

                    PressEnter(online, input);
                    Guide.OnTextInput('\r', Keys.Enter);
                    WhilePumping(host, () => { online.Update(new GameTime(), false, false); return 0; });
                    Pump(() => host.LocalGamers[0].IsDataAvailable, host);
                    PacketReader reader = new PacketReader();
                    NetworkGamer sender;
                    host.LocalGamers[0].ReceiveData(reader, out sender);
                    Assert.Equal("", reader.ReadString());
                    PacketWriter answer = new PacketWriter();
                    answer.Write((byte)PacketHeader.PasswordAcceptance);
                    answer.Write(true);
                    host.LocalGamers[0].SendData(answer, SendDataOptions.InOrder, sender);
                    Pump(() =>
                    {
                        online.Update(new GameTime(), false, false);
                        return Game1.screenManager.GetScreens().Any(s => s is LoadingScreen);
                    }, host);
                }
                finally
                {
                    InputState.LockMouse = false;
                    EndSession();
                }
            }
        }
    }

    // A lone host who is not ready leaves the networked character select with Escape. The screen
    // shares the screen manager's input, so its Update sees the press before its HandleInput does.
    [Fact]
    public void NetworkedCharacterSelect_EscapeLeavesWhileTheLocalPlayerIsNotReady()
    {
        using (Game1 game = new Game1())
        {
            HostCharacterSelect(game);
            GameScreen select = Game1.screenManager.Peek();
            try
            {
                InputState input = new InputState();
                select.HandleInput(input);
                input.CurrentKeyboardStates[0] = new KeyboardState(Keys.Escape);
                select.Update(new GameTime(), false, false);
                select.HandleInput(input);
                Assert.Null(NetworkManager.NetworkSession);
            }
            finally
            {
                EndSession();
            }
        }
    }

    // Hosts a two-round session on the first level through NetworkManager, joins it from a second
    // session and runs the test with both. A password keeps the pumping thread from making the
    // joiner's cursor; it is made here instead.
    private static void HostAndJoin(Action<Game1, NetworkSession, NetworkSession> test)
    {
        using (Game1 game = new Game1())
        {
            try
            {
                game.RunOneFrame();
                Guide.ShowSignIn(1, false);
                NetworkSessionProperties properties = new NetworkSessionProperties();
                properties[0] = 0;
                properties[1] = 2;
                properties[2] = 0;
                NetworkManager.Password = "secret";
                Assert.True(NetworkManager.CreateNetworkSession(properties));
                NetworkSession host = NetworkManager.NetworkSession;
                host.Update();
                using (NetworkSession joiner = JoinOnlySession(host))
                {
                    Pump(() => host.AllGamers.Count == 2, host, joiner);
                    host.AllGamers[1].Tag = new PlayerSelection(PlayerIndex.Two, true);
                    test(game, host, joiner);
                }
            }
            finally
            {
                EndSession();
            }
        }
    }

    private static void EndSession()
    {
        NetworkManager.Password = null;
        NetworkManager.EndNetworkSession();
        CharacterSelect.players.Clear();
    }

    // Starts the session's game and loads the host's match with every gamer's pick.
    private static LevelManager StartHostMatch(NetworkSession host)
    {
        List<PlayerSelection> players = new List<PlayerSelection>();
        foreach (NetworkGamer gamer in host.AllGamers)
            players.Add((PlayerSelection)gamer.Tag);
        host.StartGame();
        return new LevelManager(null, players, new MatchOptions(2, 1, false, GameType.Deathmatch));
    }

    // The host picks every spawn point and sends them, so both machines start the fighters at the same places.
    [Fact]
    public void HostMatch_SendsItsSpawnPointsToTheJoiner_AndTheJoinerWalksByItsInput()
    {
        HostAndJoin((game, host, joiner) =>
        {
            LevelManager level = StartHostMatch(host);

            Pump(() => joiner.LocalGamers[0].IsDataAvailable, host, joiner);
            PacketReader reader = new PacketReader();
            NetworkGamer sender;
            joiner.LocalGamers[0].ReceiveData(reader, out sender);
            Assert.Equal((byte)PacketHeader.SpawnInfo, reader.ReadByte());
            for (int i = 0; i < 2; i++)
            {
                AbstractCharacter fighter = CharacterManager.getPlayer((PlayerIndex)reader.ReadInt16());
                Assert.Equal(fighter.collider.Position, reader.ReadVector2());
            }
            Assert.NotEqual(CharacterManager.characters[0].collider.Position, CharacterManager.characters[1].collider.Position);

            // Between the joiner's position reports its fighter walks by the input it sends.
            AbstractCharacter remote = CharacterManager.getPlayer(PlayerIndex.Two);
            ((NetworkedPlayerInGame)host.AllGamers[1].Tag).InputState.IsMoveRight = true;
            float start = remote.collider.Position.X;
            TimeSpan clock = TimeSpan.Zero, frame = TimeSpan.FromSeconds(1 / 60.0);
            for (int i = 0; i < 20; i++)
            {
                clock += frame;
                level.characterManager.Update(new GameTime(clock, frame));
                level.physicsManager.Update(2 / 60f);
                level.physicsManager.SerialResponses();
            }
            Assert.True(remote.collider.Position.X > start + 0.5f);
        });
    }

    // Each fighter's own machine decides its death: a hit seen here on the remote fighter is undone
    // by its last report, while the local fighter's death is reported at once, ahead of the round
    // state the host sends in the same frame, so the joiner credits the same round.
    [Fact]
    public void HostMatch_RoundsFollowTheDeathThatEachFightersOwnMachineReports()
    {
        HostAndJoin((game, host, joiner) =>
        {
            LevelManager level = StartHostMatch(host);
            GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0));

            CharacterManager.getPlayer(PlayerIndex.Two).isDead = true;
            level.characterManager.Update(frame);
            Assert.Equal(0, CharacterManager.getPlayer(PlayerIndex.One).stats.roundsWon());

            CharacterManager.getPlayer(PlayerIndex.One).isDead = true;
            level.characterManager.Update(frame);
            Assert.Equal(1, CharacterManager.getPlayer(PlayerIndex.Two).stats.roundsWon());

            NetworkedPlayerInGame report = new NetworkedPlayerInGame(PlayerIndex.One, null);
            PacketReader reader = new PacketReader();
            Pump(() =>
            {
                NetworkGamer sender;
                while (!report.IsDead && joiner.LocalGamers[0].IsDataAvailable)
                {
                    joiner.LocalGamers[0].ReceiveData(reader, out sender);
                    Firebird.Networking.PacketProcessor.ReadPacket(reader, report);
                }
                return report.IsDead;
            }, host, joiner);
        });
    }

    // At a networked game over each machine waits for its own player only, and leaving the screen
    // ends the session's game: both sides are back in the lobby with their character select cursors.
    [Fact]
    public void NetworkedGameOver_WaitsForTheLocalPlayer_AndReturnsBothToCharacterSelect()
    {
        HostAndJoin((game, host, joiner) =>
        {
            Game1.screenManager.AddScreen(new CharacterSelect(), null);
            IngameScreen.levelManager = null;
            host.StartGame();
            for (int i = 0; i < 400 && IngameScreen.levelManager == null; i++)
                game.RunOneFrame();
            IngameScreen.levelManager.EndGame();
            for (int i = 0; i < 400 && !(Game1.screenManager.Peek() is GameOverScreen); i++)
                game.RunOneFrame();

            InputState input = new InputState();
            input.CurrentKeyboardStates[0] = new KeyboardState(Keys.Enter);
            Game1.screenManager.Peek().HandleInput(input);
            for (int i = 0; i < 100 && Game1.screenManager.Peek() is GameOverScreen; i++)
                game.RunOneFrame();

            Assert.IsType<CharacterSelect>(Game1.screenManager.Peek());
            Assert.All(host.AllGamers, g => Assert.IsType<PlayerSelection>(g.Tag));
            Pump(() => joiner.SessionState == NetworkSessionState.Lobby, host, joiner);
        });
    }

    // The joiner sends its typed text as OnlineMainScreen does and waits for the host's verdict,
    // while the host's game runs frames with CharacterSelect on top.
    private static bool Answer(Game1 game, NetworkSession host, NetworkSession joiner, string password)
    {
        NetworkManager.PacketWriter.Write(password);
        joiner.LocalGamers[0].SendData(NetworkManager.PacketWriter, SendDataOptions.InOrder, joiner.Host);
        bool? verdict = null;
        PacketReader reader = new PacketReader();
        Pump(() =>
        {
            game.RunOneFrame();
            NetworkGamer sender;
            while (verdict == null && joiner.LocalGamers[0].IsDataAvailable)
            {
                joiner.LocalGamers[0].ReceiveData(reader, out sender);
                if (reader.ReadByte() == (byte)PacketHeader.PasswordAcceptance)
                    verdict = reader.ReadBoolean();
            }
            return verdict != null;
        }, host, joiner);
        return verdict.Value;
    }
}
