using System;
using System.Collections;
using System.Data;

namespace Torrimex.Obdatra.DataCaching
{
	/// <summary>
	/// Sets the named columns of one row, found by its primary key.
	/// </summary>
	[Serializable]
	public class UpdateRowAccessor : BaseCacheAccessor
	{
		private string _TableName;
		private object[] _Keys;
		private IDictionary _Updates;

		public UpdateRowAccessor(string dataSetName, string tableName, object[] keys, IDictionary updates)
		{
			_RequiredDataSetName = dataSetName;
			_TableName = tableName;
			_Keys = keys;
			_Updates = updates;
		}

		/// <summary>
		/// Returns no value; a key that no row holds changes nothing.
		/// </summary>
		public override object AccessCache(DataSet dataSet)
		{
			DataRow row = dataSet.Tables[_TableName].Rows.Find(_Keys);
			if (row != null)
			{
				foreach (DictionaryEntry update in _Updates)
				{
					row[(string)update.Key] = update.Value;
				}
			}
			return null;
		}
	}
}
