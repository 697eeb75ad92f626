/*
 * Models a user account: login data (ID, password, remember flag) and profile data (name,
 * corporation, VIP flags). The profile setters raise PropertyChanged so bound views can refresh,
 * while ID, Password and Remember carry DataMember but send no notification. Setting ID clears the
 * cached JID so the next read rebuilds it from the new ID. Equality and hashing use only ID, so
 * two instances with the same ID match in sets and dictionaries.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Runtime.Serialization;
using IXSALIA.util;

namespace IXSALIA
{
    public class User: INotifyPropertyChanged
    {
        private string id;

        [DataMember]
        public string ID
        {
            get { return this.id; }
            // Clearing jid here keeps JID from returning an address built from an older ID.
            set { this.id = value; this.jid = null; }
        }

        /// <summary>
        /// Holds the JID once built; null means it is built again on the next read.
        /// </summary>
        private string jid;

        public string JID
        {
            get
            {
                // Built on the first read and cached until ID changes.
                // Example: ID "u1" gives "u1@" + XMPP_DOMAIN + "/" + XMPP_RESOURCE.
                if (jid == null)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(this.id);
                    sb.Append("@");
                    sb.Append(XTGlobals.XMPP_DOMAIN);
                    sb.Append("/").Append(XTGlobals.XMPP_RESOURCE);
                    this.jid = sb.ToString();
                }
                return this.jid; 
            }
        }


        private string password;

        [DataMember]
        public string Password
        {
            get { return this.password; }
            set { this.password = value; }
        }


        private bool remember;

         [DataMember]
        public bool Remember
        {
            get { return this.remember; }
            set { this.remember = value; }
        }


        private string name;

        public string Name
        {
            // Returns "" rather than null so callers and bindings need no null check, though the
            // setter still stores null as given.
            get {
                if (name != null)
                {
                    return this.name;
                }
                return ""; 
            }
            set
            {
                this.name = value;
                // Fires on every set, even when the new value equals the old one.
                OnPropertyChanged(new PropertyChangedEventArgs("Name"));
            }
        }


        private string corpName;
        public string CorpName
        {
            // Same null-to-empty rule as Name.
            get {
                if (corpName != null)
                {
                    return this.corpName;
                }
                return ""; 
            }
            set
            {
                this.corpName = value;
                OnPropertyChanged(new PropertyChangedEventArgs("CorpName"));
            }
        }

        private Int32 corpID;
        public Int32 CorpID {
            get {
                return this.corpID;
            } 
            set
            {
                this.corpID = value;
                OnPropertyChanged(new PropertyChangedEventArgs("CorpID"));
            }
        }


        private bool vip;
        public bool VIP
        {
            get { return vip; }
            set { 
                vip = value;
                OnPropertyChanged(new PropertyChangedEventArgs("VIP"));
            }
        }


        private bool loginByVIP;
        public bool LoginByVIP {
            get {
                return this.loginByVIP;
            }

            set
            {
                // Unlike the other setters, this one notifies only on a real change, so assigning
                // the same value raises nothing.
                if (loginByVIP != value)
                {
                    this.loginByVIP = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("LoginByVIP"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Skips raising when there are no subscribers, since invoking a null delegate would
            // throw.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        public override bool Equals(object obj)
        {
            // A user whose ID is null equals nothing, not even itself.
            if (obj == null || this.ID == null)
            {
                return false;
            }

            // Exact runtime type comparison, so a subclass instance never equals a plain User with
            // the same ID.
            if (!obj.GetType().Equals(this.GetType()))
            {
                return false;
            }

            User other = (User)obj;
            return this.ID.Equals(other.ID);
        }

        public override int GetHashCode()
        {
            // Consistent with Equals: 0 for a null ID, otherwise the ID's hash. Changing ID while
            // the user is in a hash set or dictionary key leaves it under the old hash.
            if (this.ID == null)
            {
                return 0;
            }
            return this.ID.GetHashCode();
        }
    }
}
