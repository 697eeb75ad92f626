using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using IXSALIA.mobile.DeviceData;
using IXSALIA.xmpp.ext;

namespace IXSALIA.xmpp
{
    /// <summary>
    /// Turns the stanzas the engine delivers into packets. The IQ providers are registered by the
    /// element name and namespace of the iq's child; a provider reads from a reader placed on that
    /// child that ends with it.
    /// </summary>
    public static class PacketParserUtils
    {
        private static Dictionary<string, IQProvider> providers = new Dictionary<string, IQProvider>();

        static PacketParserUtils()
        {
            // The Acl request is <acl xmlns="xt:acl">, while AclIQProvider reads up to </xt>: both are taken.
            addIQProvider("acl", "xt:acl", new AclIQProvider());
            addIQProvider("xt", "xt:acl", new AclIQProvider());
            addIQProvider(KBSIQ.ELEMENT, KBSIQ.NAMESPACE, new KBSIQProvider());
            addIQProvider(UserIQ.ELEMENT, UserIQ.NAMESPACE, new UserIQProvider());
            addIQProvider("xt", "xt:support", new SupportIQProvider());
            addIQProvider("xt", "xt:chat", new ChatIQProvider());
            addIQProvider("xt", "xt:queue", new QueueIQProvider());
            addIQProvider("xts", "xt:shortcuts", new ShortcutsIQProvider());
            addIQProvider("cmd", "xt:mobileconfig", new MobileConfigIQProvider());
            addIQProvider("query", "jabber:iq:roster", new RosterPacketProvider());
            addIQProvider(VCard.ELEMENT, VCard.NAMESPACE, new VCardProvider());
            addIQProvider(UserPropIQ.ELEMENT, UserPropIQ.NAMESPACE, new UserPropIQProvider());
            addIQProvider(CorpPropIQ.ELEMENT, CorpPropIQ.NAMESPACE, new CorpPropIQProvider());
            addIQProvider(LimitIQ.ELEMENT, LimitIQ.NAMESPACE, new LimitIQProvider());
            addIQProvider(SysinfoIQ.ELEMENT, SysinfoIQ.NAMESPACE, new SysinfoIQProvider());
            addIQProvider(RemoteControlToAgentPacket.ELEMENT, RemoteControlToAgentPacket.NAMESPACE, new RemoteControlToAgentPacketProvider());
            addIQProvider(MbSettingIQ.ELEMENT, MbSettingIQ.NAMESPACE, new MbSettingIQProvider());
        }

        public static void addIQProvider(string elementName, string ns, IQProvider provider)
        {
            providers[elementName + " " + ns] = provider;
        }

        /// <summary>
        /// The text content of the current element; the reader is left on its end tag.
        /// </summary>
        public static string parseContent(XmlReader parser)
        {
            return parser.ReadString();
        }

        /// <summary>
        /// The first stanza (iq, presence or message) in xml; null for any other element.
        /// </summary>
        public static Packet parsePacket(string xml)
        {
            XmlReaderSettings settings = new XmlReaderSettings { IgnoreWhitespace = true, ConformanceLevel = ConformanceLevel.Fragment };
            using (XmlReader parser = XmlReader.Create(new StringReader(xml), settings))
            {
                parser.MoveToContent();
                switch (parser.LocalName)
                {
                    case "iq": return parseIQ(parser);
                    case "presence": return parsePresence(parser);
                    case "message": return parseMessage(parser);
                }
            }
            return null;
        }

