/*
 * Declares ContactsLoaded, a handler type that takes a sender and plain EventArgs.
 */
using System;

namespace SyneVio.Contacts
{
    public delegate void ContactsLoaded(object sender, EventArgs e);
}
