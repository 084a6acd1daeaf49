/*
 * Base class that notifies listeners of property changes; CallerMemberName fills in the calling
 * property's name when none is passed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace EvvoMex.Shared
{
    public class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName]
        string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
