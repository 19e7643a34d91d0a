/*
 * Combines the dispose pattern of DisposableObject with property-change notification: subclasses
 * call the two protected raisers, which invoke the standard events and the value-carrying
 * PropertyChangingWithValue event. Disposing clears all three subscriber lists before the base
 * call suppresses finalization.
 */
using System.ComponentModel;

namespace Zallano.Foundations.Common.Objects
{
    /// <summary>
    /// An observable version of DisposableObject
    /// </summary>
    public class ObservableDisposableObject : DisposableObject, INotifyPropertyChanged, INotifyPropertyChanging, INotifyPropertyChangingWithValue
    {
        #region Protected methods

        /// <summary>
        /// Does nothing when no handler is subscribed, such as right after Dispose(true) has
        /// cleared the list.
        /// </summary>
        protected virtual void CallPropertyChangedEventHandler(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Raises PropertyChanging first, then PropertyChangingWithValue with newValue; when
        /// neither has subscribers, no event args are created and nothing is raised.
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

        /// <summary>
        /// Clears subscriber lists so that disposed objects stop holding handlers and raise nothing
        /// further.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                PropertyChanged = null;
                PropertyChanging = null;
                PropertyChangingWithValue = null;
            }

            // Called last so the base suppresses finalization only after the handlers are cleared.
            base.Dispose(disposing);
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion


        #region INotifyPropertyChanging Members

        public event PropertyChangingEventHandler PropertyChanging;
        public event PropertyChangingWithValueEventHandler PropertyChangingWithValue;

        #endregion
    }
}
