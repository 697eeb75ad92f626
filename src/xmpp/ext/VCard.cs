using System.Xml;

namespace IXSALIA.xmpp.ext
{
    /// <summary>
    /// A contact's card (vcard-temp): the reply carries NICKNAME and the app type in APPTYPE.
    /// </summary>
    public class VCard : IQ
    {
        public const string ELEMENT = "vCard";
        public const string NAMESPACE = "vcard-temp";

        private string nickName;

        public string AppType
        {
            get;
            set;
        }

        public string getNickName()
        {
            return nickName;
        }

        public void setNickName(string nickName)
        {
            this.nickName = nickName;
        }

        public override string getChildElementXML()
        {
            return "<" + ELEMENT + " xmlns=\"" + NAMESPACE + "\"/>";
        }
    }

    class VCardProvider : IQProvider
    {
        public IQ parseIQ(XmlReader parser)
        {
            VCard vcard = new VCard();
            while (parser.Read())
            {
                if (parser.NodeType == XmlNodeType.Element)
                {
                    if (parser.LocalName.Equals("NICKNAME"))
                    {
                        vcard.setNickName(PacketParserUtils.parseContent(parser));
                    }
                    else if (parser.LocalName.Equals("APPTYPE"))
                    {
                        vcard.AppType = PacketParserUtils.parseContent(parser);
                    }
                }
            }
            return vcard;
        }
    }
}
