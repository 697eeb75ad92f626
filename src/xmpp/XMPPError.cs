using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using IXSALIA.util;

namespace IXSALIA.xmpp
{
    public class XMPPError
    {
        private int code;
        private Type type;
        private string condition;
        private string message;
        private List<PacketExtension> applicationExtensions;
        public enum Type
        {
            WAIT,
            CANCEL,
            MODIFY,
            AUTH,
            CONTINUE
        }
        public XMPPError(Condition condition)
        {
            this.init(condition);
            this.message = null;
        }

        public XMPPError(int code, Type type, string condition, string message, List<PacketExtension> extension)
        {
            this.code = code;
            this.type = type;
            this.condition = condition;
            this.message = message;
            this.applicationExtensions = extension;
        }

        private void init(Condition condition)
        {
            ErrorSpecification spec = ErrorSpecification.specFor(condition);
            this.condition = condition.value;
            if (spec != null)
            {
                this.type = spec.getType();
                this.code = spec.getCode();
            }
        }

        public string getCondition()
        {
            return condition;
        }

        public string toXML()
        {
            StringBuilder buf = new StringBuilder();
            buf.Append("<error code=\"").Append(code).Append("\"");
            buf.Append(" type=\"");
            buf.Append(type.ToString());
            buf.Append("\"");
            buf.Append(">");
            if (condition != null)
            {
                buf.Append("<").Append(condition);
                buf.Append(" xmlns=\"urn:ietf:params:xml:ns:xmpp-stanzas\"/>");
            }
            if (message != null)
            {
                buf.Append("<text xml:lang=\"en\" xmlns=\"urn:ietf:params:xml:ns:xmpp-stanzas\">");
                buf.Append(StringUtils.escapeForXML(message));
                buf.Append("</text>");
            }
            buf.Append("</error>");
            return buf.ToString();
        }

        public class Condition
        {
            public string value;

            public Condition(string value)
            {
                this.value = value;
            }

            public override string ToString()
            {
                return value;
            }

            public override bool Equals(object obj)
            {
                return obj is string && (string)obj == value;
            }

            public override int GetHashCode()
            {
                return value.GetHashCode();
            }

            public static Condition internal_server_error = new Condition("internal-server-error");
            public static Condition forbidden = new Condition("forbidden");
            public static Condition bad_request = new Condition("bad-request");
            public static Condition conflict = new Condition("conflict");
            public static Condition feature_not_implemented = new Condition("feature-not-implemented");
            public static Condition gone = new Condition("gone");
            public static Condition item_not_found = new Condition("item-not-found");
            public static Condition jid_malformed = new Condition("jid-malformed");
            public static Condition not_acceptable = new Condition("not-acceptable");
            public static Condition not_allowed = new Condition("not-allowed");
            public static Condition not_authorized = new Condition("not-authorized");
            public static Condition payment_required = new Condition("payment-required");
            public static Condition recipient_unavailable = new Condition("recipient-unavailable");
            public static Condition redirect = new Condition("redirect");
            public static Condition registration_required = new Condition("registration-required");
            public static Condition remote_server_error = new Condition("remote-server-error");
            public static Condition remote_server_not_found = new Condition("remote-server-not-found");
            public static Condition remote_server_timeout = new Condition("remote-server-timeout");
            public static Condition resource_constraint = new Condition("resource-constraint");
            public static Condition service_unavailable = new Condition("service-unavailable");
            public static Condition subscription_required = new Condition("subscription-required");
            public static Condition undefined_condition = new Condition("undefined-condition");
            public static Condition unexpected_request = new Condition("unexpected-request");
            public static Condition request_timeout = new Condition("request-timeout");
            public static Condition request_refused = new Condition("request-refused");
        }

        public class ErrorSpecification
        {
            private static Hashtable instances = errorSpecifications();
            private int code;
            private Type type;
            private Condition condition;
            private ErrorSpecification(Condition condition, Type type, int code)
            {
                this.code = code;
                this.type = type;
                this.condition = condition;
            }

            private static Hashtable errorSpecifications()
            {
                Hashtable table = new Hashtable()
                {
                    {Condition.internal_server_error, new ErrorSpecification(Condition.internal_server_error, Type.WAIT,500)},
                    {Condition.forbidden, new ErrorSpecification(Condition.forbidden, Type.AUTH,403)},
                    {Condition.bad_request, new ErrorSpecification(Condition.bad_request, Type.MODIFY,400)},
                    {Condition.item_not_found, new ErrorSpecification(Condition.item_not_found, Type.CANCEL,404)},
                    {Condition.conflict, new ErrorSpecification(Condition.conflict, Type.CANCEL,409)},
                    {Condition.feature_not_implemented, new ErrorSpecification(Condition.feature_not_implemented, Type.CANCEL,501)},
                    {Condition.gone, new ErrorSpecification(Condition.gone, Type.MODIFY,302)},
                    {Condition.jid_malformed, new ErrorSpecification(Condition.jid_malformed, Type.MODIFY,400)},
                    {Condition.not_acceptable, new ErrorSpecification(Condition.not_acceptable, Type.MODIFY,406)},
                    {Condition.not_allowed, new ErrorSpecification(Condition.not_allowed, Type.CANCEL,405)},
                    {Condition.not_authorized, new ErrorSpecification(Condition.not_authorized,Type.AUTH,401)},
                    {Condition.payment_required, new ErrorSpecification(Condition.payment_required, Type.AUTH,402)},
                    {Condition.recipient_unavailable, new ErrorSpecification(Condition.recipient_unavailable, Type.WAIT,404)},
                    {Condition.redirect, new ErrorSpecification(Condition.redirect, Type.MODIFY,302)},
                    {Condition.registration_required, new ErrorSpecification(Condition.registration_required, Type.AUTH,407)},
                    {Condition.remote_server_not_found, new ErrorSpecification(Condition.remote_server_not_found, Type.CANCEL,404)},
                    {Condition.remote_server_timeout, new ErrorSpecification(Condition.remote_server_timeout, Type.WAIT,504)},
                    {Condition.remote_server_error, new ErrorSpecification(Condition.remote_server_error, Type.CANCEL,502)},
                    {Condition.resource_constraint, new ErrorSpecification(Condition.resource_constraint, Type.WAIT,500)},
                    {Condition.service_unavailable, new ErrorSpecification(Condition.service_unavailable, Type.CANCEL,503)},
                    {Condition.subscription_required, new ErrorSpecification(Condition.subscription_required, Type.AUTH,407)},
                    {Condition.undefined_condition, new ErrorSpecification(Condition.undefined_condition, Type.WAIT,500)},
                    {Condition.unexpected_request, new ErrorSpecification(Condition.unexpected_request, Type.WAIT,400)},
                    {Condition.request_timeout, new ErrorSpecification(Condition.request_timeout, Type.CANCEL,408)}
                };
                return table;
            }

            public static ErrorSpecification specFor(Condition condition)
            {
                return instances[condition] as ErrorSpecification;
            }

            public Condition getCondition()
            {
                return condition;
            }

            public Type getType()
            {
                return type;
            }

            public int getCode()
            {
                return code;
            }
        }
    }
}
