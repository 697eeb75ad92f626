using System.ComponentModel;

namespace IXSALIA
{
    /// <summary>
    /// A roster group with its device and online counts.
    /// </summary>
    public class GroupDescription : INotifyPropertyChanged
    {
        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Name"));
            }
        }

        private int total;
        public int Total
        {
            get { return total; }
            set
            {
                total = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Total"));
            }
        }

        private int onlineCount;
        public int OnlineCount
        {
            get { return onlineCount; }
            set
            {
                onlineCount = value;
                OnPropertyChanged(new PropertyChangedEventArgs("OnlineCount"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
    }
}
