/*
 * Base for data classes whose bound views must hear of a change both before and after it. Each
 * helper raises its event with the property's name, and does nothing when no handler is attached.
 */
using System.ComponentModel;

namespace DALTATO.WebClient.Data
{
    public class BaseData : INotifyPropertyChanged, INotifyPropertyChanging
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;
        /// <summary>
        /// Meant to be called before a value is assigned, with NotifyPropertyChanged called after
        /// the new value is in place.
        /// </summary>
        protected void NotifyPropertyChanging(string propertyName)
        {
            if (null != PropertyChanging)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
        }
    }
}
