using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.EventMediator;
using Torrimex.Obdatra.EventMediatorPublishableEvents;

namespace Torrimex.Obdatra.DataCaching
{
    /// <summary>
    /// Holds one instance of each typed data set, filled from and written back to
    /// DataFolder/ClassName.xml.
    /// </summary>
    public class DataCache
    {
        private static readonly DataCache _Instance = new DataCache();

        private readonly Dictionary<Type, DataSet> _DataSets = new Dictionary<Type, DataSet>();

        public static DataCache Instance
        {
            get { return _Instance; }
        }

        public DataSet GetDataSet(Type dataSetType)
        {
            return GetDataSet(dataSetType, false);
        }

        /// <summary>
        /// refresh reads the data set's file again.
        /// </summary>
        public DataSet GetDataSet(Type dataSetType, bool refresh)
        {
            lock (_DataSets)
            {
                DataSet dataSet;
                bool created = !_DataSets.TryGetValue(dataSetType, out dataSet);
                if (created)
                {
                    dataSet = (DataSet)Activator.CreateInstance(dataSetType);
                    _DataSets.Add(dataSetType, dataSet);
                }
                string file = GetFileName(dataSetType);
                if ((created || refresh) && File.Exists(file))
                {
                    dataSet.Clear();
                    dataSet.ReadXml(file);
                    dataSet.AcceptChanges();
                }
                return dataSet;
            }
        }

        /// <summary>
        /// Runs the accessor on the data set it names. Changes are written back to the file, and
        /// CachedDataSetUpdatedEventArgs is published once the lock is released.
        /// </summary>
        public object AccessDataCache(BaseCacheAccessor accessor)
        {
            Type dataSetType = typeof(DataCache).Assembly.GetType(accessor.RequiredDataSetName, true);
            object result;
            bool changed;
            lock (_DataSets)
            {
                DataSet dataSet = GetDataSet(dataSetType);
                result = accessor.AccessCache(dataSet);
                changed = dataSet.HasChanges();
                if (changed)
                {
                    dataSet.AcceptChanges();
                    dataSet.WriteXml(GetFileName(dataSetType));
                }
            }
            if (changed)
            {
                EventMediatorFacade.Publish(new CachedDataSetUpdatedEventArgs(accessor.RequiredDataSetName));
            }
            return result;
        }

        private static string GetFileName(Type dataSetType)
        {
            return Path.Combine(AppSettingsHelper.DataFolder, dataSetType.Name + ".xml");
        }
    }
}
