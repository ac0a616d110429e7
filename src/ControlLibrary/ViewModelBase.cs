using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ControlLibrary
{
    /// <summary>
    /// Base of view models: tells bindings that a property changed.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    } // ViewModelBase
}
