/*
 * Turns an exception into a localized message box shown through either Windows Forms or WPF.
 * GetExceptionMsgBoxInfo first strips AggregateException and TargetInvocationException wrappers,
 * then chooses texts, buttons and icon by exception type and, for SmartDeviceException, by error
 * code. Both Show methods fetch the current localization, show the box, and open the box's URL
 * when the user answers Yes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.SmartDevice.Connectivity;
using XapDeploymentTool.Globalization;

using XF = System.Windows.Forms;

namespace XapDeploymentTool.Utilities
{
    public static class ExceptionProcessing
    {
        /// <summary>
        /// Toolkit-neutral box description: button and icon are WPF enum values stored as int, and
        /// URL stays null for boxes without a link.
        /// </summary>
        private struct MsgBoxInfo
        {
            public string Caption;
            public string Text;
            public int MessageBoxButton;
            public int MessageBoxImage;
            public string URL;

            public MsgBoxInfo(string text, string caption, int msgboxBtn, int msgboxImg)
                : this(text, caption, msgboxBtn, msgboxImg, null)
            {
            }
            public MsgBoxInfo(string text, string caption, int msgboxBtn, int msgboxImg, string url)
            {
                this.Caption = caption;
                this.Text = text;
                this.MessageBoxButton = msgboxBtn;
                this.MessageBoxImage = msgboxImg;
                this.URL = url;
            }
        }

        private static Localization _localizationMgr;
        /// <summary>
        /// Returns LocalizationManager.CurrentLocalization as of each call, refreshing the cached
        /// field when it differs, so messages follow a language change made while the program runs.
        /// </summary>
        private static Localization LocalizationMgr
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


        private static MsgBoxInfo GetExceptionMsgBoxInfo(Exception ex, Localization localizationMgr)
        {
            //De-wrap AggregateException & TargetInvocationException.
            for (; ; )
            {
                // Unwraps repeatedly: an AggregateException holding a TargetInvocationException
                // holding an IOException ends on the IOException. For an AggregateException only
                // InnerException, its first inner exception, is followed, and a wrapper with no
                // inner exception is kept as it is.
                if ((ex is AggregateException) || (ex is TargetInvocationException))
                {
                    if (ex.InnerException != null)
                    {
                        ex = ex.InnerException;
                        continue;
                    }
                }
                break;
            }

            // Four device error codes map to fixed localized texts without the exception message;
            // any other code falls through to the general-failure box.
            if (ex is SmartDeviceException)
            {
                if (((SmartDeviceException)ex).ErrorCode == unchecked((int)0x89740006))
                {
                    return new MsgBoxInfo(
                        localizationMgr.GetLocalizedString("MsgBox.UnlockScreenRequired.Text"),
                        localizationMgr.GetLocalizedString("MsgBox.UnlockScreenRequired.Caption"),
                        (int)System.Windows.MessageBoxButton.OK,
                        (int)System.Windows.MessageBoxImage.Information);
                }
                else if (((SmartDeviceException)ex).ErrorCode == unchecked((int)0x89731811))
                {
                    return new MsgBoxInfo(
                        localizationMgr.GetLocalizedString("MsgBox.ZuneNotLaunched.Text"),
                        localizationMgr.GetLocalizedString("MsgBox.ZuneNotLaunched.Caption"),
                        (int)System.Windows.MessageBoxButton.OK,
                        (int)System.Windows.MessageBoxImage.Information);
                }
                else if (((SmartDeviceException)ex).ErrorCode == unchecked((int)0x8103010B))
                {
                    return new MsgBoxInfo(
                       localizationMgr.GetLocalizedString("MsgBox.XapSignatureFailed.Text"),
                       localizationMgr.GetLocalizedString("MsgBox.XapSignatureFailed.Caption"),
                       (int)System.Windows.MessageBoxButton.OK,
                       (int)System.Windows.MessageBoxImage.Error);
                }
                else if (((SmartDeviceException)ex).ErrorCode == unchecked((int)0x89731812))
                {
                    return new MsgBoxInfo(
                       localizationMgr.GetLocalizedString("MsgBox.DeviceIsNotConnected.Text"),
                       localizationMgr.GetLocalizedString("MsgBox.DeviceIsNotConnected.Caption"),
                       (int)System.Windows.MessageBoxButton.OK,
                       (int)System.Windows.MessageBoxImage.Error);
                }
                else
                {
                    // General failures show the exception message and ask Yes/No, with a localized
                    // URL opened on Yes.
                    return new MsgBoxInfo(
                        localizationMgr.GetFormatedLocalizedString("MsgBox.GeneralFailure.Text", ex.Message),
                        localizationMgr.GetLocalizedString("MsgBox.GeneralFailure.Caption"),
                        (int)System.Windows.MessageBoxButton.YesNo,
                        (int)System.Windows.MessageBoxImage.Error,
                        localizationMgr.GetLocalizedString("MsgBox.GeneralFailure.URL")
                        );
                }
            }
            else if (ex is ZipException)
            {
                // The code raising a ZipException must put the xap path under the Data key
                // XapFileName; only its file name part is shown.
                return new MsgBoxInfo(
                        localizationMgr.GetFormatedLocalizedString("MsgBox.InvalidXapFile.Text", Path.GetFileName(ex.Data["XapFileName"].ToString())),
                        localizationMgr.GetLocalizedString("MsgBox.InvalidXapFile.Caption"),
                        (int)System.Windows.MessageBoxButton.OK,
                        (int)System.Windows.MessageBoxImage.Error
                        );
            }
            else if (ex is FormatException && ex.Data["XapFileName"] != null)
            {
                // A FormatException counts as an invalid xap only when it carries that key;
                // without it, it is treated as a general failure.
                return new MsgBoxInfo(
                          localizationMgr.GetFormatedLocalizedString("MsgBox.InvalidXapFile.Text", Path.GetFileName(ex.Data["XapFileName"].ToString())),
                          localizationMgr.GetLocalizedString("MsgBox.InvalidXapFile.Caption"),
                          (int)System.Windows.MessageBoxButton.OK,
                          (int)System.Windows.MessageBoxImage.Error
                          );
            }
            else
            {
                return new MsgBoxInfo(
                       localizationMgr.GetFormatedLocalizedString("MsgBox.GeneralFailure.Text", ex.Message),
                       localizationMgr.GetLocalizedString("MsgBox.GeneralFailure.Caption"),
                       (int)System.Windows.MessageBoxButton.YesNo,
                       (int)System.Windows.MessageBoxImage.Error,
                       localizationMgr.GetLocalizedString("MsgBox.GeneralFailure.URL")
                       );
            }
        }

        public static void WinForms_ShowExceptionMsgBox(Exception ex)
        {
            MsgBoxInfo msgBoxInfo = GetExceptionMsgBoxInfo(ex, LocalizationMgr);
            // WPF's numeric values for OK, YesNo, Information and Error equal the Windows Forms
            // ones, so the casts keep their meaning. Only the YesNo boxes can return Yes, so the
            // URL opens only for general failures.
            if (XF.MessageBox.Show(
                    msgBoxInfo.Text,
                    msgBoxInfo.Caption,
                    (XF.MessageBoxButtons)msgBoxInfo.MessageBoxButton,
                    (XF.MessageBoxIcon)msgBoxInfo.MessageBoxImage
                    ) == XF.DialogResult.Yes)
            {
                if (!string.IsNullOrWhiteSpace(msgBoxInfo.URL))
                {
                    // Process.Start hands the URL to the shell; the returned Process, which may be
                    // null, is disposed at once since nothing waits on it.
                    using (Process.Start(msgBoxInfo.URL))
                    {
                    }
                }
            }
        }
        public static void WPF_ShowExceptionMsgBox(Exception ex)
        {
            MsgBoxInfo msgBoxInfo = GetExceptionMsgBoxInfo(ex, LocalizationMgr);
            // Same flow as the Windows Forms version, with the stored ints cast back to the WPF
            // enums they came from.
            if (System.Windows.MessageBox.Show(
                    msgBoxInfo.Text,
                    msgBoxInfo.Caption,
                    (System.Windows.MessageBoxButton)msgBoxInfo.MessageBoxButton,
                    (System.Windows.MessageBoxImage)msgBoxInfo.MessageBoxImage
                    ) == System.Windows.MessageBoxResult.Yes)
            {
                if (!string.IsNullOrWhiteSpace(msgBoxInfo.URL))
                {
                    using (Process.Start(msgBoxInfo.URL))
                    {
                    }
                }
            }
        }
    }
}
