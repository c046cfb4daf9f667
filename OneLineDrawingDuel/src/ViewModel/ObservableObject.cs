/*
 * Base classes for view models: ObservableProperty raises INotifyPropertyChanged events, and
 * ViewModelBase adds a dictionary of commands keyed by string, created empty in its constructor.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace OneLineDrawingDuel.ViewModel
{
    /**
     * Provides a base implementation for objects that require INotifyPropertyChanged
     **/
    public class ObservableProperty : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public void RaiseAllProperties()
        {
            // A null property name tells bindings that every property may have changed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(null));
        }
    }

    public abstract class ViewModelBase : ObservableProperty
    {
        public Dictionary<string, ICommand> Commands { get; protected set; }

        public ViewModelBase()
        {
            Commands = new Dictionary<string, ICommand>();
        }
    }
}
