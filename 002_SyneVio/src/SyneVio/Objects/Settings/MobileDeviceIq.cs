/*
 * Defines an XMPP IQ stanza that carries a MobileDevice element as its query. Every constructor
 * chains to the parameterless one, so each instance gets its query and a generated id before any
 * type, recipient or sender is applied.
 */
using System;
using agsXMPP.protocol.client;
using agsXMPP.Xml.Dom;
using System.Windows.Forms;

namespace SyneVio.Objects.Settings
{
    public class MobileDeviceIq : IQ
    {
        private MobileDevice query = new MobileDevice();

        public MobileDeviceIq() : base()
        {
            Query = query;
            GenerateId();
        }

        public MobileDeviceIq(IqType type) : this()
        {
            Type = type;
        }

        public MobileDeviceIq(IqType type, agsXMPP.Jid to) : this(type)
        {
            To = to;
        }

        public MobileDeviceIq(IqType type, agsXMPP.Jid to, agsXMPP.Jid from) : this(type, to)
        {
            From = from;
        }

        /// <summary>
        /// Hides the base Query so callers get the typed element; the setter updates both
        /// references so they stay the same.
        /// </summary>
        new public MobileDevice Query
        {
            get
            {
                return query;
            }
            set
            {
                query = value;
                base.Query = value;
            }
        }
    }
}
