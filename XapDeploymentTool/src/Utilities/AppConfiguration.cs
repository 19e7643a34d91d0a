using Zallano.Foundations.Common.Objects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace XapDeploymentTool.Utilities
{
	/// <summary>
	/// Named settings kept sorted by name, case-insensitively, so lookups can use binary search.
	/// </summary>
	public class AppConfiguration : XmlSerializableObject
	{
		/// <summary>
		/// Adapts a Comparison delegate to IComparer, which List.BinarySearch requires.
		/// </summary>
		private class Comparer : IComparer<AppConfigurationItem>
		{
			private Comparison<AppConfigurationItem> _comparison;

			public Comparer(Comparison<AppConfigurationItem> comparison)
			{
				// A null delegate would only fail later inside Compare, so it is rejected here.
				if (comparison == null) throw new ArgumentNullException("comparison");
				_comparison = comparison;
			}

			public int Compare(AppConfigurationItem x, AppConfigurationItem y)
			{
				return _comparison(x, y);
			}
		}

		List<AppConfigurationItem> _appConfigList;
		/// <summary>
		/// Case-insensitive name order; every sort and search must use this same rule or binary
		/// search returns wrong indexes.
		/// </summary>
		Comparison<AppConfigurationItem> _compareWithName = (x, y) => String.Compare(x.Name, y.Name, true);

		/// <summary>
		/// Initializes the <see cref="AppConfiguration"/> instance.
		/// </summary>
		public AppConfiguration()
		{
			_appConfigList = new List<AppConfigurationItem>();
		}
		#region Attributes/Properties
		public string Version { get; set; }

		public string ConfigurationName { get; set; }

		public Guid ConfiguartionGuid { get; set; }

		/// <summary>
		/// Obtains or sets the configuration structure followed by this configuration.
		/// </summary>
		[XmlArray(ElementName = "Items"), XmlArrayItem(ElementName = "Item")]
		public AppConfigurationItem[] AppConfigItems
		{
			// Returns a copy, so changing the array does not change the stored items.
			get
			{
				return _appConfigList.ToArray();
			}
			set
			{
				// Setting null leaves the configuration empty rather than throwing.
				_appConfigList.Clear();
				if (value != null)
				{
					_appConfigList.AddRange(value);
					// Deserialized or assigned items may arrive unsorted; sorting restores the
					// order binary search needs.
					_appConfigList.Sort(_compareWithName);
				}
			}
		}
		#endregion

		#region Indexers

		/// <summary>
		/// Indexer for obtaining a configuration item as in string.
		/// </summary>
		[XmlIgnore]
		public string this[string name]
		{
			// Never returns null for a missing name: the lookup creates and stores an empty item,
			// so even reading adds an entry.
			get { return ObtainAppConfigurationItem(name).Value; }
		}

		/// <summary>
		/// Indexer for obtaining a configuration item as in <c>string</c>.
		/// </summary>
		[XmlIgnore]
		public string this[int index]
		{
			// Index refers to the sorted order, so an item's index can shift after any Add.
			get { return GetAppConfigurationItem(index).Value; }
		}

		#endregion

		#region Indicators
		/// <summary>
		/// Obtains the number of configuration items.
		/// </summary>
		[XmlIgnore]
		public int Count
		{
			get { return _appConfigList.Count; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Returns a value indicating whether the application configuration contains
		/// the configuration item with the specified name.
		/// </summary>
		/// <param name="name">The name of the configuration item.</param>
		/// <returns>A value indicating whether the configuration exists.</returns>
		public bool Contains(string name)
		{
			// Linear scan that does not depend on the sort order; unlike the indexer it never adds
			// an item.
			foreach (AppConfigurationItem configItem in _appConfigList)
			{
				if (String.Compare(configItem.Name, name, true) == 0) return true;
			}
			return false;
		}

		/// <summary>
		/// Obtains the application configuration item.
		/// Creates an empty application configuration item if configuration item with the specified name does not exist
		/// </summary>
		/// <param name="name">The name of the configuration item to be retrieved.</param>
		/// <returns>The configuration item stored.</returns>
		public AppConfigurationItem ObtainAppConfigurationItem(string name)
		{
			// Negative result means not found; BinarySearch returns the complement of the
			// insertion point.
			int index = GetAppConfigurationItemWithName(name);
			if (index >= 0)
			{
				return _appConfigList[index];
			}
			else
			{
				AppConfigurationItem appConfigItem = new AppConfigurationItem() { Name = name };
				// Add re-sorts, so the new item is findable by binary search on the next call.
				Add(appConfigItem);
				return appConfigItem;
			}
		}

		/// <summary>
		/// Obtains the index of the configuration item with the specified name.
		/// </summary>
		/// <param name="name">The target configuration item's name.</param>
		/// <returns>The index of the target configuration item.</returns>
		private int GetAppConfigurationItemWithName(string name)
		{
			// A throwaway item carries the name, because BinarySearch compares whole items.
			return _appConfigList.BinarySearch(0, _appConfigList.Count, new AppConfigurationItem() { Name = name }, new Comparer(_compareWithName));
		}

		/// <summary>
		/// Obtains the application configuration item with the specified index.
		/// </summary>
		/// <param name="index">The index of the configuration item to be retrieved.</param>
		/// <returns>The configuration item with the specified index.</returns>
		public AppConfigurationItem GetAppConfigurationItem(int index)
		{
			// Throws ArgumentOutOfRangeException for an index outside 0 to Count minus 1.
			return _appConfigList[index];
		}

		/// <summary>
		/// Removes the configuration item with the specified index.
		/// </summary>
		/// <param name="index">The index of the configuration item to be removed.</param>
		public void RemoveAt(int index)
		{
			// Removing keeps the remaining items in sorted order, so no re-sort is needed.
			_appConfigList.RemoveAt(index);
		}

		/// <summary>
		/// Removes the configuration item with the specified name.
		/// </summary>
		/// <param name="name">The name of the configuration item.</param>
		public void Remove(string name)
		{
			int index = GetAppConfigurationItemWithName(name);
			// A missing name is ignored rather than raising an error.
			if (index >= 0)
			{
				_appConfigList.RemoveAt(index);
			}
		}

		/// <summary>
		/// Removes the specified configuration item.
		/// </summary>
		/// <param name="item">The configuration item.</param>
		public void Remove(AppConfigurationItem item)
		{
			// Removes by name, so any stored item with the same name, ignoring case, is removed
			// even if it is a different object.
			Remove(item.Name);
		}

		/// <summary>
		/// Adds the specificed AppConfigurationItem to the AppConfiguration object.
		/// </summary>
		/// <param name="item">The AppConfigurationItem</param>
		public void Add(AppConfigurationItem item)
		{
			// Duplicates are not rejected; with two equal names, binary search may find either
			// one.
			_appConfigList.Add(item);
			// Sorts the whole list after each add, so adding n items one by one costs n sorts.
			_appConfigList.Sort(_compareWithName);
		}
		#endregion

		#region Convertors from ConfigurationItem
		/// <summary>
		/// Obtains a configuration item as an instance of <see cref="Boolean"/>. 
		/// </summary>
		/// <param name="name">The name of the configuration item.</param>
		/// <param name="defaultValue">
		/// Optional. The default value to be returned if the configuration item is empty (<see cref="String.Empty"/>).
		/// </param>
		/// <returns>An instance of <see cref="Boolean"/> with the configuration item as the value.</returns>
		public bool ObtainAppConfigurationItemAsBool(string name, bool defaultValue = default(bool))
		{
			// Blank or whitespace values, including a missing setting with no app settings
			// fallback, give the default; the lookup also stores an empty item for an unknown
			// name.
			if (string.IsNullOrWhiteSpace(ObtainAppConfigurationItem(name).Value)) return defaultValue;
			// Passes the item itself, so Convert calls its IConvertible members, which parse
			// Value.
			return Convert.ToBoolean(ObtainAppConfigurationItem(name));
		}

		/// <summary>
		/// Obtains a configuration item as an instance of <see cref="Byte"/>. 
		/// </summary>
		/// <param name="name">The name of the configuration item.</param>
		/// <param name="defaultValue">
		/// Optional. The default value to be returned if the configuration item is empty (<see cref="String.Empty"/>).
		/// </param>
		/// <returns>An instance of <see cref="Byte"/> with the configuration item as the value.</returns>
		public byte ObtainAppConfigurationItemAsByte(string name, byte defaultValue = default(byte))
		{
			if (string.IsNullOrWhiteSpace(ObtainAppConfigurationItem(name).Value)) return defaultValue;
			// Text outside 0 to 255 makes Convert throw OverflowException.
			return Convert.ToByte(ObtainAppConfigurationItem(name));
		}

		/// <summary>
		/// Obtains a configuration item as an instance of <see cref="Char"/>. 
		/// </summary>
		/// <param name="name">The name of the configuration item.</param>
		/// <param name="defaultValue">
		/// Optional. The default value to be returned if the configuration item is empty (<see cref="String.Empty"/>).
		/// </param>
		/// <returns>An instance of <see cref="Char"/> with the configuration item as the value.</returns>
		public char ObtainAppConfigurationItemAsChar(string name, char defaultValue = default(char))
		{
			if (string.IsNullOrWhiteSpace(ObtainAppConfigurationItem(name).Value)) return defaultValue;
			// Only a one-character value converts; longer text makes Convert throw.
			return Convert.ToChar(ObtainAppConfigurationItem(name));
		}

		/// <summary>
		/// Obtains a configuration item as an instance of <see cref="DateTime"/>. 
		/// </summary>
		/// <param name="name">The name of the configuration item.</param>
		/// <param name="defaultValue">
		/// Optional. The default value to be returned if the configuration item is empty (<see cref="String.Empty"/>).
		/// </param>
		/// <returns>An instance of <see cref="DateTime"/> with the configuration item as the value.</returns>
		public DateTime ObtainAppConfigurationItemAsDateTime(string name, DateTime defaultValue = default(DateTime))
		{
			if (string.IsNullOrWhiteSpace(ObtainAppConfigurationItem(name).Value)) return defaultValue;
			// Parsing follows the current culture, so the same text can read differently on other
			// machines.
			return Convert.ToDateTime(ObtainAppConfigurationItem(name));
		}

		/// <summary>
		/// Obtains a configuration item as an instance of <see cref="Decimal"/>. 
		/// </summary>
		/// <param name="name">The name of the configuration item.</param>
		/// <param name="defaultValue">
		/// Optional. The default value to be returned if the configuration item is empty (<see cref="String.Empty"/>).
		/// </param>
		/// <returns>An instance of <see cref="Decimal"/> with the configuration item as the value.</returns>
		public decimal ObtainAppConfigurationItemAsDecimal(string name, decimal defaultValue = decimal.Zero)
		{
			if (string.IsNullOrWhiteSpace(ObtainAppConfigurationItem(name).Value)) return defaultValue;
			// Decimal parsing follows the current culture's separators, so "1.5" and "1,5" read
			// differently by locale.
			return Convert.ToDecimal(ObtainAppConfigurationItem(name));
		}

		/// <summary>
		/// Obtains a configuration item as an instance of <see cref="Double"/>. 
		/// </summary>
		/// <param name="name">The name of the configuration item.</param>
		/// <param name="defaultValue">
		/// Optional. The default value to be returned if the configuration item is empty (<see cref="String.Empty"/>).
		/// </param>
		/// <returns>An instance of <see cref="Double"/> with the configuration item as the value.</returns>
		public double ObtainAppConfigurationItemAsDouble(string name, double defaultValue = default(double))
		{
			if (string.IsNullOrWhiteSpace(ObtainAppConfigurationItem(name).Value)) return defaultValue;
			// Double parsing follows the current culture's separators too.
			return Convert.ToDouble(ObtainAppConfigurationItem(name));
		}

		/// <summary>
		/// Obtains a configuration item as an instance of <see cref="Int16"/>. 
		/// </summary>
		/// <param name="name">The name of the configuration item.</param>
		/// <param name="defaultValue">
		/// Optional. The default value to be returned if the configuration item is empty (<see cref="String.Empty"/>).
		/// </param>
		/// <returns>An instance of <see cref="Int16"/> with the configuration item as the value.</returns>
		public Int16 ObtainAppConfigurationItemAsInt16(string name, Int16 defaultValue = default(Int16))
		{
			if (string.IsNullOrWhiteSpace(ObtainAppConfigurationItem(name).Value)) return defaultValue;
			// Text outside -32768 to 32767 makes Convert throw OverflowException.
			return Convert.ToInt16(ObtainAppConfigurationItem(name));
		}

		/// <summary>
		/// Obtains a configuration item as an instance of <see cref="Int32"/>. 
		/// </summary>
		/// <param name="name">The name of the configuration item.</param>
		/// <param name="defaultValue">
		/// Optional. The default value to be returned if the configuration item is empty (<see cref="String.Empty"/>).
		/// </param>
		/// <returns>An instance of <see cref="Int32"/> with the configuration item as the value.</returns>
		public int ObtainAppConfigurationItemAsInt32(string name, int defaultValue = default(int))
		{
			if (string.IsNullOrWhiteSpace(ObtainAppConfigurationItem(name).Value)) return defaultValue;
			// Non-numeric text throws FormatException rather than returning the default.
			return Convert.ToInt32(ObtainAppConfigurationItem(name));
		}

		/// <summary>
		/// Obtains a configuration item as an instance of <see cref="Int64"/>. 
		/// </summary>
		/// <param name="name">The name of the configuration item.</param>
		/// <param name="defaultValue">
		/// Optional. The default value to be returned if the configuration item is empty (<see cref="String.Empty"/>).
		/// </param>
		/// <returns>An instance of <see cref="Int64"/> with the configuration item as the value.</returns>
		public Int64 ObtainAppConfigurationItemAsInt64(string name, Int64 defaultValue = default(Int64))
		{
			if (string.IsNullOrWhiteSpace(ObtainAppConfigurationItem(name).Value)) return defaultValue;
			// Only blank text falls back to the default; any other unparsable text throws.
			return Convert.ToInt64(ObtainAppConfigurationItem(name));
		}

		/// <summary>
		/// Obtains a configuration item as an instance of <see cref="SByte"/>. 
		/// </summary>
		/// <param name="name">The name of the configuration item.</param>
		/// <param name="defaultValue">
		/// Optional. The default value to be returned if the configuration item is empty (<see cref="String.Empty"/>).
		/// </param>
		/// <returns>An instance of <see cref="SByte"/> with the configuration item as the value.</returns>
		public sbyte ObtainAppConfigurationItemAsSByte(string name, sbyte defaultValue = default(sbyte))
		{
			if (string.IsNullOrWhiteSpace(ObtainAppConfigurationItem(name).Value)) return defaultValue;
			// Text outside -128 to 127 makes Convert throw OverflowException.
			return Convert.ToSByte(ObtainAppConfigurationItem(name));
		}

		/// <summary>
		/// Obtains a configuration item as an instance of <see cref="Single"/>. 
		/// </summary>
		/// <param name="name">The name of the configuration item.</param>
		/// <param name="defaultValue">
		/// Optional. The default value to be returned if the configuration item is empty (<see cref="String.Empty"/>).
		/// </param>
		/// <returns>An instance of <see cref="Single"/> with the configuration item as the value.</returns>
		public Single ObtainAppConfigurationItemAsSingle(string name, Single defaultValue = default(Single))
		{
			if (string.IsNullOrWhiteSpace(ObtainAppConfigurationItem(name).Value)) return defaultValue;
			// Single parsing follows the current culture's separators.
			return Convert.ToSingle(ObtainAppConfigurationItem(name));
		}

		/// <summary>
		/// Obtains a configuration item as an instance of <see cref="String"/>. 
		/// </summary>
		/// <param name="name">The name of the configuration item.</param>
		/// <param name="defaultValue">
		/// Optional. The default value to be returned if the configuration item is empty (<see cref="String.Empty"/>).
		/// </param>
		/// <returns>An instance of <see cref="String"/> with the configuration item as the value.</returns>
		public String ObtainAppConfigurationItemAsString(string name, string defaultValue = null)
		{
			if (string.IsNullOrWhiteSpace(ObtainAppConfigurationItem(name).Value)) return defaultValue;
			// Whitespace-only text returns the default instead of the whitespace.
			return Convert.ToString(ObtainAppConfigurationItem(name));
		}

		/// <summary>
		/// Obtains a configuration item as an instance of the specified <see cref="Type"/>. 
		/// </summary>
		/// <param name="name">The name of the configuration item.</param>
		/// <param name="defaultValue">
		/// Optional. The default value to be returned if the configuration item is empty (<see cref="String.Empty"/>).
		/// </param>
		/// <param name="targetType">The type of the object that is returned of the method call.</param>
		/// <returns>An instance of the obtained <see cref="Type"/> with the configuration item as the value.</returns>
		public object ObtainAppConfigurationItemAsType(string name, Type targetType, object defaultValue = default(object))
		{
			if (string.IsNullOrWhiteSpace(ObtainAppConfigurationItem(name).Value)) return defaultValue;
			// Goes through the item's ToType, which converts the Value string.
			return Convert.ChangeType(ObtainAppConfigurationItem(name), targetType);
		}

		/// <summary>
		/// Obtains a configuration item as an instance of <see cref="UInt16"/>. 
		/// </summary>
		/// <param name="name">The name of the configuration item.</param>
		/// <param name="defaultValue">
		/// Optional. The default value to be returned if the configuration item is empty (<see cref="String.Empty"/>).
		/// </param>
		/// <returns>An instance of <see cref="UInt16"/> with the configuration item as the value.</returns>
		public UInt16 ObtainAppConfigurationItemAsUInt16(string name, UInt16 defaultValue = default(UInt16))
		{
			if (string.IsNullOrWhiteSpace(ObtainAppConfigurationItem(name).Value)) return defaultValue;
			// Text outside 0 to 65535, including any negative number, makes Convert throw.
			return Convert.ToUInt16(ObtainAppConfigurationItem(name));
		}

		/// <summary>
		/// Obtains a configuration item as an instance of <see cref="UInt32"/>. 
		/// </summary>
		/// <param name="name">The name of the configuration item.</param>
		/// <param name="defaultValue">
		/// Optional. The default value to be returned if the configuration item is empty (<see cref="String.Empty"/>  or <see cref="String.IsNullOrWhiteSpace"/> is true on the value).
		/// </param>
		/// <returns>An instance of <see cref="UInt32"/> with the configuration item as the value.</returns>
		public UInt32 ObtainAppConfigurationItemAsUInt32(string name, UInt32 defaultValue = default(UInt32))
		{
			if (string.IsNullOrWhiteSpace(ObtainAppConfigurationItem(name).Value)) return defaultValue;
			// Negative numbers make Convert throw OverflowException.
			return Convert.ToUInt32(ObtainAppConfigurationItem(name));
		}

		/// <summary>
		/// Obtains a configuration item as an instance of <see cref="UInt64"/>. 
		/// </summary>
		/// <param name="name">The name of the configuration item.</param>
		/// <param name="defaultValue">
		/// Optional. The default value to be returned if the configuration item is empty (<see cref="String.Empty"/>).
		/// </param>
		/// <returns>An instance of <see cref="UInt64"/> with the configuration item as the value.</returns>
		public UInt64 ObtainAppConfigurationItemAsUInt64(string name, UInt64 defaultValue = default(UInt64))
		{
			if (string.IsNullOrWhiteSpace(ObtainAppConfigurationItem(name).Value)) return defaultValue;
			// Negative numbers make Convert throw OverflowException.
			return Convert.ToUInt64(ObtainAppConfigurationItem(name));
		}
		#endregion
	}
}
