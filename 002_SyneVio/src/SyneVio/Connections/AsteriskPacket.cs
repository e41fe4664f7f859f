/*
 * Wraps the raw text of one manager packet and reads or rewrites its "Name: value" lines by name.
 * Every lookup splits the text on "\r\n" and takes the first line that starts with the name,
 * case-sensitively. A name can therefore hit a longer key: "Channel" matches a "ChannelState" line
 * that comes first. A missing name reads as "".
 */
using System;
using System.Text.RegularExpressions;
using System.Net.Sockets;

namespace SyneVio.Connections
{
    public class AsteriskPacket
    {
        string packet = "";

        public AsteriskPacket(string packet)
        {
            this.packet = packet;
        }

        public string this[string property]
        {
            get 
            {
                return GetValue(property);
            }
            // Replaces every line that starts with property, or puts a new line first when none
            // does. Blank lines are dropped, so the rebuilt packet no longer ends in "\r\n\r\n".
            set
            {
                bool isset=false;
                // Manager packets end their lines in "\r\n" on every platform.
                string[] packetpieces = Regex.Split(packet, "\r\n");
                string rebuildpacket="";
                for (int i=0; i < packetpieces.Length; i++)
                {
                    if (packetpieces[i].StartsWith(property))
                    {
                        rebuildpacket += property + ": " + value + "\r\n";
                        isset = true;
                    }
                    else if (packetpieces[i] != "")
                    {
                        rebuildpacket+=packetpieces[i]+"\r\n";
                    }
                }
                if (isset)
                {
                    packet = rebuildpacket;
                }
                else
                {
                    packet = property + ": " + value + "\r\n" + rebuildpacket;
                }
            }
        }

        /// <summary>
        /// Cuts off a leading "\r\n\r\n" and pads the text so it ends in "\r\n\r\n": "A: 1" and "A:
        /// 1\r\n" both become "A: 1\r\n\r\n".
        /// </summary>
        public string Body
        {
            get
            {
                string thebody="";
                if (packet.StartsWith("\r\n\r\n"))
                {
                    thebody = packet.Substring(packet.IndexOf("\r\n\r\n") + 4);
                }
                else
                {
                    thebody = packet;
                }
 
                if (!thebody.EndsWith("\r\n\r\n"))
                {
                    if (thebody.EndsWith("\r\n"))
                    {
                        thebody += "\r\n";
                    }
                    else
                    {
                        thebody += "\r\n\r\n";
                    }
                }
 
                return thebody;

            }
        }

        private string GetValue(string property)
        {
            string[] packetpieces = Regex.Split(packet, "\r\n");
            string theget="";
            for (int i = 0; i < packetpieces.Length; i++)
            {
                if (packetpieces[i].StartsWith(property))
                {
                    // The value starts two characters after the first colon, skipping ": ".
                    theget = packetpieces[i].Substring(packetpieces[i].IndexOf(":") + 2);
                    break;
                }
            }
            return theget;
        }

        public override string ToString()
        {
            return packet;
        }

    }   
}
