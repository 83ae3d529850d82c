using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WPFShared
{
    /// <summary>
    /// Base of the view models: tells the bound views which property changed.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores the value and raises <see cref="PropertyChanged"/> when it differs from the field.
        /// </summary>
        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Tells the views that every property may have changed, e.g. after the GUI language changed.
        /// </summary>
        public virtual void RefreshDataBindings()
        {
            OnPropertyChanged(string.Empty);
        }

        public virtual void Dispose()
        {
        }
    }
}
