/*
 * Gives non-disposable classes the same notification helpers as ObservableDisposableObject:
 * protected methods raise PropertyChanged, PropertyChanging and the value-carrying
 * PropertyChangingWithValue event for a given property name. With no Dispose here, the handler
 * lists stay populated until subscribers remove themselves.
 */
using System.ComponentModel;

namespace Zallano.Foundations.Common.Objects
{
    public class ObservableObject : INotifyPropertyChanged, INotifyPropertyChanging, INotifyPropertyChangingWithValue
    {
        #region Protected methods

        /// <summary>
        /// Skipped entirely when no handler is attached.
        /// </summary>
        protected virtual void CallPropertyChangedEventHandler(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Both changing events fire, the standard one first; handlers of PropertyChangingWithValue
        /// can read the value about to be assigned through NewValue.
        /// </summary>
        protected virtual void CallPropertyChangingEventHandler(string propertyName, object newValue)
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
            if (PropertyChangingWithValue != null)
            {
                PropertyChangingWithValue(this, new PropertyChangingWithValueEventArgs(propertyName, newValue));
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion


        #region INotifyPropertyChanging Members

        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// This extension of the .NET PropertyChanging event will provide both the property name and the new value of the property change to the event handler.
        /// </summary>
        public event PropertyChangingWithValueEventHandler PropertyChangingWithValue;
        #endregion
    }
}
