// Stand-in for FarseerPhysics.Dynamics.Contacts (Contact, ContactEdge): views over Aether.Physics2D contacts.
using FarseerPhysics.Collision;
using AContact = nkast.Aether.Physics2D.Dynamics.Contacts.Contact;
using AContactEdge = nkast.Aether.Physics2D.Dynamics.Contacts.ContactEdge;

namespace FarseerPhysics.Dynamics.Contacts
{
    /// <summary>
    /// A possible or actual touch between two fixtures.
    /// </summary>
    public class Contact
    {
        internal AContact contact;

        internal Contact(AContact contact)
        {
            this.contact = contact;
        }

        /// <summary>
        /// First fixture of the pair.
        /// </summary>
        public Fixture FixtureA { get { return (Fixture)contact.FixtureA.Tag; } }

        /// <summary>
        /// Second fixture of the pair.
        /// </summary>
        public Fixture FixtureB { get { return (Fixture)contact.FixtureB.Tag; } }

        /// <summary>
        /// Whether the solver handles this contact; cleared for the current step from PreSolve.
        /// </summary>
        public bool Enabled { get { return contact.Enabled; } set { contact.Enabled = value; } }

        /// <summary>
        /// The contact points and normal, in the local frame of fixture A.
        /// </summary>
        public Manifold Manifold { get { return new Manifold(contact.Manifold); } }
    }

    /// <summary>
    /// One link in a body's list of contacts.
    /// </summary>
    public class ContactEdge
    {
        private AContactEdge edge;

        private ContactEdge(AContactEdge edge)
        {
            this.edge = edge;
        }

        internal static ContactEdge Wrap(AContactEdge edge)
        {
            return edge == null ? null : new ContactEdge(edge);
        }

        /// <summary>
        /// The contact.
        /// </summary>
        public Contact Contact { get { return new Contact(edge.Contact); } }

        /// <summary>
        /// The next edge in the body's list, or null.
        /// </summary>
        public ContactEdge Next { get { return Wrap(edge.Next); } }
    }
}
