using Zallano.Foundations.Common.Objects;
using System;
using System.Configuration;

namespace XapDeploymentTool.Utilities
{
	/// <summary>
	/// An object that contains information about a configurable item of an application.
	/// </summary>
	public class AppConfigurationItem : XmlSerializableObservableObject, IConvertible
	{
		/// <summary>
		/// Setting that falls back to the application's app settings entry of the same name when
		/// its own value is blank.
		/// </summary>
		private string
			_name,
			_value,
			_defaultValue;

		/// <summary>
		/// Obtains the name of the configuration item.
		/// </summary>
		public string Name
		{
			get { return _name; }
			set
			{
				// The changing event is raised before the new value is stored, so handlers still
				// see the old value.
				CallPropertyChangingEventHandler("Name", value);
				// Renaming an item already in an AppConfiguration does not re-sort that list, so
				// later binary searches can miss it.
				_name = value;
				CallPropertyChangedEventHandler("Name");
			}
		}

		/// <summary>
		/// Obtains or sets the value of the configuration item.
		/// </summary>
		public string Value
		{
			get
			{
				// Whitespace counts as unset, so a blank stored value is replaced by the app
				// settings entry.
				if (string.IsNullOrWhiteSpace(_value))
				{
					return DefaultValue;
				}
				else
				{
					return _value;
				}
			}
			set
			{
				CallPropertyChangingEventHandler("Value", value);
				_value = value;
				CallPropertyChangedEventHandler("Value");
			}
		}

		/// <summary>
		/// Not serialized, because it is read fresh from the app settings every time.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public string DefaultValue
		{
			get
			{
				try
				{
					// Reads the config file on every access; a missing key gives null, so Value
					// can be null.
					_defaultValue = ConfigurationManager.AppSettings[_name];
				}
				catch
				{
					// Any configuration read error is treated as having no default.
					_defaultValue = null;
				}

				return _defaultValue;
			}
		}

		#region IConvertible Members
		/// <summary>
		/// Returns the <see cref="TypeCode"/> for this instance.
		/// </summary>
		/// <returns>The enumerated constant that is the <see cref="TypeCode"/> of the class or value type that implements this interface.</returns>
		public TypeCode GetTypeCode()
		{
			// Object type code makes Convert call the To* members below.
			return TypeCode.Object;
		}

		/// <summary>
		/// Converts the current value to an instance of <see cref="Boolean"/>.
		/// </summary>
		/// <param name="provider">Information provider</param>
		/// <returns>An instance of <see cref="Boolean"/> </returns>
		public bool ToBoolean(IFormatProvider provider)
		{
			// Accepts only "True" or "False", ignoring case; "1" or "yes" throws FormatException.
			return bool.Parse(this.Value);
		}
		/// <summary>
		/// Converts the current value to an instance of <see cref="Byte"/>.
		/// </summary>
		/// <param name="provider">information provider</param>
		/// <returns>An instance of <see cref="Byte"/></returns>
		public byte ToByte(IFormatProvider provider)
		{
			return Convert.ToByte(this.Value, provider);
		}

