/*
 * Reads a cmd reply into a MobileConfigIQ. It copies the param attribute, then inspects the first
 * child node: an error child becomes an XMPPError, and a data child's text becomes JsonData. If
 * the reader is not on a cmd element, it returns an empty IQ.
 */
using System;
using System.Xml;

using IXSALIA.xmpp;

namespace IXSALIA.mobile.DeviceData
{
    public class MobileConfigIQProvider : IQProvider
    {
        public IQ parseIQ(XmlReader parser)
        {
            MobileConfigIQ mobileConfigIQ = new MobileConfigIQ();
            // IsStartElement skips to content and checks the element name. When the name is not
            // cmd, the IQ is returned with nothing set.
            if (parser.IsStartElement("cmd"))
            {
                mobileConfigIQ.setParam(parser.GetAttribute("param"));
                // Only the single node after cmd is examined. A whitespace node or any other name
                // matches neither branch.
                if (parser.Read())
                {
                    string s = parser.LocalName;
                    if ("error".Equals(s))
                    {
                        // Only the exact reason "refused" maps to request_refused. Any other
                        // reason, including a missing one, becomes not_authorized.
                        if (parser.GetAttribute("reason") == "refused")
                        {
                            mobileConfigIQ.setError(new XMPPError(XMPPError.Condition.request_refused));
                        }
                        else
                        {
                            mobileConfigIQ.setError(new XMPPError(XMPPError.Condition.not_authorized));
                        }
                    }
                    else if ("data".Equals(s))
                    {
                        // ReadString takes the text content of the data element as the JSON
                        // payload.
                        mobileConfigIQ.JsonData = parser.ReadString();
                    }
                }
            }
            return mobileConfigIQ;
        }
    }
}
