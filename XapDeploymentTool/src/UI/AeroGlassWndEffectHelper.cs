using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using XapDeploymentTool.Utilities;

namespace XapDeploymentTool.UI
{
	/// <summary>
	/// Extends a window's glass frame into its client area (Windows desktop composition).
	/// </summary>
	public static class AeroGlassWndEffectHelper
	{
		[StructLayout(LayoutKind.Sequential)]
		private struct MARGINS
		{
			public int Left;
			public int Right;
			public int Top;
			public int Bottom;
		}

		[DllImport("dwmapi.dll", PreserveSig = false)]
		private static extern void DwmExtendFrameIntoClientArea(IntPtr hwnd, ref MARGINS margins);

		[DllImport("dwmapi.dll", PreserveSig = false)]
		private static extern bool DwmIsCompositionEnabled();

		/// <summary>
		/// Extends the glass frame by the thickness when the EnableWindowGlassEffect setting is on
		/// and desktop composition is there; otherwise does nothing. Call it once the window has a
		/// handle (SourceInitialized).
		/// </summary>
		public static void ExtendGlassFrame(Window window, Thickness margin, AppConfiguration settings)
		{
			if (window == null)
			{
				throw new ArgumentNullException("window");
			}
			if (settings == null || !settings.ObtainAppConfigurationItemAsBool(ConfigKeyNames.EnableWindowGlassEffect, false))
			{
				return;
			}
			try
			{
				if (Environment.OSVersion.Platform != PlatformID.Win32NT || Environment.OSVersion.Version.Major < 6 || !DwmIsCompositionEnabled())
				{
					return;
				}
				IntPtr hwnd = new WindowInteropHelper(window).Handle;
				window.Background = Brushes.Transparent;
				HwndSource.FromHwnd(hwnd).CompositionTarget.BackgroundColor = Colors.Transparent;
				var margins = new MARGINS
				{
					Left = (int)margin.Left,
					Right = (int)margin.Right,
					Top = (int)margin.Top,
					Bottom = (int)margin.Bottom
				};
				DwmExtendFrameIntoClientArea(hwnd, ref margins);
			}
			catch (DllNotFoundException)
			{
			}
		}
	}
}
