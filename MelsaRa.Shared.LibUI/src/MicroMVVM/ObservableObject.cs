using System.ComponentModel;

namespace MelsaRa.Shared.LibUI.MicroMVVM
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged by property name.
    /// </summary>
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
