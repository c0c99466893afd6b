// Stand-in for Microsoft.Xna.Framework.GamerServices: Gamer, SignedInGamer and the signed-in list.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// A player known by a gamertag, with a Tag the game may fill.
    /// </summary>
    public class Gamer
    {
        static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        /// <summary>
        /// The gamers signed in on this machine.
        /// </summary>
        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }

        /// <summary>
        /// The gamer's name.
        /// </summary>
        public string Gamertag { get; internal set; }

        /// <summary>
        /// Free slot for the game's own object.
        /// </summary>
        public object Tag { get; set; }
    }

    /// <summary>
    /// A gamer signed in on this machine.
    /// </summary>
    public class SignedInGamer : Gamer
    {
        /// <summary>
        /// The controller the gamer signed in with.
        /// </summary>
        public PlayerIndex PlayerIndex { get; internal set; }
    }

    /// <summary>
    /// The gamers signed in on this machine.
    /// </summary>
    public class SignedInGamerCollection
    {
        internal readonly List<SignedInGamer> items = new List<SignedInGamer>();

        /// <summary>
        /// How many gamers are signed in.
        /// </summary>
        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// The signed-in gamer at an index.
        /// </summary>
        public SignedInGamer this[int index]
        {
            get { return items[index]; }
        }
    }
}
