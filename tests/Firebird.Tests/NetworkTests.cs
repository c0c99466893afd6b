using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Firebird;
using Firebird.GameScreens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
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

    [Fact]
    public void HostCharacterSelect_AcceptsTheRightPasswordAndRefusesAWrongOne()
    {
        using (Game1 game = new Game1())
        {
            game.RunOneFrame();
            Guide.ShowSignIn(1, false);
            NetworkSessionProperties properties = new NetworkSessionProperties();
            properties[2] = 1;
            Assert.True(NetworkManager.CreateNetworkSession(properties));
            NetworkManager.Password = "secret";
            NetworkSession host = NetworkManager.NetworkSession;
            Game1.screenManager.AddScreen(new CharacterSelect(), null);
            try
            {
                host.Update();
                NetworkSession right = JoinOnlySession(host);
                NetworkSession wrong = JoinOnlySession(host);
                bool wrongEnded = false;
                wrong.SessionEnded += (s, e) => wrongEnded = true;
                Pump(() => host.AllGamers.Count == 3, host, right, wrong);
                Assert.Null(host.AllGamers[1].Tag);

                Assert.True(Answer(game, host, right, "secret"));
                Assert.IsType<PlayerSelection>(host.AllGamers[1].Tag);
                Assert.False(Answer(game, host, wrong, "guess"));
                Pump(() => wrongEnded && host.AllGamers.Count == 2, host, right, wrong);
                right.Dispose();
                wrong.Dispose();
            }
            finally
            {
                NetworkManager.Password = null;
                NetworkManager.EndNetworkSession();
                CharacterSelect.players.Clear();
            }
        }
    }

    // The host picks every spawn point and sends them, so both machines start the fighters at the same places.
    [Fact]
    public void HostMatch_SendsItsSpawnPointsToTheJoiner()
    {
        using (Game1 game = new Game1())
        {
            game.RunOneFrame();
            Guide.ShowSignIn(1, false);
            NetworkSessionProperties properties = new NetworkSessionProperties();
            properties[0] = 0;
            properties[1] = 2;
            properties[2] = 0;
            Assert.True(NetworkManager.CreateNetworkSession(properties));
            NetworkSession host = NetworkManager.NetworkSession;
            // A password keeps the pumping thread from making the joiner's cursor; it is made here instead.
            NetworkManager.Password = "secret";
            try
            {
                host.Update();
                using (NetworkSession joiner = JoinOnlySession(host))
                {
                    Pump(() => host.AllGamers.Count == 2, host, joiner);
                    host.AllGamers[1].Tag = new PlayerSelection(PlayerIndex.Two, true);
                    List<PlayerSelection> players = new List<PlayerSelection>();
                    foreach (NetworkGamer gamer in host.AllGamers)
                        players.Add((PlayerSelection)gamer.Tag);
                    host.StartGame();
                    new LevelManager(null, players, new MatchOptions(2, 1, false, GameType.Deathmatch));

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
                }
            }
            finally
            {
                NetworkManager.Password = null;
                NetworkManager.EndNetworkSession();
                CharacterSelect.players.Clear();
            }
        }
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
