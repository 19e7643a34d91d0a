/*
 * Reads entries from a Windows string table. It prefers a localized .mui satellite that matches
 * the culture of the thread that builds the loader, and falls back to the module itself.
 */
using System;
using Vestris.ResourceLib;
using System.IO;
using System.Threading;

namespace XapDeploymentTool.Utilities
{
	public class ResourceStringLoader
		: IDisposable
	{
		private string _dllFileName;

		public string DllFileName
		{
			get
			{
				return _dllFileName;
			}
		}

		private string _langFileName;
		/// <summary>
		/// First tries dir\culture-name\file.mui, then dir\file.LCID.mui with the LCID as four
		/// zero-padded hex digits. For example, LCID 1033 formats as " 409" and becomes
		/// ".0409.mui". Returns null if neither file exists.
		/// </summary>
		private string GetMUIFileAddress()
		{
			string address = Path.GetDirectoryName(_dllFileName) + @"\" + Thread.CurrentThread.CurrentCulture.Name + @"\" + Path.GetFileName(_dllFileName) + ".mui";			
			if (File.Exists(address))
			{
				return address;
			}

			address = Path.GetDirectoryName(_dllFileName) + @"\" + Path.GetFileName(_dllFileName) + string.Format(".{0,4:X}.mui", Thread.CurrentThread.CurrentCulture.LCID).Replace(' ', '0');
			if (File.Exists(address))
			{
				return address;
			}

			return null;
		}

		private ResourceStringLoader()
		{

		}

		public ResourceStringLoader(string filename)
		{
			_dllFileName = filename;
			_langFileName = GetMUIFileAddress();
			if (string.IsNullOrEmpty(_langFileName))
				_langFileName = _dllFileName;
		}

		/// <summary>
		/// Reloads the whole string block that holds id from the chosen file on every call, then
		/// picks the entry by id.
		/// </summary>
		public string Load(ushort id)
		{
			StringResource sr = new StringResource();
			sr.Name = new ResourceId((uint)StringResource.GetBlockId(id));
			sr.LoadFrom(_langFileName);
			return sr[id];
		}


		#region IDisposable Members

		/// <summary>
		/// Clears only the module name. The chosen file path is kept, so Load keeps reading from
		/// it.
		/// </summary>
		public void Dispose()
		{
			_dllFileName = null;
			GC.SuppressFinalize(this);
		}

		#endregion

		~ResourceStringLoader()
		{
			Dispose();
		}
	}
}
