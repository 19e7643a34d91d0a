/*
 * Builds a dotted key from the Name values of a WPF element and its logical ancestors, and uses it
 * with a property name to look up, format, add or remove strings in a Localization object.
 * GetFullNamespace walks up FrameworkElement.Parent recursively and skips unnamed elements. When
 * called from a thread that may not read Name, it re-runs itself on the element's dispatcher. The
 * last element and its key are kept in static fields shared by all callers.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace XapDeploymentTool.Globalization
{
    public static class WPFUILocalization
    {
        private static FrameworkElement _previousTargetObj;
        private delegate String GetFullNamespaceHandler(FrameworkElement targetObj);
        private static string _previousFullNamespace;

        /// <summary>
        /// Example: a Button named okButton inside an unnamed Grid inside a Window named MainWindow
        /// yields "MainWindow.okButton". With propertyName "Content", the lookup key becomes
        /// "MainWindow.okButton.Content".
        /// </summary>
        private static String GetFullNamespace(FrameworkElement targetObj)
        {
            String fullNamespace = "";
            bool isNameReadInvalid = false;

            if (_previousTargetObj != null && _previousTargetObj == targetObj && String.IsNullOrWhiteSpace(_previousFullNamespace))
            {
                return _previousFullNamespace;
            }

            try
            {
                // A dummy read. WPF throws InvalidOperationException when a dependency property is
                // read off the element's owning thread, and that is how the wrong-thread case is
                // detected.
                if (targetObj.Name == null)
                { }
            }
            catch (InvalidOperationException)
            {
                isNameReadInvalid = true;
            }

            if (isNameReadInvalid == false)
            {
                if (targetObj.Parent != null && targetObj.Parent is FrameworkElement)
                {
                    fullNamespace += GetFullNamespace((FrameworkElement)targetObj.Parent);
                }

                // A dot is added only when an ancestor produced a part, so a key never starts with
                // one.
                if (String.IsNullOrWhiteSpace(fullNamespace))
                {
                    fullNamespace += String.IsNullOrWhiteSpace(targetObj.Name) ? "" : targetObj.Name;
                }
                else
                {
                    fullNamespace += String.IsNullOrWhiteSpace(targetObj.Name) ? "" : "." + targetObj.Name;
                }
            }
            else
            {
                // Invoke blocks until the element's thread has computed the key, and that result
                // is returned here.
                fullNamespace = targetObj.Dispatcher.Invoke(new GetFullNamespaceHandler(GetFullNamespace), DispatcherPriority.Input, targetObj).ToString();
            }

            // Overwritten after every computation, so the stored pair reflects the most recently
            // resolved element.
            _previousFullNamespace = fullNamespace;
            _previousTargetObj = targetObj;

            return fullNamespace;
        }

        /// <summary>
        /// Returns a localized UI string, and auto-resolve the element's full name by identifying its parent and grand-parents
        /// </summary>
        public static String GetLocalizedString(this Localization localization, FrameworkElement targetObj, String propertyName, String defaultValue = null)
        {
            return localization.GetLocalizedString(GetFullNamespace(targetObj) + "." + propertyName, defaultValue);
        }

        /// <summary>
        /// Returns a formated localized string
        /// </summary>
        public static string GetFormatedLocalizedString(this Localization localization, FrameworkElement targetObj, String propertyName, params String[] args)
        {
            return localization.GetFormatedLocalizedString(GetFullNamespace(targetObj) + "." + propertyName, args);
        }

        /// <summary>
        /// Registers a UI string, and auto-resolve the element's full name by identifying its parent and grand-parents
        /// </summary>
        public static void AddLocalizedString(this Localization localization, FrameworkElement targetObj, String propertyName, String str)
        {
            localization.AddLocalizedString(GetFullNamespace(targetObj) + "." + propertyName, str);
        }

        /// <summary>
        /// Remove a UI string, and auto-resolve the element's full name by identifying its parent and grand-parents
        /// </summary>
        public static void RemoveLocalizedString(this Localization localization, FrameworkElement targetObj, String propertyName)
        {
            localization.RemoveLocalizedString(GetFullNamespace(targetObj) + "." + propertyName);
        }
    }
}