        public static IQ parseIQ(XmlReader parser)
        {
            IQ iq = null;
            XMPPError error = null;
            string id = parser["id"], to = parser["to"], from = parser["from"], type = parser["type"];
            int depth = parser.Depth;
            if (!parser.IsEmptyElement)
            {
                while (parser.Read() && parser.Depth > depth)
                {
                    if (parser.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    string key = parser.LocalName + " " + parser.NamespaceURI;
                    using (XmlReader child = parser.ReadSubtree())
                    {
                        child.Read();
                        if (child.LocalName.Equals("error"))
                        {
                            error = parseError(child);
                        }
                        else if (iq == null && providers.ContainsKey(key))
                        {
                            iq = providers[key].parseIQ(child);
                        }
                    }
                }
            }
            if (iq == null)
            {
                iq = new IQ();
            }
            iq.setPacketID(id);
            iq.setTo(to);
            iq.setFrom(from);
            iq.setType(type == null ? IQ.Type.GET : (IQ.Type)Enum.Parse(typeof(IQ.Type), type, true));
            if (error != null)
            {
                iq.setError(error);
            }
            return iq;
        }

        /// <summary>
        /// Besides show, status and priority it reads app_type and app_ver (as Presence.toXML writes
        /// them) and the elements ip, name, local_ip and local_mac.
        /// </summary>
        public static Presence parsePresence(XmlReader parser)
        {
            Presence.Type type = Presence.Type.available;
            if (parser["type"] != null)
            {
                type = (Presence.Type)Enum.Parse(typeof(Presence.Type), parser["type"]);
            }
            Presence presence = new Presence(type);
            presence.setMode(Presence.Mode.available);
            presence.setPacketID(parser["id"]);
            presence.setTo(parser["to"]);
            presence.setFrom(parser["from"]);
            int depth = parser.Depth;
            if (!parser.IsEmptyElement)
            {
                while (parser.Read() && parser.Depth > depth)
                {
                    if (parser.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    switch (parser.LocalName)
                    {
                        case "show": presence.setMode((Presence.Mode)Enum.Parse(typeof(Presence.Mode), parseContent(parser))); break;
                        case "status": presence.setStatus(parseContent(parser)); break;
                        case "priority": presence.setPriority(int.Parse(parseContent(parser))); break;
                        case "app_type": presence.AppType = parseContent(parser); break;
                        case "app_ver": presence.AppVersion = parseContent(parser); break;
                        case "ip": presence.IP = parseContent(parser); break;
                        case "name": presence.Name = parseContent(parser); break;
                        case "local_ip": presence.LocalIp = parseContent(parser); break;
                        case "local_mac": presence.LocalMac = parseContent(parser); break;
                        case "error": presence.setError(parseError(parser)); break;
                    }
                }
            }
            return presence;
        }

        public static Message parseMessage(XmlReader parser)
        {
            Message message = new Message();
            if (parser["type"] != null)
            {
                message.setType((Message.Type)Enum.Parse(typeof(Message.Type), parser["type"]));
            }
            message.setPacketID(parser["id"]);
            message.setTo(parser["to"]);
            message.setFrom(parser["from"]);
            int depth = parser.Depth;
            if (!parser.IsEmptyElement)
            {
                while (parser.Read() && parser.Depth > depth)
                {
                    if (parser.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    switch (parser.LocalName)
                    {
                        case "subject": message.setSubject(parseContent(parser)); break;
                        case "body": message.setBody(parseContent(parser)); break;
                        case "error": message.setError(parseError(parser)); break;
                    }
                }
            }
            return message;
        }

        /// <summary>
        /// Reads &lt;error code=".." type=".."&gt;&lt;condition xmlns="urn:ietf:params:xml:ns:xmpp-stanzas"/&gt;&lt;text&gt;..&lt;/text&gt;&lt;/error&gt;.
        /// </summary>
        public static XMPPError parseError(XmlReader parser)
        {
            int code;
            XMPPError.Type type = XMPPError.Type.CANCEL;
            string condition = null, message = null;
            int.TryParse(parser["code"], out code);
            if (parser["type"] != null)
            {
                type = (XMPPError.Type)Enum.Parse(typeof(XMPPError.Type), parser["type"], true);
            }
            int depth = parser.Depth;
            if (!parser.IsEmptyElement)
            {
                while (parser.Read() && parser.Depth > depth)
                {
                    if (parser.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    if (parser.LocalName.Equals("text"))
                    {
                        message = parseContent(parser);
                    }
                    else if (condition == null)
                    {
                        condition = parser.LocalName;
                    }
                }
            }
            return new XMPPError(code, type, condition, message, null);
        }
    }
}
