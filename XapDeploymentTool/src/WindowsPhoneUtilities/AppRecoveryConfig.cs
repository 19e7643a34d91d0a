/*
 * Keeps a list of app records, each tying a product ID to a XAP path and a data directory, and
 * serializes it under a RecoveryConfig root. Product IDs are matched without regard to case.
 * AddAppRecord refuses a duplicate, while RemoveAppRecord deletes every match, because records
 * loaded through AppRecords are never checked for duplicates.
 */
using Zallano.Foundations.Common.Objects;
using System.Collections.Generic;
using System.Xml.Serialization;
namespace XapDeploymentTool.WindowsPhoneUtilities
{
	[XmlRoot("RecoveryConfig")]
	public class AppRecoveryConfig : XmlSerializableObject
	{
		private List<AppRecord> _xapRecordList;

		private bool Contains(string productID)
		{
			foreach (AppRecord record in _xapRecordList)
			{
				if (string.Compare(productID, record.ProductID, true) == 0) return true;
			}
			return false;
		}

		public AppRecoveryConfig()
		{
			_xapRecordList = new List<AppRecord>();
		}

		[XmlArray("AppRecords")]
		[XmlArrayItem("AppRecord")]
		public AppRecord[] AppRecords
		{
			get { return _xapRecordList.ToArray(); }
			// Replaces the whole list; a null array leaves it empty, and no duplicate check runs
			// here.
			set {
				_xapRecordList.Clear();
				if(value != null) _xapRecordList.AddRange(value);
			}
		}

		/// <summary>
		/// Always reports the same version; the empty setter lets deserialization read a stored
		/// value without keeping it.
		/// </summary>
		[XmlAttribute]
		public string Version { get { return "1.0.0.0"; } set { } }

		public void AddAppRecord(AppRecord appRec)
		{
			if (!Contains(appRec.ProductID))
			{
				_xapRecordList.Add(appRec);
			}
			else
			{
				throw new System.ArgumentException("App record is already added.");
			}
		}

		public AppRecord GetAppRecord(string productID)
		{
			foreach (AppRecord record in _xapRecordList)
			{
				if (string.Compare(productID, record.ProductID, true) == 0) return record;
			}
			return null;
		}

		public void RemoveAppRecord(string productID)
		{
			for (int i = 0; i < _xapRecordList.Count; i++)
			{
				var record = _xapRecordList[i];
				if (string.Compare(productID, record.ProductID, true) == 0)
				{
					_xapRecordList.RemoveAt(i);
					// Steps back so the record that shifted into slot i is also checked.
					i--;
				}
			}
		}

		public void RemoveAppRecord(AppRecord appRec)
		{
			RemoveAppRecord(appRec.ProductID);
		}

		public class AppRecord
		{
			public string ProductID { get; set; }
			public string XapPath { get; set; }
			public string DataDir { get; set; }
		}
	}
}
