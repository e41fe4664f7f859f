/*
 * XML element types built on agsXMPP's Element. Each constructor sets the tag name, and the typed
 * properties read and write attributes. SettingsManager is the root that Loader hangs its
 * variables, notes and endpoints on. CallRecordIq is an IQ whose query, in the
 * "PRINONIA:callrecords" namespace, holds CallRecord elements.
 */
using agsXMPP.Xml.Dom;

namespace SyneVio.Objects
{
    /// <summary>
    /// The settings sent to a client: its variables, notes and endpoints.
    /// </summary>
    public class SettingsManager : Element
    {
        public SettingsManager()
        {
            // "settings" becomes the root tag of what a client receives.
            TagName = "settings";
        }
    }

    public class Variable : Element
    {
        public Variable()
        {
            TagName = "variable";
        }

        public string Name
        {
            // A missing attribute reads as null, because casting null to string gives null.
            get { return (string)Attributes["name"]; }
            set { Attributes["name"] = value; }
        }
    }

    public class EndPoint : Element
    {
        public EndPoint()
        {
            TagName = "endpoint";
        }
    }

    public class MobileDevice : Element
    {
        public MobileDevice()
        {
            TagName = "mobile";
        }

        public string DeviceID { get { return (string)Attributes["deviceid"]; } set { Attributes["deviceid"] = value; } }
        public string Name { get { return (string)Attributes["name"]; } set { Attributes["name"] = value; } }
        public string Number { get { return (string)Attributes["number"]; } set { Attributes["number"] = value; } }
        public string Status { get { return (string)Attributes["status"]; } set { Attributes["status"] = value; } }
        public string ConnectedAction { get { return (string)Attributes["connectedaction"]; } set { Attributes["connectedaction"] = value; } }
        public string DisconnectedAction { get { return (string)Attributes["disconnectedaction"]; } set { Attributes["disconnectedaction"] = value; } }
        /// <summary>
        /// An attribute that was never set reads as 0; the setter stores the value as a boxed int.
        /// </summary>
        public int ConnectedTimeOut { get { return (int?)Attributes["connectedtimeout"] ?? 0; } set { Attributes["connectedtimeout"] = value; } }
        public int DisconnectedTimeOut { get { return (int?)Attributes["disconnectedtimeout"] ?? 0; } set { Attributes["disconnectedtimeout"] = value; } }
    }

    public class CallRecord : Element
    {
        public CallRecord()
        {
            TagName = "callrecord";
        }

        public string Id { get { return (string)Attributes["id"]; } set { Attributes["id"] = value; } }
        public string Name { get { return (string)Attributes["name"]; } set { Attributes["name"] = value; } }
        public string Number { get { return (string)Attributes["number"]; } set { Attributes["number"] = value; } }
        /// <summary>
        /// As with the timeouts, a missing duration reads as 0.
        /// </summary>
        public int Duration { get { return (int?)Attributes["duration"] ?? 0; } set { Attributes["duration"] = value; } }
        public string Disposition { get { return (string)Attributes["disposition"]; } set { Attributes["disposition"] = value; } }
        public string TimeStamp { get { return (string)Attributes["timestamp"]; } set { Attributes["timestamp"] = value; } }
    }

    /// <summary>
    /// An IQ whose query holds call records.
    /// </summary>
    public class CallRecordIq : agsXMPP.protocol.client.IQ
    {
        public CallRecordIq(agsXMPP.protocol.client.IqType type)
        {
            Type = type;
            // The query element is built with its namespace before it is assigned to Query, which
            // makes it the IQ's child.
            Element query = new Element();
            query.TagName = "query";
            query.Namespace = "PRINONIA:callrecords";
            Query = query;
        }
    }

    public class Call
    {
        /// <summary>
        /// A call is known here only by its Id.
        /// </summary>
        public string Id;
    }

    public class ContactInfo
    {
        public ContactInfo(string name)
        {
        }
    }

    public enum ChannelStateEnum
    {
    }
}
