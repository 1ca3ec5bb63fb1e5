/*
 * Base class for view models that raises PropertyChanged for a named property. With no
 * subscribers, OnPropertyChanged does nothing.
 */
using System.ComponentModel;

namespace VelneNia.ViewModels
{
    abstract class BaseViewModelObject : INotifyPropertyChanged
    {
        protected void OnPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
