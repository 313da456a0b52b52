/*
 * Defines the typed data set of server-wide settings: one GlobalSettings table of name and value
 * pairs keyed by SettingName, both stored as XML attributes. Rows are GlobalSettingsRow instances,
 * looked up by name through FindBySettingName.
 */
using System;
using System.Data;

namespace Torrimex.Obdatra.Data.GlobalData
{
    /// <summary>
    /// Typed data set of the server-wide settings, keyed by SettingName.
    /// </summary>
    [Serializable]
    public class ObdatraGlobalSettings : DataSet
    {
        private readonly GlobalSettingsDataTable _TableGlobalSettings = new GlobalSettingsDataTable();

        public ObdatraGlobalSettings()
        {
            DataSetName = "ObdatraGlobalSettings";
            Tables.Add(_TableGlobalSettings);
        }

        public GlobalSettingsDataTable GlobalSettings
        {
            get { return _TableGlobalSettings; }
        }

        public class GlobalSettingsDataTable : DataTable
        {
            internal GlobalSettingsDataTable() : base("GlobalSettings")
            {
                Columns.Add(new DataColumn("SettingName", typeof(string), null, MappingType.Attribute));
                Columns.Add(new DataColumn("SettingValue", typeof(string), null, MappingType.Attribute));
                // The key makes setting names unique; adding a row whose name is already present
                // throws ConstraintException.
                PrimaryKey = new DataColumn[] { Columns["SettingName"] };
            }

            public GlobalSettingsRow FindBySettingName(string settingName)
            {
                // Rows.Find returns null when no row has the name, so callers get null for an
                // unknown setting; the cast holds because every row is built as GlobalSettingsRow.
                return (GlobalSettingsRow)Rows.Find(settingName);
            }

            protected override Type GetRowType()
            {
                return typeof(GlobalSettingsRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new GlobalSettingsRow(builder);
            }
        }

        public class GlobalSettingsRow : DataRow
        {
            internal GlobalSettingsRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// Values stay text; a DBNull cell makes this cast throw InvalidCastException.
            /// </summary>
            public string SettingValue { get { return (string)this["SettingValue"]; } }
        }
    }
}
