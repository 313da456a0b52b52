/*
 * Defines the typed data set of alarm settings: a single table named Alarm with one row per alarm,
 * keyed by AlarmID. Every column maps to an XML attribute, so ReadXml and WriteXml of the data set
 * handle each alarm as one element with its settings as attributes. The table overrides the row
 * factory so every row it creates or loads is an AlarmRow, whose read-only properties cast the
 * cells to their column types; changes go through the row's indexer, as UpdateRowAccessor does by
 * column name.
 */
using System;
using System.Collections;
using System.Data;

namespace Torrimex.Obdatra.Data.GlobalData
{
    /// <summary>
    /// Typed data set of the alarm settings: one Alarm row per alarm, each setting an attribute.
    /// </summary>
    [Serializable]
    public class AlarmConfiguration : DataSet
    {
        /// <summary>
        /// Created with the data set and added to Tables in the constructor, so Tables["Alarm"] and
        /// the Alarm property give the same table.
        /// </summary>
        private readonly AlarmDataTable _TableAlarm = new AlarmDataTable();

        public AlarmConfiguration()
        {
            DataSetName = "AlarmConfiguration";
            Tables.Add(_TableAlarm);
        }

        public AlarmDataTable Alarm
        {
            get { return _TableAlarm; }
        }

        public class AlarmDataTable : DataTable, IEnumerable
        {
            internal AlarmDataTable() : base("Alarm")
            {
                AddColumn("AlarmID", typeof(string));
                AddColumn("AlarmName", typeof(string));
                AddColumn("AlarmType", typeof(string));
                AddColumn("ChannelID", typeof(string));
                AddColumn("AlarmLevel", typeof(string));
                AddColumn("MajorVisualNotication", typeof(string));
                AddColumn("MinorVisualNotification", typeof(string));
                AddColumn("ClearsAfterTimeout", typeof(string));
                AddColumn("TimeoutInSeconds", typeof(int));
                AddColumn("AudibleSetting", typeof(string));
                AddColumn("AlarmOn", typeof(string));
                AddColumn("UpperSettable", typeof(string));
                // Limits are stored in invariant SI units and shown through the measurement type's
                // ConvertFromInvariant, so an upper depth limit of 5 shown in ft is 5 × 3.281,
                // about 16.40.
                AddColumn("InvariantUpperLimit", typeof(double));
                AddColumn("LowerSettable", typeof(string));
                AddColumn("InvariantLowerLimit", typeof(double));
                AddColumn("DelaySettable", typeof(string));
                AddColumn("Delay", typeof(int));
                AddColumn("AlarmIfNoDataSettable", typeof(string));
                AddColumn("AlarmIfNoData", typeof(string));
                AddColumn("AlarmIfNoDataTimeToWaitBeforeMonitoring", typeof(int));
                AddColumn("AlarmAcknowledgedStandDownPeriod", typeof(int));
                AddColumn("ClearsWhenConditionClears", typeof(string));
                AddColumn("UpperAndLowerMessages", typeof(string));
                AddColumn("RaiseOnlyOnClearedCondition", typeof(string));
                AddColumn("RadarClientActionRequired", typeof(string));
                // Keying on AlarmID lets Rows.Find locate an alarm, as UpdateRowAccessor does with
                // a key array; a second row with the same AlarmID throws ConstraintException, and
                // a null AlarmID throws NoNullAllowedException.
                PrimaryKey = new DataColumn[] { Columns["AlarmID"] };
            }

            private void AddColumn(string name, Type type)
            {
                // MappingType.Attribute makes ReadXml and WriteXml treat the column as an
                // attribute of the Alarm element rather than as a child element.
                Columns.Add(new DataColumn(name, type, null, MappingType.Attribute));
            }

            /// <summary>
            /// Enumerates the rows, so a foreach over the table that names AlarmRow as its loop
            /// type yields each alarm row.
            /// </summary>
            public IEnumerator GetEnumerator()
            {
                return Rows.GetEnumerator();
            }

            /// <summary>
            /// Together with NewRowFromBuilder this makes NewRow, Rows.Add of values and ReadXml
            /// all produce AlarmRow instances.
            /// </summary>
            protected override Type GetRowType()
            {
                return typeof(AlarmRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new AlarmRow(builder);
            }
        }

        public class AlarmRow : DataRow
        {
            internal AlarmRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// The getters cast straight to the column type, so an empty cell, stored as DBNull,
            /// throws InvalidCastException; an Alarm element with no Delay attribute, for example,
            /// fails when Delay is read.
            /// </summary>
            public string AlarmID { get { return (string)this["AlarmID"]; } }
            public string AlarmName { get { return (string)this["AlarmName"]; } }
            public string AlarmType { get { return (string)this["AlarmType"]; } }
            public string ChannelID { get { return (string)this["ChannelID"]; } }
            public string AlarmLevel { get { return (string)this["AlarmLevel"]; } }
            public string MajorVisualNotication { get { return (string)this["MajorVisualNotication"]; } }
            public string MinorVisualNotification { get { return (string)this["MinorVisualNotification"]; } }
            public string ClearsAfterTimeout { get { return (string)this["ClearsAfterTimeout"]; } }
            public int TimeoutInSeconds { get { return (int)this["TimeoutInSeconds"]; } }
            public string AudibleSetting { get { return (string)this["AudibleSetting"]; } }
            public string AlarmOn { get { return (string)this["AlarmOn"]; } }
            public string UpperSettable { get { return (string)this["UpperSettable"]; } }
            public double InvariantUpperLimit { get { return (double)this["InvariantUpperLimit"]; } }
            public string LowerSettable { get { return (string)this["LowerSettable"]; } }
            public double InvariantLowerLimit { get { return (double)this["InvariantLowerLimit"]; } }
            public string DelaySettable { get { return (string)this["DelaySettable"]; } }
            public int Delay { get { return (int)this["Delay"]; } }
            public string AlarmIfNoDataSettable { get { return (string)this["AlarmIfNoDataSettable"]; } }
            public string AlarmIfNoData { get { return (string)this["AlarmIfNoData"]; } }
            public int AlarmIfNoDataTimeToWaitBeforeMonitoring { get { return (int)this["AlarmIfNoDataTimeToWaitBeforeMonitoring"]; } }
            public int AlarmAcknowledgedStandDownPeriod { get { return (int)this["AlarmAcknowledgedStandDownPeriod"]; } }
            public string ClearsWhenConditionClears { get { return (string)this["ClearsWhenConditionClears"]; } }
            public string UpperAndLowerMessages { get { return (string)this["UpperAndLowerMessages"]; } }
            public string RaiseOnlyOnClearedCondition { get { return (string)this["RaiseOnlyOnClearedCondition"]; } }
            public string RadarClientActionRequired { get { return (string)this["RadarClientActionRequired"]; } }
        }
    }
}
