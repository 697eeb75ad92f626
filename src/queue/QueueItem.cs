using System.ComponentModel;
using System.Text;

namespace IXSALIA.queue {
    public class QueueItem : INotifyPropertyChanged {

        private string jid;
        public string JID {

            set {
                jid = value;
                // The part before the first "@" becomes ID, so "1001@host" gives "1001". The value
                // must contain "@", or Substring throws. Setting JID overwrites any ID set
                // earlier.
                ID = jid.Substring(0, jid.IndexOf("@"));
            }
            get {
                return jid;
            }
        }

        /// <summary>
        /// 人员的ID
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 人员姓名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 列表显示标题文本
        /// </summary>
        public string Title {
            get
            {
                StringBuilder sb = new StringBuilder();
                // With Name "Li" and ID "1001" this gives "Li(1001)". With an empty Name it gives
                // "1001".
                if (!string.IsNullOrEmpty(Name)) {
                    sb.Append(Name);
                    sb.Append("(").Append(ID).Append(")");
                } else {
                    sb.Append(ID);
                }
                return sb.ToString();
            }
        }

        private string time;
        public string Time {
            set {
                time = value;
                // Time is the only property that raises PropertyChanged.
                OnPropertyChanged(new PropertyChangedEventArgs("Time"));
            }
            get {
                return time;
            }
        }

        /// <summary>
        /// 通道
        /// </summary>
        public string Channel { get; set; }


        /// <summary>
        /// 群体
        /// </summary>
        public string Group { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Updates this item in place and keeps its ID, so the same object stays in any list. Time,
        /// Name, Group and Description must be non-null here, or Equals throws. Only the Time
        /// change raises PropertyChanged.
        /// </summary>
        public QueueItem copy(QueueItem newItem)
        {
            if(!Time.Equals(newItem.Time))
            {
                Time = newItem.Time;
            }
            if (!Name.Equals(newItem.Name))
            {
                Name = newItem.Name;
            }
            if (!Group.Equals(newItem.Group))
            {
                Group = newItem.Group;
            }
            if (!Description.Equals(newItem.Description))
            {
                Description = newItem.Description;
            }
            Channel = newItem.Channel;
            Status = newItem.Status;
            return this;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e) {
            if(this.PropertyChanged != null) {
                this.PropertyChanged(this, e);
            }
        }

        /// <summary>
        /// Items are equal when their IDs match, even if name, time or status differ. GetHashCode
        /// uses the same key, so ID must be set before the item goes into a hashed collection.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(null == obj)
            {
                return false;
            }
            if(!obj.GetType().Equals(this.GetType()))
            {
                return false;
            }
            QueueItem other = (QueueItem)obj;
            return this.ID.Equals(other.ID);
        }

        public override int GetHashCode()
        {
            return this.ID.GetHashCode();
        }
    }
}
