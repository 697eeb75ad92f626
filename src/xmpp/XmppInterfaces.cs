/*
 * Defines XMPP packet contracts: callbacks and handlers for IQ packets, parsers that build IQs and
 * extensions from an XmlReader, extensions that report their element, namespace and XML, and a
 * connection state listener.
 */
using System.Xml;

namespace IXSALIA.xmpp
{
    public delegate void IQCallBack(IQ iq);

    public interface IQHandler
    {
        void handleIQ(IQ packet);
    }

    public interface IQProvider
    {
        IQ parseIQ(XmlReader parser);
    }

    public delegate void IQTimeout();

    public interface PacketExtension
    {
        string getElementName();

        string getNamespace();

        string toXML();
    }

    interface PacketExtensionProvider
    {
        PacketExtension parseExtension(XmlReader parser);
    }

    public interface XmppStateListener
    {
        void onXmppStateChange(int state, int code);
    }
}
