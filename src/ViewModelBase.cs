using System.ComponentModel;

namespace SpacePlanner
{
    /// <summary>
    /// Base of the dialog view models; bindings refresh when a property reports its change.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
