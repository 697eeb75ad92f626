using System;
using System.Collections.Generic;
using System.Text;
using IXSALIA.util;
using System.Xml;
using IXSALIA.model;

namespace IXSALIA.xmpp.ext
{
    class SettingIQ : IQ
    {
        private string token;
        private string key;
        private string data;

        public SettingIQ()
        {

        }

        public SettingIQ(string to, string token, string key, string data)
        {
            init(to, token, key, data);
        }

        public SettingIQ(string to, string token, string key, Dictionary<string, string> data)
        {
            init(to, token, key, StringUtils.toJson(data));
        }

        private void init(string to, string token, string key, string data)
        {
            this.setTo(to);
            this.key = key;
            this.data = data;
            this.token = token;
        }

        public override string getChildElementXML()
        {
            StringBuilder buf = new StringBuilder();
            buf.Append("<set xmlns=\"xt:setting\" ");
            if (!string.IsNullOrEmpty(this.token))
            {
                buf.Append("token=\"").Append(StringUtils.escapeForXML(this.token)).Append("\" ");
            }
            buf.Append(">");
            buf.Append("<config key=\"").Append(this.key == null ? null : StringUtils.escapeForXML(this.key)).Append("\" ");
            buf.Append(">");
            if (!string.IsNullOrWhiteSpace(this.data))
            {
                buf.Append("<data>").Append(this.data).Append("</data>");
            }
            buf.Append("</config>");
            buf.Append("</set>");
            return buf.ToString();
        }
    }

    class ShortcutsIQ : IQ
    {
        public string Title
        {
            get;
            set;
        }

        public string Link
        {
            get;
            set;
        }

        public List<Shortcut> Shortcuts
        {
            get;
            set;
        }

        public override string getChildElementXML()
        {
            StringBuilder buf = new StringBuilder();
            buf.Append("<xts xmlns=\"xt:shortcuts\">");
            buf.Append("</xts>");
            return buf.ToString();
        }
    }

    class ShortcutsIQProvider : IQProvider
    {
        ShortcutsIQ iq;
        public IQ parseIQ(System.Xml.XmlReader parser)
        {
            iq = new ShortcutsIQ();
            iq.Shortcuts = new List<Shortcut>();
            while (parser.Read())
            {
                if (parser.IsStartElement())
                {
                    if (parser.LocalName.Equals("txts"))
                    {
                        parseTXTS(parser);
                    }
                    else if (parser.LocalName.Equals("urls"))
                    {
                        parseURLS(parser);
                    }
                }
                if ((parser.IsEmptyElement || parser.NodeType == XmlNodeType.EndElement) && (parser.LocalName.Equals("xts")))
                {
                    break;
                }
            }
            return iq;
        }

        private void parseTXTS(XmlReader parser)
        {
            Shortcut item = null;
            while (parser.Read())
            {
                if (parser.IsStartElement() && parser.LocalName.Equals("item"))
                {
                    item = new Shortcut();
                    item.Title = parser.ReadString();
                }
                if (parser.IsEmptyElement || parser.NodeType == XmlNodeType.EndElement)
                {
                    if (parser.LocalName.Equals("item"))
                    {
                        iq.Shortcuts.Add(item);
                    }
                    if (parser.LocalName.Equals("txts"))
                    {
                        break;
                    }
                }
            }
        }

        private void parseURLS(XmlReader parser)
        {
            Shortcut item = null;
            while (parser.Read())
            {
                if (parser.IsStartElement())
                {
                    if (parser.LocalName.Equals("item"))
                    {
                        item = new Shortcut();
                    }
                    if (parser.LocalName.Equals("title"))
                    {
                        item.Title = parser.ReadString();
                    }
                    else if (parser.LocalName.Equals("link"))
                    {
                        item.Link = parser.ReadString();
                    }
                }
                if (parser.IsEmptyElement || parser.NodeType == XmlNodeType.EndElement)
                {
                    if (parser.LocalName.Equals("item"))
                    {
                        iq.Shortcuts.Add(item);
                    }
                    if (parser.LocalName.Equals("urls"))
                    {
                        break;
                    }
                }
            }
        }
    }
}
