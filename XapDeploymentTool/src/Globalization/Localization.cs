using Zallano.Foundations.Common.Objects;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace XapDeploymentTool.Globalization
{
	/// <summary>
	/// Named set of localized strings, matched by name ignoring case.
	/// </summary>
	public sealed class Localization : XmlSerializableObject
	{
		#region Fields
		/// <summary>
		/// Samples an element index so that the next parsing duration doesn't have to be long enough to find it.
		/// </summary>
		private int
			previousLocalizedStringIndex = -1;
		/// <summary>
		/// Samples a specified item in case the application wants to look for the same item in the <see cref="Localization"/>.
		/// </summary>
		private string
			previousLocalizedName;
		/// <summary>
		/// The list of all localized strings of this localization.
		/// </summary>
		private List<LocalizedString>
			_localizedStringList;
		#endregion

		#region Properties
		/// <summary>
		/// Specifies the friendly <see cref="Name"/> of the written localization.
		/// </summary>
		public string Name
		{
			get;
			set;
		}

		/// <summary>
		/// Specifies the <see cref="DisplayName"/> (or the native name) of the written localization.
		/// </summary>
		public string DisplayName
		{
			get;
			set;
		}

		[XmlArray("LocalizedStrings"), XmlArrayItem("String")]
		public LocalizedString[] LocalizedStrings
		{
			// Returns a copy of the list.
			get { return _localizedStringList.ToArray(); }
			set
			{
				_localizedStringList.Clear();
				// The cached index would point into the replaced list, so the cache is cleared.
				previousLocalizedName = null;
				previousLocalizedStringIndex = -1;
				if (value != null) _localizedStringList.AddRange(value);
			}
		}
		#endregion

		#region Constructors
		public Localization()
		{
			_localizedStringList = new List<LocalizedString>();
		}
		#endregion

		#region Methods

		public string GetLocalizedString(string name, string defaultValue = null)
		{
			// Cache hit; any change that shifts indexes must clear this cache.
			if (String.Compare(previousLocalizedName, name, true) == 0 && previousLocalizedStringIndex >= 0)
				return _localizedStringList[previousLocalizedStringIndex].Value;

			LocalizedString localizedString;
			for (int i = 0; i < _localizedStringList.Count; i++)
			{
				localizedString = _localizedStringList[i];
				if (String.Compare(localizedString.Name, name, true) == 0)
				{
					previousLocalizedName = localizedString.Name;
					previousLocalizedStringIndex = i;
					return localizedString.Value;
				}
			}
			return defaultValue;
		}

		public string GetFormatedLocalizedString(string name, params string[] args)
		{
			string str = GetLocalizedString(name, null);
			// Blank or missing text returns null instead of formatting it.
			if (string.IsNullOrWhiteSpace(str)) return null;
			// Placeholders beyond the supplied arguments make string.Format throw FormatException.
			return string.Format(str, args);
		}


		public bool ContainsLocalizedString(string name)
		{
			foreach (var str in _localizedStringList)
			{
				if (String.Compare(str.Name, name, true) == 0) return true;
			}
			return false;
		}

		/// <summary>
		/// Duplicate names, ignoring case, are rejected.
		/// </summary>
		public void Add(LocalizedString localizedStringItem)
		{
			if (ContainsLocalizedString(localizedStringItem.Name))
				throw new ArgumentException(string.Format("Localized string \"{0}\" exists already.", localizedStringItem.Name));
			_localizedStringList.Add(localizedStringItem);
		}


		public void Remove(LocalizedString localizedStringItem)
		{
			RemoveLocalizedString(localizedStringItem.Name);
		}

		public void AddLocalizedString(string name, string value)
		{
			// Only this method rejects blank names.
			if (string.IsNullOrWhiteSpace(name))
				throw new ArgumentNullException("name");
			if (ContainsLocalizedString(name))
				throw new ArgumentException(string.Format("Localized string \"{0}\" exists already.", name));
			_localizedStringList.Add(new LocalizedString() { Name = name, Value = value });
		}

		public void RemoveLocalizedString(string name)
		{
			for (int i=0; i<_localizedStringList.Count; i++)
			{
				if(String.Compare(_localizedStringList[i].Name, name, true) == 0)
				{
					_localizedStringList.RemoveAt(i);
					// Removal shifts later indexes, so the cache is cleared.
					previousLocalizedName = null;
					previousLocalizedStringIndex = -1;
					// Names are unique, so only the first match needs removing.
					return;
				}
			}
		}
		#endregion

		#region LocalizedString
		public class LocalizedString
		{
			public string Name
			{
				get;
				set;
			}

			public string Value
			{
				get;
				set;
			}
		}
		#endregion
	}
}
