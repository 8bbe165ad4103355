/*
 * Keeps a log of sent messages in memory as a data set with one table, Messages, holding six
 * columns. The table overrides row creation, so NewRow and NewMessagesRow hand out MessagesRow
 * objects whose properties read and write the cells by column name. Callers create a row, set its
 * values and then add it with AddMessagesRow.
 */
using System;
using System.Data;

namespace IXRENOR.EVBETIX.Base
{
    /// <summary>
    /// Typed data set of the message log (EVBETIXMessage): one row per sent message.
    /// </summary>
    public class MessageLogDataSet : DataSet
    {
        public MessageLogDataSet()
        {
            DataSetName = "MessageLogDataSet";
            Messages = new MessagesDataTable();
            // The table is created and registered once here, and Messages always refers to this
            // same instance.
            Tables.Add(Messages);
        }

        public MessagesDataTable Messages { get; private set; }

        public class MessagesDataTable : DataTable
        {
            public MessagesDataTable() : base("Messages")
            {
                Columns.Add("TimeStamp", typeof(DateTime));
                Columns.Add("User", typeof(string));
                Columns.Add("Title", typeof(string));
                Columns.Add("Message", typeof(string));
                Columns.Add("ObjectCode", typeof(string));
                Columns.Add("ObjectNumber", typeof(string));
            }

            public MessagesRow NewMessagesRow()
            {
                return (MessagesRow)NewRow();
            }

            public void AddMessagesRow(MessagesRow row)
            {
                Rows.Add(row);
            }

            protected override Type GetRowType()
            {
                return typeof(MessagesRow);
            }

            /// <summary>
            /// Together with GetRowType this makes NewRow build a MessagesRow for this table, which
            /// is why the cast in NewMessagesRow holds.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new MessagesRow(builder);
            }
        }

        public class MessagesRow : DataRow
        {
            internal MessagesRow(DataRowBuilder rb) : base(rb) { }

            /// <summary>
            /// A cell that was never set holds DBNull, so this cast throws there. The string
            /// properties below read such a cell as an empty text through ToString.
            /// </summary>
            public DateTime TimeStamp { get { return (DateTime)this["TimeStamp"]; } set { this["TimeStamp"] = value; } }
            public string User { get { return this["User"].ToString(); } set { this["User"] = value; } }
            public string Title { get { return this["Title"].ToString(); } set { this["Title"] = value; } }
            public string Message { get { return this["Message"].ToString(); } set { this["Message"] = value; } }
            public string ObjectCode { get { return this["ObjectCode"].ToString(); } set { this["ObjectCode"] = value; } }
            public string ObjectNumber { get { return this["ObjectNumber"].ToString(); } set { this["ObjectNumber"] = value; } }
        }
    }
}
