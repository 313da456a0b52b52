using System;
using System.Data;
using Torrimex.Obdatra.DataCaching;
using Torrimex.Obdatra.Data.GlobalData;

namespace Torrimex.Obdatra.AlarmManagement
{
	/// <summary>
	/// Add a row to the Alarm log
	/// </summary>
	[Serializable]
	public class AddAlarmCacheAccessor : BaseCacheAccessor
	{
		private object[] _Values;
		private int _MaxRows;


		/// <summary>
		/// The values must be in the table's column order, because they are passed straight to
		/// Rows.Add. maxRows is the size the log keeps after this add.
		/// </summary>
		public AddAlarmCacheAccessor(object[] values, int maxRows)
		{
			// Set the required Dataset Name property.
			_RequiredDataSetName = "Torrimex.Obdatra.Data.GlobalData.AlarmLog";
			_Values = values;
			_MaxRows = maxRows;
		}

		/// <summary>
		/// Add rows to the cache
		/// </summary>
		/// <param name="dataSet">The Alarm Log</param>
		/// <returns>Returns no value.</returns>
		public override object AccessCache(DataSet dataSet)
		{
			// Get the rows of the log
			DataRowCollection rows = dataSet.Tables[0].Rows;

			// If max reached then remove oldest rows
			if(rows.Count >= _MaxRows)
			{	
				// Get a view of the data
				DataView view = new DataView(dataSet.Tables[0]);
				// The sort is ascending, so view[0] is always the row with the earliest trigger
				// time.
				view.Sort = "AlarmTriggeredDateTime";
				// A deleted row leaves the view, so each pass shrinks Count by one. For example,
				// with maxRows 100 and 100 rows, one row is deleted, and the add brings the count
				// back to 100.
				while(view.Count >= _MaxRows)
				{
					(view[0].Row).Delete();
				}
			}
		
			// Add the new row.
			rows.Add(_Values);
			// Return nothing.
			return null;
		}
	}
}
