using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PresentationCore.Utils
{
    /// <summary>
    /// Base of the attribute models: raises PropertyChanged for the calling property, or for the
    /// name given to OnPropertyChanged.
    /// </summary>
    public class AttributeChangeEvent : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            OnPropertyChanged(propertyName);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
