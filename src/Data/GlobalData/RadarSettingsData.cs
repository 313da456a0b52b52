/*
 * Defines the typed data set of radar settings: one Setting table keyed by SettingName, with
 * SettingLastSetValue beside it, both as XML attributes. It has the same shape as
 * ObdatraGlobalSettings, with SettingRow as its row type.
 */
using System;
using System.Data;

namespace Torrimex.Obdatra.Data.GlobalData
{
    /// <summary>
    /// Typed data set of the radar settings last set by the user, keyed by SettingName.
    /// </summary>
    [Serializable]
    public class RadarSettingsData : DataSet
    {
        private readonly SettingDataTable _TableSetting = new SettingDataTable();

        public RadarSettingsData()
        {
            DataSetName = "RadarSettingsData";
            Tables.Add(_TableSetting);
        }

        public SettingDataTable Setting
        {
            get { return _TableSetting; }
        }

        public class SettingDataTable : DataTable
        {
            internal SettingDataTable() : base("Setting")
            {
                Columns.Add(new DataColumn("SettingName", typeof(string), null, MappingType.Attribute));
                Columns.Add(new DataColumn("SettingLastSetValue", typeof(string), null, MappingType.Attribute));
                // The key on the name makes Rows.Find work and rejects a second row with the same
                // name.
                PrimaryKey = new DataColumn[] { Columns["SettingName"] };
            }

            public SettingRow FindBySettingName(string settingName)
            {
                // Null when the name is absent; the cast holds because NewRowFromBuilder creates
                // every row as SettingRow.
                return (SettingRow)Rows.Find(settingName);
            }

            protected override Type GetRowType()
            {
                return typeof(SettingRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new SettingRow(builder);
            }
        }

        public class SettingRow : DataRow
        {
            internal SettingRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// Throws InvalidCastException if the value cell is DBNull.
            /// </summary>
            public string SettingLastSetValue { get { return (string)this["SettingLastSetValue"]; } }
        }
    }
}
