/*
 * Defines the row stored in the log_records SQLite table: a category, message and exception text
 * with a UTC creation time.
 */
using System;
using SQLite.Net.Attributes;

namespace VelneNia.DataAccessLayer
{
    [Table("log_records")]
    public class LogRecord
    {
        /// <summary>
        /// Fills each text field with "N/A" so none starts null.
        /// </summary>
        public LogRecord()
        {
            Id = Guid.NewGuid().ToString();
            Category = "N/A";
            Message = "N/A";
            Exception = "N/A";
            Timestamp = DateTime.UtcNow;
        }

        public LogRecord(string category, string message, string exception)
        {
            Id = Guid.NewGuid().ToString();
            Category = category;
            Message = message;
            Exception = exception;
            Timestamp = DateTime.UtcNow;
        }

        #region Properties

        /// <summary>
        /// SQLite assigns this integer key on insert; the GUID string in Id is a separate
        /// identifier kept unique by its index.
        /// </summary>
        [AutoIncrement, PrimaryKey]
        public int NumericId { get; set; }

        [Indexed(Name = "log_records_id_indx", Order = 1, Unique = true)]
        public string Id { get; set; }
        public string Category { get; set; }

        public string Message { get; set; }

        public string Exception { get; set; }

        /// <summary>
        /// Only the constructors set this, to the UTC time the record was created.
        /// </summary>
        public DateTime Timestamp { get; private set; }
        #endregion

        public override string ToString()
        {
            return string.Format("Log record | Id: {0} | Category: {1} | Message: {2} | Exception: {3}", Id, Category, Message, Exception);
        }
    }
}
