using System;
using System.ComponentModel;
using VelriBex.Ixmebex.ModbusConfigTool716.Core.Helper;

namespace VelriBex.Ixmebex.ModbusConfigTool716.App.UI.ViewModels
{
    /// <summary>
    /// This basic view model has the PropertyChanged event.
    /// </summary>
    /// <seealso cref="INotifyPropertyChanged" />
    /// <seealso cref="IDisposable" />
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        #region public events

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region public methods

        /// <summary>
        /// Clears the event handlers.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region protected methods

        /// <summary>
        /// Clears the event handlers.
        /// </summary>
        /// <param name="disposing">If true, the method call comes from a Dispose method; otherwise, it is called from the garbage collector.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removing all subscribers releases the references that bound views hold through
                // this event.
                PropertyChanged = null;
            }
        }

        /// <summary>
        /// Invokes the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <exception cref="ArgumentNullException">Name of the property cannot be null.</exception>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // A null name throws, while an empty name is passed on unchanged.
            ArgumentChecker.CheckNull(propertyName, nameof(propertyName));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