		/// <summary>
		/// Converts the current value to an instance of <see cref="Char"/>
		/// </summary>
		/// <param name="provider">Information provider</param>
		/// <returns>An instance of <see cref="Char"/></returns>
		public char ToChar(IFormatProvider provider)
		{
			// A null Value makes this throw.
			return Convert.ToChar(Value, provider);
		}
		/// <summary>
		/// Converts the current value to an instance of <see cref="DateTime"/>
		/// </summary>
		/// <param name="provider">Information provider</param>
		/// <returns>An instance of <see cref="DateTime"/></returns>
		public DateTime ToDateTime(IFormatProvider provider)
		{
			return Convert.ToDateTime(this.Value, provider);
		}
		/// <summary>
		/// Converts the current value to an instance of <see cref="Decimal"/>
		/// </summary>
		/// <param name="provider">Information provider</param>
		/// <returns>An instance of <see cref="Decimal"/></returns>
		public decimal ToDecimal(IFormatProvider provider)
		{
			return Convert.ToDecimal(this.Value, provider);
		}
		/// <summary>
		/// Converts the current value to an instance of <see cref="Double"/>
		/// </summary>
		/// <param name="provider">Information provider</param>
		/// <returns>An instance of <see cref="Double"/></returns>
		public double ToDouble(IFormatProvider provider)
		{
			return Convert.ToDouble(this.Value, provider);
		}
		/// <summary>
		/// Converts the current value to an instance of <see cref="Int16"/>
		/// </summary>
		/// <param name="provider">Information provider</param>
		/// <returns>An instance of <see cref="Int16"/></returns>
		public short ToInt16(IFormatProvider provider)
		{
			return Convert.ToInt16(this.Value, provider);
		}
		/// <summary>
		/// Converts the current value to an instance of <see cref="Int32"/>
		/// </summary>
		/// <param name="provider">Information provider</param>
		/// <returns>An instance of <see cref="Int32"/></returns>
		public int ToInt32(IFormatProvider provider)
		{
			return Convert.ToInt32(this.Value, provider);
		}
		/// <summary>
		/// Converts the current value to an instance of <see cref="Int64"/>
		/// </summary>
		/// <param name="provider">Information provider</param>
		/// <returns>An instance of <see cref="Int64"/></returns>
		public long ToInt64(IFormatProvider provider)
		{
			return Convert.ToInt64(this.Value, provider);
		}

		/// <summary>
		/// Converts the current value to an instance of <see cref="SByte"/>
		/// </summary>
		/// <param name="provider">Information provider</param>
		/// <returns>An instance of <see cref="SByte"/></returns>
		public sbyte ToSByte(IFormatProvider provider)
		{
			return Convert.ToSByte(this.Value, provider);
		}

		/// <summary>
		/// Converts the current value to an instance of <see cref="Single"/>
		/// </summary>
		/// <param name="provider">Information provider</param>
		/// <returns>An instance of <see cref="Single"/></returns>
		public float ToSingle(IFormatProvider provider)
		{
			return Convert.ToSingle(this.Value, provider);
		}

		/// <summary>
		/// Converts the current value to an instance of <see cref="String"/>
		/// </summary>
		/// <param name="provider">Information provider</param>
		/// <returns>An instance of <see cref="String"/></returns>
		public string ToString(IFormatProvider provider)
		{
			return this.Value;
		}

		/// <summary>
		/// Converts the current value to the instance of the specified <see cref="Type"/>
		/// </summary>
		/// <param name="provider">Information provider</param>
		/// <param name="conversionType">The target type to convert the value to</param>
		/// <returns>An instance of the specified <see cref="Type"/></returns>
		public object ToType(Type conversionType, IFormatProvider provider)
		{
			return Convert.ChangeType(this.Value, conversionType, provider);
		}
		/// <summary>
		/// Converts the current value to an instance of <see cref="UInt16"/>
		/// </summary>
		/// <param name="provider">Information provider</param>
		/// <returns>An instance of <see cref="UInt16"/></returns>
		public ushort ToUInt16(IFormatProvider provider)
		{
			return Convert.ToUInt16(this.Value, provider);
		}
		/// <summary>
		/// Converts the current value to an instance of <see cref="UInt32"/>
		/// </summary>
		/// <param name="provider">Information provider</param>
		/// <returns>An instance of <see cref="UInt32"/></returns>
		public uint ToUInt32(IFormatProvider provider)
		{
			return Convert.ToUInt32(this.Value, provider);
		}
		/// <summary>
		/// Converts the current value to an instance of <see cref="UInt64"/>
		/// </summary>
		/// <param name="provider">Information provider</param>
		/// <returns>An instance of <see cref="UInt64"/></returns>
		public ulong ToUInt64(IFormatProvider provider)
		{
			return Convert.ToUInt64(this.Value, provider);
		}
		#endregion
	}
}
