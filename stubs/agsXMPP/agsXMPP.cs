// Stand-in for the agsXMPP library (outside code, not available here): the element model that
// SyneVio uses (Node, Element, NodeList, IQ, IqType, Jid, util.Hash), kept as real XML. Only the
// members SyneVio calls are present.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Security;
using System.Text;
using System.Threading;

namespace agsXMPP.util
{
    /// <summary>
    /// Builds stanzas as plain objects and renders them as XML text. Element.ToString writes the
    /// tag, an xmlns when Namespace is set, the attributes in the order they were added, then the
    /// escaped text and each child node's ToString, and closes with "/&gt;" when the element has
    /// neither text nor children. IQ keeps a single query child and replaces any earlier one. It
    /// stores to and from both as Jid fields and as attributes, and removes the attribute when
    /// either is set to null. Its ids come from one counter shared across the process.
    /// </summary>
    public static class Hash
    {
        /// <summary>Lower-case hex digits, two per byte.</summary>
        public static string HexToString(byte[] buf)
        {
            StringBuilder sb = new StringBuilder(buf.Length * 2);
            foreach (byte b in buf)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }
}

namespace agsXMPP
{
    /// <summary>An XMPP address, user@server/resource.</summary>
    public class Jid
    {
        private readonly string jid;

        public Jid(string jid)
        {
            this.jid = jid;
        }

        /// <summary>The address without its resource.</summary>
        public string Bare
        {
            get { int slash = jid.IndexOf('/'); return slash < 0 ? jid : jid.Substring(0, slash); }
        }

        public override string ToString()
        {
            return jid;
        }
    }
}

namespace agsXMPP.Xml.Dom
{
    public class NodeList
    {
        private readonly ArrayList nodes = new ArrayList();

        public int Count
        {
            get { return nodes.Count; }
        }

        public Node Item(int index)
        {
            return (Node)nodes[index];
        }

        public void Add(Node node)
        {
            nodes.Add(node);
        }

        internal void Remove(Node node)
        {
            nodes.Remove(node);
        }
    }

    public abstract class Node
    {
        private readonly NodeList childNodes = new NodeList();

        public string Namespace { get; set; }

        public NodeList ChildNodes
        {
            get { return childNodes; }
        }
    }

    /// <summary>An XML element: tag, namespace, attributes, text and child elements.</summary>
    public class Element : Node
    {
        private readonly OrderedDictionary attributes = new OrderedDictionary();

        public Element()
        {
        }

        public string TagName { get; set; }

        /// <summary>The element's text.</summary>
        public string Value { get; set; }

        public OrderedDictionary Attributes
        {
            get { return attributes; }
        }

        public void AddChild(Element element)
        {
            ChildNodes.Add(element);
        }

        /// <summary>The element as XML text.</summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append('<').Append(TagName);
            if (Namespace != null)
                sb.Append(" xmlns=\"").Append(SecurityElement.Escape(Namespace)).Append('"');
            foreach (DictionaryEntry attribute in attributes)
                sb.Append(' ').Append(attribute.Key).Append("=\"")
                  .Append(SecurityElement.Escape(Convert.ToString(attribute.Value, System.Globalization.CultureInfo.InvariantCulture))).Append('"');
            if (Value == null && ChildNodes.Count == 0)
                return sb.Append("/>").ToString();
            sb.Append('>');
            if (Value != null)
                sb.Append(SecurityElement.Escape(Value));
            for (int i = 0; i < ChildNodes.Count; i++)
                sb.Append(ChildNodes.Item(i));
            return sb.Append("</").Append(TagName).Append('>').ToString();
        }
    }
}

namespace agsXMPP.protocol.client
{
    public enum IqType
    {
        get,
        set,
        result,
        error
    }

    /// <summary>An info/query stanza: &lt;iq type to from id&gt; with one query child.</summary>
    public class IQ : agsXMPP.Xml.Dom.Element
    {
        private static int lastId;
        private agsXMPP.Xml.Dom.Element query;
        private Jid to;
        private Jid from;

        public IQ()
        {
            TagName = "iq";
        }

        public IqType Type
        {
            set { Attributes["type"] = value.ToString(); }
        }

        public agsXMPP.Xml.Dom.Element Query
        {
            get { return query; }
            set
            {
                if (query != null)
                    ChildNodes.Remove(query);
                query = value;
                if (query != null)
                    AddChild(query);
            }
        }

        public Jid To
        {
            set { to = value; SetAddress("to", value); }
        }

        public Jid From
        {
            get { return from; }
            set { from = value; SetAddress("from", value); }
        }

        public void GenerateId()
        {
            Attributes["id"] = "iq_" + Interlocked.Increment(ref lastId);
        }

        /// <summary>Swaps sender and receiver, as when answering.</summary>
        public void SwitchDirection()
        {
            Jid oldTo = to;
            To = from;
            From = oldTo;
        }

        private void SetAddress(string name, Jid value)
        {
            if (value == null)
                Attributes.Remove(name);
            else
                Attributes[name] = value.ToString();
        }
    }
}
