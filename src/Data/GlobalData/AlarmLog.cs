/*
 * Defines the typed data set of the alarm log: one AlarmEventLog table whose rows are
 * AlarmEventLogRow instances, with no primary key. Unlike the settings data sets, its columns keep
 * the default element mapping, so WriteXml writes each value as a child element of its row.
 */
using System;
using System.Collections;
using System.Data;

namespace Torrimex.Obdatra.Data.GlobalData
{
    /// <summary>
    /// Typed data set of the alarm log: one AlarmEventLog row per raised alarm.
    /// </summary>
    [Serializable]
    public class AlarmLog : DataSet
    {
        private readonly AlarmEventLogDataTable _TableAlarmEventLog = new AlarmEventLogDataTable();

        public AlarmLog()
        {
            DataSetName = "AlarmLog";
            Tables.Add(_TableAlarmEventLog);
        }

        public AlarmEventLogDataTable AlarmEventLog
        {
            get { return _TableAlarmEventLog; }
        }

        /// <summary>
        /// The columns stand in the order AlarmLogger.LogTriggered passes the values.
        /// </summary>
        public class AlarmEventLogDataTable : DataTable, IEnumerable
        {
            internal AlarmEventLogDataTable() : base("AlarmEventLog")
            {
                // Values are matched to columns by position, so inserting or reordering a column
                // shifts every value after it into the wrong column.
                Columns.Add("AlarmEventId", typeof(string));
                Columns.Add("AlarmId", typeof(string));
                Columns.Add("AlarmMessageId", typeof(string));
                Columns.Add("AlarmLevel", typeof(string));
                Columns.Add("AlarmChannelName", typeof(string));
                Columns.Add("AlarmAction", typeof(string));
                Columns.Add("AlarmValues", typeof(string));
                Columns.Add("AlarmTriggeredDateTime", typeof(DateTime));
                // The column allows nulls, so a row can leave this cell as DBNull.
                Columns.Add("AlarmClearedDateTime", typeof(DateTime));
                Columns.Add("AlarmState", typeof(string));
                Columns.Add("AlarmUnits", typeof(string));
            }

            public IEnumerator GetEnumerator()
            {
                return Rows.GetEnumerator();
            }

            protected override Type GetRowType()
            {
                return typeof(AlarmEventLogRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new AlarmEventLogRow(builder);
            }
        }

        /// <summary>
        /// The row has no typed getters; values are read through the indexer by column name, such
        /// as row["AlarmState"].
        /// </summary>
        public class AlarmEventLogRow : DataRow
        {
            internal AlarmEventLogRow(DataRowBuilder builder) : base(builder)
            {
            }
        }
    }
}
