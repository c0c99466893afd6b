// Stand-in for Microsoft.Xna.Framework.Net.NetworkSession: one host and its joiners over TCP at the address a setting names.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// A game session: the host listens, joiners connect to it, and it relays their packets.
    /// </summary>
    public sealed class NetworkSession : IDisposable
    {
        /// <summary>
        /// The host's address, from the FIREBIRD_HOST environment setting.
        /// </summary>
        internal static string HostAddress
        {
            // The host is looked up at one fixed address from an environment setting, falling back
            // to the local machine, whereas XNA finds sessions over the local network (System
            // Link) or Xbox LIVE without being given an address.
            get { return Environment.GetEnvironmentVariable("FIREBIRD_HOST") ?? "127.0.0.1"; }
        }

        internal const int Port = 31410;
        internal const byte HostId = 0;
        const byte Everyone = 255;
        const int ConnectTimeout = 2000, ReplyTimeout = 5000;

        enum Message : byte { Query, Info, Join, Welcome, Refused, Joined, Left, Ready, Start, End, Data }

        internal sealed class Link
        {
            public Socket Socket;
            public NetworkGamer Gamer;
            public bool Closed;
            public readonly List<byte> Buffer = new List<byte>();
        }

        readonly object sync = new object();
        readonly bool isHost;
        readonly int maxGamers;
        readonly List<NetworkGamer> gamers = new List<NetworkGamer>();
        readonly List<Link> links = new List<Link>();
        readonly List<Action> actions = new List<Action>();
        TcpListener listener;
        LocalNetworkGamer localGamer;
        byte nextId = HostId + 1;

        NetworkSession(bool isHost, int maxGamers, NetworkSessionProperties properties)
        {
            this.isHost = isHost;
            this.maxGamers = maxGamers;
            SessionProperties = properties ?? new NetworkSessionProperties();
            AllGamers = new GamerCollection<NetworkGamer>();
            RemoteGamers = new GamerCollection<NetworkGamer>();
            LocalGamers = new GamerCollection<LocalNetworkGamer>();
        }

        /// <summary>Raised when a gamer joins, also for the gamers already there when this machine joins.</summary>
        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        /// <summary>Raised when a gamer leaves.</summary>
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        /// <summary>Raised when the host starts the game.</summary>
        public event EventHandler<GameStartedEventArgs> GameStarted;
        /// <summary>Raised when the host ends the game.</summary>
        public event EventHandler<GameEndedEventArgs> GameEnded;
        /// <summary>Raised when the connection to the host is lost.</summary>
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        /// <summary>Every gamer, in joining order.</summary>
        public GamerCollection<NetworkGamer> AllGamers { get; private set; }
        /// <summary>The gamers on other machines.</summary>
        public GamerCollection<NetworkGamer> RemoteGamers { get; private set; }
        /// <summary>The gamers on this machine.</summary>
        public GamerCollection<LocalNetworkGamer> LocalGamers { get; private set; }
        /// <summary>The properties the host created the session with.</summary>
        public NetworkSessionProperties SessionProperties { get; private set; }
        /// <summary>Lobby or playing.</summary>
        public NetworkSessionState SessionState { get; private set; }
        /// <summary>True once disposed.</summary>
        public bool IsDisposed { get; private set; }

        /// <summary>The hosting gamer.</summary>
        public NetworkGamer Host
        {
            get { return AllGamers.FirstOrDefault(g => g.IsHost); }
        }

        /// <summary>True when every gamer is ready.</summary>
        public bool IsEveryoneReady
        {
            get { return AllGamers.All(g => g.IsReady); }
        }

        /// <summary>
        /// Hosts a session at the set address for the signed-in gamer.
        /// </summary>
        public static NetworkSession Create(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            // The session type, local gamer limit and private slot count are ignored here, and
            // maxGamers is not range-checked.
            NetworkSession session = new NetworkSession(true, maxGamers, sessionProperties);
            session.listener = new TcpListener(IPAddress.Parse(HostAddress), Port);
            session.listener.Start();
            session.AddLocal(HostId, Gamer.SignedInGamers[0].Gamertag);
            return session;
        }

        /// <summary>
        /// Asks the set address for its open session; the result is empty when none answers.
        /// </summary>
        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, int maxLocalGamers, NetworkSessionProperties searchProperties)
        {
            // The session type, local gamer limit and search properties are ignored; this stub
            // only asks the single configured address and lists at most one session.
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            try
            {
                Stopwatch watch = Stopwatch.StartNew();
                Link link = Connect(HostAddress);
                using (link.Socket)
                {
                    Send(link, Begin(Message.Query));
                    BinaryReader reply = Await(link, Message.Info);
                    TimeSpan roundtrip = watch.Elapsed;
                    AvailableNetworkSession available = new AvailableNetworkSession();
                    available.Address = HostAddress;
                    available.HostGamertag = reply.ReadString();
                    available.CurrentGamerCount = reply.ReadInt32();
                    int maxGamers = reply.ReadInt32();
                    bool inLobby = reply.ReadByte() == (byte)NetworkSessionState.Lobby;
                    available.SessionProperties = ReadProperties(reply);
                    available.QualityOfService = new QualityOfService { IsAvailable = true, AverageRoundtripTime = roundtrip };
                    if (inLobby && maxGamers > available.CurrentGamerCount)
                        found.Add(available);
                }
            }
            catch (Exception)
            {
            }
            return new AvailableNetworkSessionCollection(found);
        }

        /// <summary>
        /// Joins a found session as the signed-in gamer.
        /// </summary>
        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            NetworkSession session = new NetworkSession(false, 0, null);
            Link link = Connect(availableSession.Address);
            BinaryWriter join = Begin(Message.Join);
            join.Write(Gamer.SignedInGamers[0].Gamertag);
            Send(link, join);
            // A full or already playing session answers Refused, which surfaces here as an
            // InvalidOperationException from Await, unlike XNA, which throws
            // NetworkSessionJoinException for a session that cannot be joined.
            BinaryReader welcome = Await(link, Message.Welcome);
            byte myId = welcome.ReadByte();
            session.SessionState = (NetworkSessionState)welcome.ReadByte();
            session.SessionProperties = ReadProperties(welcome);
            int count = welcome.ReadInt32();
            session.links.Add(link);
            for (int i = 0; i < count; i++)
            {
                byte id = welcome.ReadByte();
                string gamertag = welcome.ReadString();
                bool ready = welcome.ReadBoolean();
                NetworkGamer gamer = id == myId ? session.AddLocal(id, gamertag) : session.AddRemote(id, gamertag, null);
                gamer.SetReadyFromNetwork(ready);
            }
            return session;
        }

        /// <summary>
        /// Pumps the connections: accepts joiners, reads packets and raises the events.
        /// </summary>
        public void Update()
        {
            lock (sync)
            {
                if (IsDisposed)
                    return;
                while (isHost && listener.Pending())
                    links.Add(new Link { Socket = Accept(listener) });

                foreach (Link link in links.ToArray())
                {
                    BinaryReader message;
                    while (!IsDisposed && (message = ReadFrame(link)) != null)
                    {
                        if (isHost)
                            HandleAtHost(link, message);
                        else
                            HandleAtJoiner(message);
                    }
                    if (link.Closed && !IsDisposed)
                        Drop(link);
                }
            }
            RunActions();
        }

        /// <summary>
        /// Moves the session to playing and tells everyone; only the host does this.
        /// </summary>
        public void StartGame()
        {
            // A joiner's call does nothing in this stub, unlike XNA, which throws
            // InvalidOperationException when anyone but the host starts the game.
            if (!isHost)
                return;
            lock (sync)
            {
                SessionState = NetworkSessionState.Playing;
                Broadcast(Begin(Message.Start), null);
                Raise(() => GameStarted, new GameStartedEventArgs());
            }
            RunActions();
        }

        /// <summary>
        /// Moves the session back to the lobby and tells everyone; only the host does this.
        /// </summary>
        public void EndGame()
        {
            // A joiner's call does nothing in this stub, unlike XNA, which throws
            // InvalidOperationException when anyone but the host ends the game.
            if (!isHost)
                return;
            lock (sync)
            {
                SessionState = NetworkSessionState.Lobby;
                Broadcast(Begin(Message.End), null);
                Raise(() => GameEnded, new GameEndedEventArgs());
            }
            RunActions();
        }

        /// <summary>
        /// Clears every gamer's ready flag; only the host does this.
        /// </summary>
        public void ResetReady()
        {
            if (!isHost)
                return;
            foreach (NetworkGamer gamer in AllGamers)
            {
                gamer.SetReadyFromNetwork(false);
                SendReady(gamer);
            }
        }

        /// <summary>
        /// Leaves the session; a host's leaving ends it for everyone.
        /// </summary>
        public void Dispose()
        {
            lock (sync)
            {
                if (IsDisposed)
                    return;
                IsDisposed = true;
                SessionState = NetworkSessionState.Ended;
                foreach (Link link in links)
                    Close(link);
                links.Clear();
                if (listener != null)
                    listener.Stop();
            }
        }

        internal void SendReady(NetworkGamer gamer)
        {
            BinaryWriter message = Begin(Message.Ready);
            message.Write(gamer.Id);
            message.Write(gamer.IsReady);
            lock (sync)
                Broadcast(message, null);
        }

        /// <summary>
        /// There are no send options here: every packet travels over one TCP stream, reliable and
        /// in order, whereas XNA sends unreliably unless SendDataOptions asks otherwise.
        /// </summary>
        internal void SendData(LocalNetworkGamer sender, byte[] bytes, NetworkGamer recipient)
        {
            byte target = recipient == null ? Everyone : recipient.Id;
            BinaryWriter message = Begin(Message.Data);
            message.Write(isHost ? sender.Id : target);
            message.Write(bytes.Length);
            message.Write(bytes);
            lock (sync)
            {
                if (!isHost)
                    Broadcast(message, null);
                else if (recipient == null)
                    Broadcast(message, null);
                else if (recipient.Machine.Link != null)
                    Send(recipient.Machine.Link, message);
            }
        }

        internal void RemoveMachine(NetworkMachine machine)
        {
            lock (sync)
            {
                if (machine == localGamer.Machine)
                    Dispose();
                else if (isHost && machine.Link != null)
                    Drop(machine.Link);
            }
            RunActions();
        }

        void HandleAtHost(Link link, BinaryReader message)
        {
            switch ((Message)message.ReadByte())
            {
                case Message.Query:
                    BinaryWriter info = Begin(Message.Info);
                    info.Write(localGamer.Gamertag);
                    info.Write(gamers.Count);
                    info.Write(maxGamers);
                    info.Write((byte)SessionState);
                    WriteProperties(info, SessionProperties);
                    Send(link, info);
                    Close(link);
                    links.Remove(link);
                    break;
                case Message.Join:
                    string gamertag = message.ReadString();
                    if (gamers.Count >= maxGamers || SessionState != NetworkSessionState.Lobby)
                    {
                        Send(link, Begin(Message.Refused));
                        Close(link);
                        links.Remove(link);
                        break;
                    }
                    NetworkGamer joiner = AddRemote(nextId++, gamertag, link);
                    link.Gamer = joiner;
                    BinaryWriter welcome = Begin(Message.Welcome);
                    welcome.Write(joiner.Id);
                    welcome.Write((byte)SessionState);
                    WriteProperties(welcome, SessionProperties);
                    welcome.Write(gamers.Count);
                    foreach (NetworkGamer gamer in gamers)
                    {
                        welcome.Write(gamer.Id);
                        welcome.Write(gamer.Gamertag);
                        welcome.Write(gamer.IsReady);
                    }
                    Send(link, welcome);
                    BinaryWriter joined = Begin(Message.Joined);
                    joined.Write(joiner.Id);
                    joined.Write(gamertag);
                    Broadcast(joined, link);
                    break;
                case Message.Ready:
                    message.ReadByte();
                    if (link.Gamer == null)
                        break;
                    link.Gamer.SetReadyFromNetwork(message.ReadBoolean());
                    BinaryWriter ready = Begin(Message.Ready);
                    ready.Write(link.Gamer.Id);
                    ready.Write(link.Gamer.IsReady);
                    Broadcast(ready, link);
                    break;
                case Message.Data:
                    byte target = message.ReadByte();
                    byte[] bytes = message.ReadBytes(message.ReadInt32());
                    if (link.Gamer == null)
                        break;
                    if (target == Everyone || target == localGamer.Id)
                        Deliver(link.Gamer, bytes);
                    BinaryWriter relay = Begin(Message.Data);
                    relay.Write(link.Gamer.Id);
                    relay.Write(bytes.Length);
                    relay.Write(bytes);
                    foreach (Link other in links.ToArray())
                    {
                        if (other != link && other.Gamer != null && (target == Everyone || target == other.Gamer.Id))
                            Send(other, relay);
                    }
                    break;
            }
        }

        void HandleAtJoiner(BinaryReader message)
        {
            switch ((Message)message.ReadByte())
            {
                case Message.Joined:
                    byte id = message.ReadByte();
                    AddRemote(id, message.ReadString(), null);
                    break;
                case Message.Left:
                    NetworkGamer left = FindGamer(message.ReadByte());
                    if (left != null)
                        RemoveGamer(left);
                    break;
                case Message.Ready:
                    NetworkGamer gamer = FindGamer(message.ReadByte());
                    bool isReady = message.ReadBoolean();
                    if (gamer != null)
                        gamer.SetReadyFromNetwork(isReady);
                    break;
                case Message.Start:
                    SessionState = NetworkSessionState.Playing;
                    Raise(() => GameStarted, new GameStartedEventArgs());
                    break;
                case Message.End:
                    SessionState = NetworkSessionState.Lobby;
                    Raise(() => GameEnded, new GameEndedEventArgs());
                    break;
                case Message.Data:
                    NetworkGamer sender = FindGamer(message.ReadByte());
                    byte[] bytes = message.ReadBytes(message.ReadInt32());
                    if (sender != null)
                        Deliver(sender, bytes);
                    break;
            }
        }

        LocalNetworkGamer AddLocal(byte id, string gamertag)
        {
            localGamer = new LocalNetworkGamer(this, id, gamertag, new NetworkMachine(this, null));
            gamers.Add(localGamer);
            Refresh();
            Raise(() => GamerJoined, new GamerJoinedEventArgs(localGamer));
            return localGamer;
        }

        NetworkGamer AddRemote(byte id, string gamertag, Link link)
        {
            NetworkGamer gamer = new NetworkGamer(this, id, gamertag, new NetworkMachine(this, link));
            gamers.Add(gamer);
            Refresh();
            Raise(() => GamerJoined, new GamerJoinedEventArgs(gamer));
            return gamer;
        }

        void RemoveGamer(NetworkGamer gamer)
        {
            gamers.Remove(gamer);
            Refresh();
            Raise(() => GamerLeft, new GamerLeftEventArgs(gamer));
        }

        void Drop(Link link)
        {
            Close(link);
            links.Remove(link);
            if (!isHost)
            {
                Raise(() => SessionEnded, new NetworkSessionEndedEventArgs());
                return;
            }
            if (link.Gamer == null)
                return;
            RemoveGamer(link.Gamer);
            BinaryWriter left = Begin(Message.Left);
            left.Write(link.Gamer.Id);
            Broadcast(left, null);
        }

        NetworkGamer FindGamer(byte id)
        {
            return gamers.FirstOrDefault(g => g.Id == id);
        }

        void Refresh()
        {
            AllGamers.Set(gamers);
            RemoteGamers.Set(gamers.Where(g => !g.IsLocal));
            LocalGamers.Set(gamers.OfType<LocalNetworkGamer>());
        }

        void Raise<T>(Func<EventHandler<T>> handler, T args) where T : EventArgs
        {
            actions.Add(() =>
            {
                if (handler() != null)
                    handler()(this, args);
            });
        }

        void Deliver(NetworkGamer sender, byte[] bytes)
        {
            actions.Add(() => localGamer.Deliver(sender, bytes));
        }

        void RunActions()
        {
            Action[] batch;
            lock (sync)
            {
                batch = actions.ToArray();
                actions.Clear();
            }
            foreach (Action action in batch)
                action();
        }

        void Broadcast(BinaryWriter message, Link except)
        {
            foreach (Link link in links.ToArray())
            {
                if (link != except && (link.Gamer != null || !isHost))
                    Send(link, message);
            }
        }

        static BinaryWriter Begin(Message kind)
        {
            BinaryWriter writer = new BinaryWriter(new MemoryStream());
            writer.Write(0);
            writer.Write((byte)kind);
            return writer;
        }

        static void Send(Link link, BinaryWriter message)
        {
            byte[] bytes = ((MemoryStream)message.BaseStream).ToArray();
            BitConverter.TryWriteBytes(new Span<byte>(bytes, 0, 4), bytes.Length - 4);
            lock (link)
            {
                try
                {
                    link.Socket.Send(bytes);
                }
                catch (Exception)
                {
                    link.Closed = true;
                }
            }
        }

        static void WriteProperties(BinaryWriter writer, NetworkSessionProperties properties)
        {
            foreach (int? value in properties.values)
            {
                writer.Write(value.HasValue);
                writer.Write(value ?? 0);
            }
        }

        static NetworkSessionProperties ReadProperties(BinaryReader reader)
        {
            NetworkSessionProperties properties = new NetworkSessionProperties();
            for (int i = 0; i < properties.values.Length; i++)
            {
                bool hasValue = reader.ReadBoolean();
                int value = reader.ReadInt32();
                properties.values[i] = hasValue ? value : (int?)null;
            }
            return properties;
        }

        static Link Connect(string address)
        {
            Socket socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
            socket.NoDelay = true;
            if (!socket.ConnectAsync(address, Port).Wait(ConnectTimeout))
            {
                socket.Dispose();
                throw new TimeoutException("No host answered at " + address);
            }
            return new Link { Socket = socket };
        }

        static Socket Accept(TcpListener listener)
        {
            Socket socket = listener.AcceptSocket();
            socket.NoDelay = true;
            return socket;
        }

        static void Close(Link link)
        {
            try
            {
                link.Socket.Shutdown(SocketShutdown.Send);
            }
            catch (Exception)
            {
            }
            link.Socket.Close();
            link.Closed = true;
        }

        static BinaryReader Await(Link link, Message kind)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < ReplyTimeout)
            {
                BinaryReader message = ReadFrame(link);
                if (message != null)
                {
                    Message got = (Message)message.ReadByte();
                    if (got != kind)
                        throw new InvalidOperationException("The host answered " + got);
                    return message;
                }
                if (link.Closed)
                    break;
                Thread.Sleep(1);
            }
            link.Socket.Close();
            throw new TimeoutException("The host did not answer");
        }

        static BinaryReader ReadFrame(Link link)
        {
            if (!link.Closed)
            {
                try
                {
                    int available = link.Socket.Available;
                    if (available > 0)
                    {
                        byte[] chunk = new byte[available];
                        int read = link.Socket.Receive(chunk);
                        link.Buffer.AddRange(new ArraySegment<byte>(chunk, 0, read));
                    }
                    else if (link.Socket.Poll(0, SelectMode.SelectRead) && link.Socket.Available == 0)
                        link.Closed = true;
                }
                catch (Exception)
                {
                    link.Closed = true;
                }
            }
            if (link.Buffer.Count < 4)
                return null;
            int length = BitConverter.ToInt32(link.Buffer.GetRange(0, 4).ToArray(), 0);
            if (link.Buffer.Count < 4 + length)
                return null;
            byte[] frame = link.Buffer.GetRange(4, length).ToArray();
            link.Buffer.RemoveRange(0, 4 + length);
            return new BinaryReader(new MemoryStream(frame));
        }
    }
}
