/*
 * Holds the bindable state of one XAP package: its metadata, icon, install flag, progress range,
 * error and status. Each notifying setter follows the same order: it calls
 * CallPropertyChangingEventHandler with the incoming value, stores the field, then calls
 * CallPropertyChangedEventHandler. Derived properties such as the visibilities, StatusString and
 * CanBeCancelled are computed in their getters and are not stored, so the setter of each source
 * value also notifies for them. Status text comes from the current localization when one exists
 * and falls back to built-in English text otherwise. Resigned checks the file on disk before it
 * defers to XapFileInfoUtility.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

using Zallano.Foundations.Common.Objects;
using XapDeploymentTool.Globalization;
using Localization = XapDeploymentTool.Globalization.Localization;

namespace XapDeploymentTool.XapUtilities
{
    /// <summary>
    /// Derives from ObservableObject, which supplies the two notification helpers. Those helpers
    /// take a property name, and the changing helper also takes the value the property is about to
    /// have.
    /// </summary>
    public class XapFileInfo : ObservableObject
    {
        #region Member Variables
        private StatusType _status;
        /// <summary>
        /// Caches the last LocalizationManager.CurrentLocalization that was read. Only the
        /// LocalizationMgr getter refreshes it.
        /// </summary>
        private Localization _localizationMgr = null;
        private string _iconFilePath;
        private BitmapImage _icon;
        private string _softwareName;
        private string _version;
        private string _publisher;
        private bool _installed;
        /// <summary>
        /// The min and max fields both start at 0.0, so ProgressVisibility is Hidden until one of
        /// them is set to a non-zero value.
        /// </summary>
        private Double _progressMax;
        private Double _progressMin;
        private Double _progressValue;
        private Exception _exception;
        /// <summary>
        /// Changes to this field raise no notifications.
        /// </summary>
        private RuntimeType _runtimeType;
        #endregion

        #region Localization Info
        /// <summary>
        /// Re-reads CurrentLocalization on every access, so a language switch at run time shows up
        /// the next time a status string is computed. The result may be null, and GetStatusString
        /// handles that case by falling back to English literals.
        /// </summary>
        private Localization LocalizationMgr
        {
            get
            {
                if (_localizationMgr != LocalizationManager.CurrentLocalization)
                {
                    _localizationMgr = LocalizationManager.CurrentLocalization;
                }

                return _localizationMgr;
            }
        }
        #endregion

        #region Constructors
        public XapFileInfo()
            : base()
        {
        }

        /// <summary>
        /// Copies metadata only. XapPath, Installed, Status, progress and Exception keep their
        /// defaults. The values pass through the notifying setters, so a whitespace or null name,
        /// version or publisher is stored as String.Empty. A null mobileInfo throws on the first
        /// member access.
        /// </summary>
        public XapFileInfo(XapFileMobileInfo mobileInfo)
            : this()
        {
            AppGenre = mobileInfo.AppGenre;
            AppGuid = mobileInfo.AppGuid;
            OriginalIconFilePath = mobileInfo.OriginalIconFilePath;
            Publisher = mobileInfo.Publisher;
            SoftwareName = mobileInfo.SoftwareName;
            Version = mobileInfo.Version;
        }
        #endregion

        #region Public Properties
        public string IconFilePath
        {
            get
            {
                // Substitutes Empty.bmp in XapFileInfoUtility.CurrentDir for a null or whitespace
                // path. This way Icon always has a path to build an absolute Uri from.
                if (String.IsNullOrWhiteSpace(_iconFilePath) == true)
                {
                    return System.IO.Path.Combine(XapFileInfoUtility.CurrentDir, "Empty.bmp");
                }

                return _iconFilePath;
            }
            set
            {
                this.CallPropertyChangingEventHandler("IconFilePath", value);
                // The value must be an absolute path or URI. Otherwise the Uri constructor throws
                // here, before the field is assigned.
                this.CallPropertyChangingEventHandler("Icon", new Uri(value, UriKind.Absolute));

                _iconFilePath = value;

                this.CallPropertyChangedEventHandler("IconFilePath");
                this.CallPropertyChangedEventHandler("Icon");
            }
        }

        public BitmapImage Icon
        {
            get
            {
                // Rebuilds the image only when nothing is cached or the cached UriSource differs
                // from the current IconFilePath. Repeated reads with an unchanged path return the
                // same instance.
                if (_icon == null || _icon.UriSource != new Uri(IconFilePath, UriKind.Absolute))
                {
                    _icon = new BitmapImage();

                    // UriSource may only be set between BeginInit and EndInit. EndInit then
                    // applies the source and starts loading the image.
                    _icon.BeginInit();

                    _icon.UriSource = new Uri(IconFilePath, UriKind.Absolute);

                    _icon.EndInit();
                }

                return _icon;
            }
        }

        /// <summary>
        /// A plain auto-property with no notification. Bindings to it will not refresh if it
        /// changes after first read.
        /// </summary>
        public String OriginalIconFilePath
        {
            get;
            set;
        }

        public String AppGenre { get; set; }

        public String SoftwareName
        {
            get
            {
                return _softwareName;
            }
            set
            {
                // The changing notification carries the raw value, which may be null or
                // whitespace, not the String.Empty that is actually stored below.
                this.CallPropertyChangingEventHandler("SoftwareName", value);
                
                if (String.IsNullOrWhiteSpace(value) == true)
                {
                    _softwareName = String.Empty;
                }
                else
                {
                    _softwareName = value;
                }
                
                this.CallPropertyChangedEventHandler("SoftwareName");
            }
        }

        public String Version
        {
            get
            {
                return _version;
            }
            set
            {
                this.CallPropertyChangingEventHandler("Version", value);

                // Uses the same normalisation as SoftwareName. For example, "  " becomes
                // String.Empty.
                if (String.IsNullOrWhiteSpace(value) == true)
                {
                    _version = String.Empty;
                }
                else
                {
                    _version = value;
                }
                
                this.CallPropertyChangedEventHandler("Version");
            }
        }

        public String Publisher
        {
            get
            {
                return _publisher;
            }
            set
            {
                this.CallPropertyChangingEventHandler("Publisher", value);
                
                if (String.IsNullOrWhiteSpace(value) == true)
                {
                    _publisher = String.Empty;
                }
                else
                {
                    _publisher = value;
                }
                
                this.CallPropertyChangedEventHandler("Publisher");
            }
        }

        /// <summary>
        /// XapPath raises no notification. Resigned reads it on each access.
        /// </summary>
        public String XapPath { get; set; }

        public Guid AppGuid { get; set; }

        public Boolean Installed
        {
            get
            {
                return _installed;
            }
            set
            {
                this.CallPropertyChangingEventHandler("Installed", value);
                // Announces the visibility that InstalledToVisibility will report for the new
                // value. The getter itself reads _installed.
                this.CallPropertyChangingEventHandler("InstalledToVisibility", value == true ? Visibility.Visible : Visibility.Hidden);

                _installed = value;
                
                this.CallPropertyChangedEventHandler("Installed");
                this.CallPropertyChangedEventHandler("InstalledToVisibility");
            }
        }

        /// <summary>
        /// Loading, Downloading, Failed, None and Installed count as cancellable or removable.
        /// Checking, Installing, Updating, Uninstalling and Resigning return false. For example,
        /// Status = Installing gives CanBeCancelled false and RemovableToVisibility Hidden.
        /// </summary>
        private bool GetCanBeCancelledFromStatus(StatusType status)
        {
            if (status == StatusType.Downloading ||
                status == StatusType.Loading ||
                status == StatusType.Failed ||
                status == StatusType.None ||
                status == StatusType.Installed)
            {
                return true;
            }

            return false;
        }
        public Boolean CanBeCancelled
        {
            get
            {
                return GetCanBeCancelledFromStatus(_status);
            }
        }

        public Visibility InstalledToVisibility
        {
            get
            {
                if (_installed == false)
                {
                    return Visibility.Hidden;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Mirrors CanBeCancelled, so it changes only when Status changes. The Status setter is
        /// what notifies for it.
        /// </summary>
        public Visibility RemovableToVisibility
        {
            get
            {
                if (this.CanBeCancelled == false)
                {
                    return Visibility.Hidden;
                }

                return Visibility.Visible;
            }
        }

        public Visibility ExceptionToVisibility
        {
            get
            {
                // Reads the Exception property, which is the same _exception field its setter
                // writes.
                if (Exception == null)
                {
                    return Visibility.Hidden;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Hidden only when both bounds are exactly zero. Min 0 and max 100 is Visible, and so is
        /// min 5 with max 0.
        /// </summary>
        private Visibility GetProgressVisibility(Double max, Double min)
        {
            if (max == 0.0 && min == 0.0)
            {
                return Visibility.Hidden;
            }

            return Visibility.Visible;
        }
        public Visibility ProgressVisibility
        {
            get
            {
                return GetProgressVisibility(_progressMax, _progressMin);
            }
        }

        public Double ProgressMax
        {
            get
            {
                return _progressMax;
            }
            set
            {
                // Returns early so an unchanged value raises no notifications. Double equality is
                // exact, and NaN never equals itself, so assigning NaN always notifies.
                if (_progressMax == value) return;

                this.CallPropertyChangingEventHandler("ProgressMax", value);
                // Passes the visibility computed from the new max and the current min, because
                // _progressMax still holds the old value at this point.
                this.CallPropertyChangingEventHandler("ProgressVisibility", GetProgressVisibility(value, _progressMin));
                
                _progressMax = value;
                
                this.CallPropertyChangedEventHandler("ProgressMax");
                this.CallPropertyChangedEventHandler("ProgressVisibility");
            }
        }

        public Double ProgressMin
        {
            get
            {
                return _progressMin;
            }
            set
            {
                if (_progressMin == value) return;

                this.CallPropertyChangingEventHandler("ProgressMin", value);
                // Same as ProgressMax, but it combines the current max with the incoming min.
                this.CallPropertyChangingEventHandler("ProgressVisibility", GetProgressVisibility(_progressMax, value));

                _progressMin = value;
                
                this.CallPropertyChangedEventHandler("ProgressMin");
                this.CallPropertyChangedEventHandler("ProgressVisibility");
            }
        }

        public Double ProgressValue
        {
            get
            {
                return _progressValue;
            }
            set
            {
                // Has no derived properties, so only ProgressValue itself is announced.
                if (_progressValue == value) return;

                this.CallPropertyChangingEventHandler("ProgressValue", value);

                _progressValue = value;
                
                this.CallPropertyChangedEventHandler("ProgressValue");
            }
        }

        public Exception Exception
        {
            get
            {
                return _exception;
            }
            set
            {
                this.CallPropertyChangingEventHandler("Exception", value);
                // A non-null exception makes ExceptionToVisibility Visible. Assigning null hides
                // it again.
                this.CallPropertyChangingEventHandler("ExceptionToVisibility", value != null ? Visibility.Visible : Visibility.Hidden);
                
                _exception = value;
                
                this.CallPropertyChangedEventHandler("Exception");
                this.CallPropertyChangedEventHandler("ExceptionToVisibility");
            }
        }

        public StatusType Status
        {
            get
            {
                return _status;
            }
            set
            {
                // Status notifies under its own name and for the values derived from it.
                this.CallPropertyChangingEventHandler("Status", value);
                // Each derived value is computed from the incoming status, because _status is not
                // updated until after these calls.
                this.CallPropertyChangingEventHandler("CanBeCancelled", GetCanBeCancelledFromStatus(value));
                // GetStatusString may consult the localization here, so a language change since
                // the last read is picked up.
                this.CallPropertyChangingEventHandler("StatusString", GetStatusString(value));
                this.CallPropertyChangingEventHandler("RemovableToVisibility", GetCanBeCancelledFromStatus(value) ? Visibility.Visible : Visibility.Hidden);
                this.CallPropertyChangingEventHandler("StatusVisibility", GetStatusVisibility(value));

                _status = value;
                
                this.CallPropertyChangedEventHandler("Status");
                this.CallPropertyChangedEventHandler("CanBeCancelled");
                this.CallPropertyChangedEventHandler("StatusString");
                this.CallPropertyChangedEventHandler("RemovableToVisibility");
                this.CallPropertyChangedEventHandler("StatusVisibility");
            }
        }

        /// <summary>
        /// Maps each active status to a key of the form XapFileInfo.StatusString.&lt;Status&gt;
        /// when a localization exists, and otherwise to an English literal. None and any value not
        /// listed give String.Empty.
        /// </summary>
        private String GetStatusString(StatusType statusType)
        {
            switch (statusType)
            {
                case StatusType.Loading:
                    if (LocalizationMgr != null)
                    {
                        return LocalizationMgr.GetLocalizedString("XapFileInfo.StatusString.Loading", null);
                    }

                    return "Loading ...";

                case StatusType.Checking:
                    if (LocalizationMgr != null)
                    {
                        return LocalizationMgr.GetLocalizedString("XapFileInfo.StatusString.Checking", null);
                    }

                    return "Checking ...";

                case StatusType.Installing:
                    if (LocalizationMgr != null)
                    {
                        return LocalizationMgr.GetLocalizedString("XapFileInfo.StatusString.Installing", null);
                    }

                    return "Installing ...";

                case StatusType.Updating:
                    if (LocalizationMgr != null)
                    {
                        return LocalizationMgr.GetLocalizedString("XapFileInfo.StatusString.Updating", null);
                    }

                    return "Updating ...";

                case StatusType.Uninstalling:
                    if (LocalizationMgr != null)
                    {
                        return LocalizationMgr.GetLocalizedString("XapFileInfo.StatusString.Uninstalling", null);
                    }

                    return "Uninstalling ...";

                case StatusType.Installed:
                    if (LocalizationMgr != null)
                    {
                        return LocalizationMgr.GetLocalizedString("XapFileInfo.StatusString.Installed", null);
                    }

                    return "Installed.";

                case StatusType.Downloading:
                    if (LocalizationMgr != null)
                    {
                        return LocalizationMgr.GetLocalizedString("XapFileInfo.StatusString.Downloading", null);
                    }

                    return "Downloading ...";

                case StatusType.Failed:
                    if (LocalizationMgr != null)
                    {
                        return LocalizationMgr.GetLocalizedString("XapFileInfo.StatusString.Failed", null);
                    }

                    // Failed has its own key. Its fallback text differs in form from the "... ..."
                    // progress wording used for the other statuses.
                    return "Failed to install.";
                case StatusType.Resigning:
                    if (LocalizationMgr != null)
                    {
                        return LocalizationMgr.GetLocalizedString("XapFileInfo.StatusString.Resigning", null);
                    }

                    return "Resigning ...";

                case StatusType.None:
                    return String.Empty;

                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Compares the status text case-insensitively with the empty string. For example, Status =
        /// None yields String.Empty and therefore Hidden, while Loading yields "Loading ..." or its
        /// localized text and therefore Visible.
        /// </summary>
        private Visibility GetStatusVisibility(StatusType statusType)
        {
            if (String.Compare(GetStatusString(statusType), String.Empty, true) == 0)
            {
                return Visibility.Hidden;
            }

            return Visibility.Visible;
        }
        /// <summary>
        /// Recomputes from _status and the current localization on each read.
        /// </summary>
        public Visibility StatusVisibility
        {
            get
            {
                return GetStatusVisibility(_status);
            }
        }

        /// <summary>
        /// Not cached: each read resolves the string again, so the result follows the current
        /// language.
        /// </summary>
        public String StatusString
        {
            get
            {
                return GetStatusString(_status);
            }
        }

        public Boolean Resigned
        {
            get
            {
                // Returns false without calling the utility when no path is set or the file does
                // not exist on disk. Every read touches the file system.
                if (String.IsNullOrWhiteSpace(this.XapPath) == true
                    || System.IO.File.Exists(this.XapPath) == false)
                {
                    return false;
                }

                // Passes the whole object, so the utility can read XapPath and the other metadata
                // on it.
                return XapFileInfoUtility.IsXapResigned(this);
            }
        }

        /// <summary>
        /// A plain backing field with no notifications, unlike the metadata setters above.
        /// </summary>
        public RuntimeType RuntimeType
        {
            get { return _runtimeType; }
            set { _runtimeType = value; }
        }
        #endregion
    }
}
