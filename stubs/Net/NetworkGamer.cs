// Stand-in for Microsoft.Xna.Framework.Net: NetworkGamer, LocalNetworkGamer and NetworkMachine.
using System;
using System.Collections.Concurrent;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// A gamer in a network session.
    /// </summary>
    public class NetworkGamer : Gamer
    {
        internal readonly NetworkSession Session;
        internal readonly byte Id;
        volatile bool isReady;

        internal NetworkGamer(NetworkSession session, byte id, string gamertag, NetworkMachine machine)
        {
            Session = session;
            Id = id;
            Gamertag = gamertag;
            Machine = machine;
        }

        /// <summary>
        /// True for a gamer on this machine.
        /// </summary>
        public bool IsLocal
        {
            get { return this is LocalNetworkGamer; }
        }

        /// <summary>
        /// True for the gamer hosting the session.
        /// </summary>
        public bool IsHost
        {
            get { return Id == NetworkSession.HostId; }
        }

        /// <summary>
        /// The gamer's ready flag; setting it on a local gamer tells the others.
        /// </summary>
        public bool IsReady
        {
            get { return isReady; }
            set
            {
                if (isReady == value)
                    return;
                isReady = value;
                Session.SendReady(this);
            }
        }

        /// <summary>
        /// The machine the gamer plays on.
        /// </summary>
        public NetworkMachine Machine { get; private set; }

        internal void SetReadyFromNetwork(bool value)
        {
            isReady = value;
        }
    }

    /// <summary>
    /// A gamer on this machine, who sends and receives packets.
    /// </summary>
    public class LocalNetworkGamer : NetworkGamer
    {
        readonly ConcurrentQueue<Tuple<NetworkGamer, byte[]>> inbox = new ConcurrentQueue<Tuple<NetworkGamer, byte[]>>();

        internal LocalNetworkGamer(NetworkSession session, byte id, string gamertag, NetworkMachine machine)
            : base(session, id, gamertag, machine)
        {
        }

        /// <summary>
        /// The gamer signed in on this machine that plays as this network gamer.
        /// </summary>
        public SignedInGamer SignedInGamer
        {
            get { return Gamer.SignedInGamers[0]; }
        }

        /// <summary>
        /// True while received packets wait to be read.
        /// </summary>
        public bool IsDataAvailable
        {
            get { return !inbox.IsEmpty; }
        }

        /// <summary>
        /// Sends the writer's packet to every other gamer and empties the writer.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            Session.SendData(this, data.TakeBytes(), null);
        }

        /// <summary>
        /// Sends the writer's packet to one gamer and empties the writer.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            Session.SendData(this, data.TakeBytes(), recipient);
        }

        /// <summary>
        /// Puts the oldest received packet into the reader and names who sent it.
        /// </summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            Tuple<NetworkGamer, byte[]> packet;
            if (!inbox.TryDequeue(out packet))
                throw new InvalidOperationException("No data is available.");
            sender = packet.Item1;
            data.Fill(packet.Item2);
            return packet.Item2.Length;
        }

        internal void Deliver(NetworkGamer sender, byte[] bytes)
        {
            inbox.Enqueue(Tuple.Create(sender, bytes));
        }
    }

    /// <summary>
    /// The machine a gamer plays on.
    /// </summary>
    public class NetworkMachine
    {
        readonly NetworkSession session;
        internal readonly NetworkSession.Link Link;

        internal NetworkMachine(NetworkSession session, NetworkSession.Link link)
        {
            this.session = session;
            Link = link;
        }

        /// <summary>
        /// Puts this machine's gamers out of the session; for this machine it leaves the session.
        /// </summary>
        public void RemoveFromSession()
        {
            session.RemoveMachine(this);
        }
    }
}
