/*
 * Event data for PropertyChangingWithValue: inherits the property name from
 * PropertyChangingEventArgs and adds the new value, fixed at construction and read through
 * NewValue.
 */
using System.ComponentModel;

namespace Zallano.Foundations.Common.Objects
{
    public class PropertyChangingWithValueEventArgs : PropertyChangingEventArgs
    {
        #region Instance Members (Private)

        /// <summary>
        /// Stored as object, so value types arrive boxed.
        /// </summary>
        private readonly object _newValue;

        #endregion

        #region Constructors

        public PropertyChangingWithValueEventArgs(string propertyName, object newValue)
            : base(propertyName)
        {
            _newValue = newValue;
        }

        #endregion

        #region Properties

        public object NewValue
        {
            get { return _newValue; }
        }

        #endregion
    }
}
