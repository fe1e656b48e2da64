using System.ComponentModel;

namespace ProfinetTools.Interfaces.Commons
{
    /// <summary>
    /// Base of the models: raises PropertyChanged for the named property.
    /// </summary>
    public class NotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void raisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
