// Stand-in for the maker's file and path library (Peru): the base of data objects that WPF binds to.
using System.ComponentModel;

namespace Peru
{
    public class BaseBindingItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void notifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
