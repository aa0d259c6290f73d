/*
 * Stores print jobs in a local SQLite table. It supplies the table's schema, saves one job at a
 * time by updating or inserting it, and reads jobs back newest first in pages, optionally filtered
 * by status. Each call opens and closes its own connection through SQLiteDb.OpenAsync. Inserting
 * writes the new rowid back to job.Id, so saving the same object again updates its row. Paging
 * skips counting rows and returns an estimated total instead.
 */
using Garveno.ProductionClient.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Threading.Tasks;
using Garveno.Client;
using Garveno.Client.Models;

namespace Garveno.ProductionClient.LocalStorage
{
    /// <summary>
    /// 打印任务 - 数据表
    /// </summary>
    class PrintJobDataTable : IDataTableWrapper
    {
        /// <summary>
        /// Shared instance; the class has no fields, so one instance serves all callers.
        /// </summary>
        public static readonly PrintJobDataTable Default = new PrintJobDataTable();

        #region Implementation of IDataTableWrapper

        public int Version => 7;

        public string TableName => "PrintJobs";

        /// <summary>
        /// 创建表
        /// </summary>
        public void CreateTable(SQLiteDb db)
        {
            // CreateTime is an Int column that holds DateTime.Ticks, which fits because SQLite
            // integers are 64-bit. Status holds the enum's int value.
            db.ExecuteNonQuery(
                "Create Table " + TableName +
                "(Id INTEGER PRIMARY KEY,DocumentType VARCHAR(50) NULL,Subject VARCHAR(100) NULL," +
                "Status Int NOT NULL,URL VARCHAR(256) NULL," +
                "PrinterName VARCHAR(100) NULL,LocalFileName VARCHAR(256) NULL,ErrorMessage VARCHAR(256) NULL,CreateTime Int NOT NULL)");
        }

        /// <summary>
        /// 删除表
        /// </summary>
        public void DropTable(SQLiteDb db)
        {
            db.ExecuteNonQuery("DROP TABLE IF EXISTS " + TableName);
        }
        #endregion
        
