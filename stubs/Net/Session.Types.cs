// Stand-in for Microsoft.Xna.Framework.Net: the session's enums, properties, event arguments and collections.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// Kinds of session.
    /// </summary>
    public enum NetworkSessionType
    {
        PlayerMatch,
    }

    /// <summary>
    /// Where a session is in its life.
    /// </summary>
    public enum NetworkSessionState
    {
        Lobby,
        Playing,
        Ended,
    }

    /// <summary>
    /// Delivery wishes for a packet; every packet here goes reliably and in order over TCP.
    /// </summary>
    public enum SendDataOptions
    {
        None,
        Reliable,
        InOrder,
        ReliableInOrder,
    }

    /// <summary>
    /// Eight optional integers describing a session.
    /// </summary>
    public class NetworkSessionProperties
    {
        internal readonly int?[] values = new int?[8];

        /// <summary>
        /// The value in a slot, or null when unset.
        /// </summary>
        public int? this[int index]
        {
            get { return values[index]; }
            set { values[index] = value; }
        }
    }

    /// <summary>
    /// Round trip measured to a found session.
    /// </summary>
    public class QualityOfService
    {
        /// <summary>
        /// True once the round trip has been measured.
        /// </summary>
        public bool IsAvailable { get; internal set; }

        /// <summary>
        /// The measured round trip.
        /// </summary>
        public TimeSpan AverageRoundtripTime { get; internal set; }
    }

    /// <summary>
    /// A session found by NetworkSession.Find.
    /// </summary>
    public class AvailableNetworkSession
    {
        internal string Address;

        /// <summary>
        /// The host's gamertag.
        /// </summary>
        public string HostGamertag { get; internal set; }

        /// <summary>
        /// Gamers in the session now.
        /// </summary>
        public int CurrentGamerCount { get; internal set; }

        /// <summary>
        /// The properties the host created the session with.
        /// </summary>
        public NetworkSessionProperties SessionProperties { get; internal set; }

        /// <summary>
        /// Round trip to the host.
        /// </summary>
        public QualityOfService QualityOfService { get; internal set; }
    }

    /// <summary>
    /// The sessions a search found.
    /// </summary>
    public class AvailableNetworkSessionCollection : IEnumerable<AvailableNetworkSession>, IDisposable
    {
        readonly List<AvailableNetworkSession> items;

        internal AvailableNetworkSessionCollection(List<AvailableNetworkSession> items)
        {
            this.items = items;
        }

        /// <summary>
        /// How many sessions were found.
        /// </summary>
        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// The found session at an index.
        /// </summary>
        public AvailableNetworkSession this[int index]
        {
            get { return items[index]; }
        }

        /// <summary>
        /// Walks the found sessions.
        /// </summary>
        public IEnumerator<AvailableNetworkSession> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Nothing is held open by a search result.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A read-only view of a session's gamers, in the order they joined.
    /// </summary>
    public class GamerCollection<T> : IEnumerable<T> where T : NetworkGamer
    {
        volatile T[] items = new T[0];

        internal void Set(IEnumerable<T> gamers)
        {
            items = new List<T>(gamers).ToArray();
        }

        /// <summary>
        /// How many gamers.
        /// </summary>
        public int Count
        {
            get { return items.Length; }
        }

        /// <summary>
        /// The gamer at an index.
        /// </summary>
        public T this[int index]
        {
            get { return items[index]; }
        }

        /// <summary>
        /// Position of a gamer, or -1.
        /// </summary>
        public int IndexOf(T gamer)
        {
            return Array.IndexOf(items, gamer);
        }

        /// <summary>
        /// Walks a snapshot of the gamers.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Tells of a gamer who joined.
    /// </summary>
    public class GamerJoinedEventArgs : EventArgs
    {
        internal GamerJoinedEventArgs(NetworkGamer gamer) { Gamer = gamer; }

        /// <summary>
        /// The gamer who joined.
        /// </summary>
        public NetworkGamer Gamer { get; private set; }
    }

    /// <summary>
    /// Tells of a gamer who left.
    /// </summary>
    public class GamerLeftEventArgs : EventArgs
    {
        internal GamerLeftEventArgs(NetworkGamer gamer) { Gamer = gamer; }

        /// <summary>
        /// The gamer who left.
        /// </summary>
        public NetworkGamer Gamer { get; private set; }
    }

    /// <summary>
    /// Tells that the host started the game.
    /// </summary>
    public class GameStartedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Tells that the host ended the game.
    /// </summary>
    public class GameEndedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Tells that the session is over for this machine.
    /// </summary>
    public class NetworkSessionEndedEventArgs : EventArgs
    {
    }
}
