/*
 * Describes one file or folder as a node in a tree, with a parent link and separate lists for file
 * children and folder children. It also offers text forms of the last access time and the size for
 * display.
 */
using System;
using System.Collections.Generic;
using System.IO;
using XapDeploymentTool.Utilities;

namespace XapDeploymentTool.UI
{
	public class DisplayItem_FileInfo
	{
		private string _path;

		public string Path
		{
			get
			{
				return _path;
			}
			// Lowercases the value and turns each doubled backslash into one, so C:\Data\\App.xap
			// is stored as c:\data\app.xap. Empty or whitespace values skip the lowercasing.
			set
			{
				if(!string.IsNullOrWhiteSpace(value))
					_path = value.ToLower().Replace("\\\\", "\\");
				else
					_path = value.Replace("\\\\", "\\");
			}
		}

		public string Name
		{
			get;
			set;
		}

		public DateTime CreationTime
		{
			get;
			set;
		}

		public FileAttributes FileAttribute
		{
			get;
			set;
		}

		public DateTime LastAccessTime
		{
			get;
			set;
		}

		public DateTime LastWriteTime
		{
			get;
			set;
		}

		public long Length
		{
			get;
			set;
		}

		public bool IsDirectory
		{
			get;
			set;
		}

		public List<DisplayItem_FileInfo> FileChildren
		{
			get;
			set;
		}

		public List<DisplayItem_FileInfo> FolderChildren
		{
			get;
			set;
		}

		public DisplayItem_FileInfo Parent
		{
			get;
			set;
		}

		/// <summary>
		/// Both child lists start empty so callers can add to them at once. The parent is stored as
		/// given, and null marks a root.
		/// </summary>
		public DisplayItem_FileInfo(DisplayItem_FileInfo parent)
		{
			FileChildren = new List<DisplayItem_FileInfo>();
			FolderChildren = new List<DisplayItem_FileInfo>();
			Parent = parent;
		}

		public string DisplayLastAccessTime
		{
			get
			{
				return LastAccessTime.ToShortDateString() + " " + LastAccessTime.ToShortTimeString();
			}
		}

		/// <summary>
		/// Uses Utility.GetDisplaySizeString, so a zero Length shows as "n/a B".
		/// </summary>
		public string DisplayLength
		{
			get
			{
				return Utility.GetDisplaySizeString(this.Length);
			}
		}

	}
}
