/*
 * Immutable progress report for WPF code, holding a minimum, maximum and current value plus an
 * arbitrary extra object. Each shorter constructor forwards to the four-argument one, filling
 * omitted numbers with 0.0 and omitted info with null; for example new
 * WPFProgressBackgroundTaskEventArgs(42.0) gives MinValue 0, MaxValue 0 and Value 42. Values are
 * stored as given, with no check that Value lies within the bounds.
 */
using System;

namespace XapDeploymentTool.BackgroundTasks
{
    public class WPFProgressBackgroundTaskEventArgs : EventArgs
    {
        private double _minValue;
        private double _value;
        private double _maxValue;
        private object _additionalInfo;

        private WPFProgressBackgroundTaskEventArgs()
        {

        }

        public WPFProgressBackgroundTaskEventArgs(double minValue, double maxValue, double value, object additionalInfo)
            : this()
        {
            _minValue = minValue;
            _maxValue = maxValue;
            _value = value;
            _additionalInfo = additionalInfo;
        }
        /// <summary>
        /// Ranged form with Value fixed at 0.0.
        /// </summary>
        public WPFProgressBackgroundTaskEventArgs(double minValue, double maxValue)
            : this(minValue, maxValue, 0.0, null)
        {
        }
        public WPFProgressBackgroundTaskEventArgs(double minValue, double maxValue, object additionalInfo)
            : this(minValue, maxValue, 0.0, additionalInfo)
        {
        }
        /// <summary>
        /// Value-only form: both bounds are 0.0, so no fraction of a range can be computed from
        /// this report.
        /// </summary>
        public WPFProgressBackgroundTaskEventArgs(double value)
            : this(0.0, 0.0, value, null)
        {
        }
        public WPFProgressBackgroundTaskEventArgs(double value, object additionalInfo)
            : this(0.0, 0.0, value, additionalInfo)
        {
        }

        /// <summary>
        /// Info-only form: all three numbers are 0.0, so the report carries no position.
        /// </summary>
        public WPFProgressBackgroundTaskEventArgs(object additionalInfo)
            : this(0.0, 0.0, 0.0, additionalInfo)
        {
        }




        public double MinValue
        {
            get
            {
                return _minValue;
            }
        }
        public double MaxValue
        {
            get
            {
                return _maxValue;
            }
        }

        public double Value
        {
            get
            {
                return _value;
            }
        }

        public object AdditionalInfo
        {
            get
            {
                return _additionalInfo;
            }
        }
    }
}
