using System;
using System.Data;

namespace Torrimex.Obdatra.DataCaching
{
	/// <summary>
	/// A unit of work on one cached data set, run by DataCache.AccessDataCache.
	/// </summary>
	[Serializable]
	public abstract class BaseCacheAccessor
	{
		/// <summary>
		/// The full type name of the data set the accessor works on.
		/// </summary>
		protected string _RequiredDataSetName;

		public string RequiredDataSetName
		{
			get { return _RequiredDataSetName; }
		}

		public abstract object AccessCache(DataSet dataSet);
	}
}
