using System;
using System.Windows;
using System.Windows.Forms;

namespace XapDeploymentTool.UI
{
    public static class WPFWndToWin32Wnd
    {
        /// <summary>
        /// Lets a WPF window act as the owner of a Windows Forms dialog. The visual must be shown
        /// in an HwndSource; otherwise source is null and reading Handle throws.
        /// </summary>
        public static IWin32Window GetIWin32Window(this System.Windows.Media.Visual visual)
        {
            var source = System.Windows.PresentationSource.FromVisual(visual) as System.Windows.Interop.HwndSource;
            return new OldWindow(source.Handle);
        }

        /// <summary>  
        /// IWin32Wrapper allows mechanisms that require a WIndows Form Handle <see cref="IWin32Window" /> to work with 
        /// a reference of a Win32 Handler  
        /// </summary>  
        private class OldWindow : IWin32Window
        {
            private readonly IntPtr _handle;

            public OldWindow(IntPtr handle)
            {
                _handle = handle;
            }

            #region IWin32Window Members  
            IntPtr IWin32Window.Handle
            {
                get { return _handle; }
            }
            #endregion
        }  
    }  
}