        /// <summary>
        /// A null job throws ArgumentNullException before any connection is opened. An Id above
        /// zero selects an update of that row, and any other Id inserts a new row; an Id above zero
        /// with no matching row changes nothing. Subject and PrinterName are cut to 100 characters,
        /// and Url, LocalFileName and ErrorMessage are cut to 256.
        /// </summary>
        public async Task SaveAsync(PrintJob job)
        {
            if (job == null)
                throw new ArgumentNullException(nameof(job));

            using (var db = await SQLiteDb.OpenAsync())
            {
                if (job.Id > 0)
                {
                    // The Url parameter writes the URL column because SQLite column names are not
                    // case-sensitive. CreateTime is not updated, so the row keeps its insert time.
                    var cmd = db.NewCommand("UPDATE " + TableName +
                                            " Set DocumentType=@DocumentType, Subject=@Subject, Status=@Status, Url=@Url, PrinterName=@PrinterName," +
                                            " LocalFileName=@LocalFileName, ErrorMessage=@ErrorMessage Where Id=@Id");
                    cmd.Parameters.AddWithValue("@Id", job.Id);
                    cmd.Parameters.AddWithValue("@DocumentType", job.DocumentType);
                    cmd.Parameters.AddWithValue("@Subject", job.Subject.LimitStringLength(100));
                    cmd.Parameters.AddWithValue("@Status", (int) job.Status);
                    cmd.Parameters.AddWithValue("@Url", job.Url.LimitStringLength(256));
                    cmd.Parameters.AddWithValue("@PrinterName", job.PrinterName.LimitStringLength(100));
                    cmd.Parameters.AddWithValue("@LocalFileName", job.LocalFileName.LimitStringLength(256));
                    cmd.Parameters.AddWithValue("@ErrorMessage", job.ErrorMessage.LimitStringLength(256));

                    await cmd.ExecuteNonQueryAsync();
                    cmd.Dispose();
                }
                else
                {
                    var cmd = db.NewCommand("INSERT INTO " + TableName +
                                            "(DocumentType, Subject, Status, Url, PrinterName, LocalFileName, ErrorMessage, CreateTime)" +
                                            " VALUES(@DocumentType, @Subject, @Status, @Url, @PrinterName, @LocalFileName, @ErrorMessage, @CreateTime)");
                    cmd.Parameters.AddWithValue("@DocumentType", job.DocumentType);
                    cmd.Parameters.AddWithValue("@Subject", job.Subject.LimitStringLength(100));
                    cmd.Parameters.AddWithValue("@Status", (int)job.Status);
                    cmd.Parameters.AddWithValue("@Url", job.Url.LimitStringLength(256));
                    cmd.Parameters.AddWithValue("@PrinterName", job.PrinterName.LimitStringLength(100));
                    cmd.Parameters.AddWithValue("@LocalFileName", job.LocalFileName.LimitStringLength(256));
                    cmd.Parameters.AddWithValue("@ErrorMessage", job.ErrorMessage.LimitStringLength(256));
                    cmd.Parameters.AddWithValue("@CreateTime", job.CreateTime.Ticks);
                    
                    // The rowid is copied back only when exactly one row was inserted, so job.Id
                    // stays zero or below if nothing was written.
                    if (await cmd.ExecuteNonQueryAsync() == 1)
                    {
                        job.Id = db.LastInsertRowId;
                    }
                    cmd.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns rows newest first, and pageIndex is zero-based, so pageSize 10 and pageIndex 3
        /// read with Offset 30. The total is a guess made from this page: a full page of 10 at
        /// pageIndex 0 gives 10 × 2 = 20, one page more than shown, while 4 rows at pageIndex 3
        /// give 10 × 3 + 4 = 34, which is the exact count.
        /// </summary>
        public async Task<DataPage<PrintJob>> GetPageAsync(PrintJobStatus? status, int pageSize, int pageIndex)
        {
            var rows = new List<PrintJob>();

            using (var db = await SQLiteDb.OpenAsync())
            {

                var sql = "Select Id, DocumentType, Subject, Status, Url, PrinterName, LocalFileName, ErrorMessage, CreateTime From " + TableName + " ";
                // Status is formatted into the SQL as its int value; a null status leaves the
                // query unfiltered.
                if (status.HasValue)
                    sql += string.Format(" Where Status={0} ", (int) status.Value);

                sql += "Order By CreateTime Desc " +
                         string.Format("Limit {0} ", pageSize) +
                         string.Format("Offset {0};", pageIndex * pageSize);

                var reader = db.ExecuteReader(sql);
                while (await reader.ReadAsync())
                {
                    // Ordinals must match the order of the select list. Stored status ints are
                    // mapped with Standby passed as the fallback, and stored ticks are turned back
                    // into a DateTime.
                    var job = new PrintJob
                    {
                        Id = reader.GetInt64(0),
                        DocumentType = reader.GetStringOrDefault(1),
                        Subject = reader.GetStringOrDefault(2),
                        Status = reader.GetEnumValue(3 , PrintJobStatus.Standby),
                        Url = reader.GetStringOrDefault(4),
                        PrinterName = reader.GetStringOrDefault(5),
                        LocalFileName = reader.GetStringOrDefault(6),
                        ErrorMessage = reader.GetStringOrDefault(7),
                        CreateTime = new DateTime(reader.GetInt64(8))
                    };
                    rows.Add(job);
                }
                // The reader is not in a using block, so it is disposed here, before the
                // connection closes.
                reader.Dispose();
            }

            // No count query is run here: the total is estimated from this page, so the page bar
            // offers a next page while this one is full.
            return new DataPage<PrintJob>(rows, pageSize, pageIndex)
            {
                NoTotal = true,
                TotalRecords = rows.Count < pageSize ? pageSize * pageIndex + rows.Count : pageSize * (pageIndex + 2)
            };
        }
    }

}
