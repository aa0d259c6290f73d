/*
 * Keeps messages in one local SQLite table. It supplies the table's schema, saves messages by
 * updating or inserting each one, reads them back newest first one page at a time with a total
 * count, and deletes them all. Every operation opens its own connection through SQLiteDb.OpenAsync
 * and closes it when done, so no connection is held between calls. Saving writes generated ids
 * back onto the message objects, so a later save of the same objects updates their rows instead of
 * inserting new ones.
 */
using Garveno.ProductionClient.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Garveno.Client;
using Garveno.Client.Models;

namespace Garveno.ProductionClient.LocalStorage
{
    /// <summary>
    /// 消息记录 - 数据表包装对象
    /// </summary>
    public class MessagesDataTable : IDataTableWrapper
    {
        /// <summary>
        /// A single shared instance; the class keeps no fields, so one instance can serve every
        /// caller.
        /// </summary>
        public static readonly MessagesDataTable Default = new MessagesDataTable();

        #region Implementation of IDataTableWrapper

        public int Version => 8;

        public string TableName => "Messages";

        /// <summary>
        /// 创建表
        /// </summary>
        public void CreateTable(SQLiteDb db)
        {
            // Id as INTEGER PRIMARY KEY makes SQLite assign the row id on insert. CreateTime is an
            // integer because it holds DateTime.Ticks, and IsActive holds 1 or 0.
            db.ExecuteNonQuery("Create Table " + TableName +
                               "(Id INTEGER PRIMARY KEY,Title VARCHAR(50) NULL,Summary VARCHAR(50) NULL,Body TEXT NULL," +
                               "ProductionUnitCode VARCHAR(50) NULL,Icon VARCHAR(50) NULL,Level INT NOT NULL,Behaviour INT NOT NULL," +
                               "Source VARCHAR(50),GroupName VARCHAR(50),IsActive INTEGER(1) NOT NULL,CreateTime INTEGER NOT NULL)");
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
        /// Null or empty input returns before any connection is opened. Each message with an Id
        /// above zero is updated in place and any other message is inserted; an Id above zero that
        /// matches no row changes nothing and is not inserted. Every text field except Body is cut
        /// to 50 characters to fit the column sizes, and enums are stored as their int values.
        /// </summary>
        public async Task SaveAsync(IEnumerable<Message> messages)
        {
            if (messages == null || messages.Any() == false)
                return;

            using (var db = await SQLiteDb.OpenAsync())
            {
                foreach (var msg in messages)
                {
                    if (msg.Id > 0)
                    {
                        // CreateTime is left out of the update, so a row keeps the creation time
                        // it was inserted with.
                        var cmd = db.NewCommand("UPDATE " + TableName +
                                                " Set Title=@Title, Summary=@Summary, Body=@Body, Icon=@Icon," +
                                                " ProductionUnitCode=@ProductionUnitCode, Level=@Level, Behaviour=@Behaviour," +
                                                " Source=@Source, GroupName=@GroupName, IsActive=@IsActive Where Id=@Id");
                        cmd.Parameters.AddWithValue("@Id", msg.Id);
                        cmd.Parameters.AddWithValue("@Title", msg.Title.LimitStringLength(50));
                        cmd.Parameters.AddWithValue("@Summary", msg.Summary.LimitStringLength(50));
                        cmd.Parameters.AddWithValue("@Body", msg.Body);
                        cmd.Parameters.AddWithValue("@Icon", msg.Icon.LimitStringLength(50));
                        cmd.Parameters.AddWithValue("@ProductionUnitCode", msg.ProductionUnitCode.LimitStringLength(50));
                        cmd.Parameters.AddWithValue("@Level", (int) msg.Level);
                        cmd.Parameters.AddWithValue("@Behaviour", (int) msg.Behaviour);
                        cmd.Parameters.AddWithValue("@Source", msg.Source.LimitStringLength(50));
                        cmd.Parameters.AddWithValue("@GroupName", msg.GroupName.LimitStringLength(50));
                        cmd.Parameters.AddWithValue("@IsActive", (msg.IsActive ? 1 : 0));

                        await cmd.ExecuteNonQueryAsync();
                        cmd.Dispose();
                    }
                    else
                    {
                        var cmd = db.NewCommand("INSERT INTO " + TableName +
                                                "(Title, Summary, Body, Icon, ProductionUnitCode, Level, Behaviour, Source, GroupName, IsActive, CreateTime)" +
                                                " VALUES(@Title, @Summary, @Body, @Icon, @ProductionUnitCode, @Level, @Behaviour, @Source, @GroupName, @IsActive, @CreateTime)");
                        cmd.Parameters.AddWithValue("@Title", msg.Title.LimitStringLength(50));
                        cmd.Parameters.AddWithValue("@Summary", msg.Summary.LimitStringLength(50));
                        cmd.Parameters.AddWithValue("@Body", msg.Body);
                        cmd.Parameters.AddWithValue("@Icon", msg.Icon.LimitStringLength(50));
                        cmd.Parameters.AddWithValue("@ProductionUnitCode", msg.ProductionUnitCode.LimitStringLength(50));
                        cmd.Parameters.AddWithValue("@Level", (int)msg.Level);
                        cmd.Parameters.AddWithValue("@Behaviour", (int)msg.Behaviour);
                        cmd.Parameters.AddWithValue("@Source", msg.Source.LimitStringLength(50));
                        cmd.Parameters.AddWithValue("@GroupName", msg.GroupName.LimitStringLength(50));
                        cmd.Parameters.AddWithValue("@IsActive", (msg.IsActive ? 1 : 0));
                        cmd.Parameters.AddWithValue("@CreateTime", msg.CreateTime.Ticks);

                        // The new rowid is copied to msg.Id only when exactly one row was written;
                        // a message whose insert wrote nothing keeps its old Id and would be
                        // inserted again on the next save.
                        if (await cmd.ExecuteNonQueryAsync() == 1)
                        {
                            msg.Id = db.LastInsertRowId;
                        }
                        cmd.Dispose();
                    }
                }
            }
        }


        /// <summary>
        /// pageIndex is zero-based, so pageSize 20 and pageIndex 2 give Limit 20 Offset 40, which
        /// reads the 41st to 60th newest messages. A null level reads all levels. The rows and the
        /// total come from two queries run on the same connection.
        /// </summary>
        public async Task<DataPage<Message>> GetPageAsync(MessageLevel? level, int pageSize, int pageIndex)
        {
            var rows = new List<Message>();
            var totalRecords = 0;

            using (var db = await SQLiteDb.OpenAsync())
            {
                var sql = "Select Id, Title, Summary, Body, Icon, ProductionUnitCode, Level, Behaviour, Source, GroupName, IsActive, CreateTime From " + TableName + " ";
                // The level is formatted into the SQL as its int value, so no parameter is needed,
                // and the count query below repeats the same filter.
                if (level.HasValue)
                    sql += string.Format("Where Level={0} ", (int)level.Value);

                sql += "Order By CreateTime Desc " +
                         string.Format("Limit {0} ", pageSize) +
                         string.Format("Offset {0};", pageIndex * pageSize);

                var reader = db.ExecuteReader(sql);
                while (await reader.ReadAsync())
                {
                    // Reader ordinals follow the column order of the select list, so the two must
                    // change together. Stored ticks are turned back into a DateTime. Information
                    // and Default are passed as the fallbacks when the stored ints are mapped to
                    // enums.
                    var msg = new Message
                    {
                        Id = reader.GetInt64(0),
                        Title = reader.GetStringOrDefault(1),
                        Summary = reader.GetStringOrDefault(2),
                        Body = reader.GetStringOrDefault(3),
                        Icon = reader.GetStringOrDefault(4),
                        ProductionUnitCode = reader.GetStringOrDefault(5),
                        Level = reader.GetInt32(6).GetEnumValue(MessageLevel.Information),
                        Behaviour = reader.GetInt32(7).GetEnumValue(MessageBehaviour.Default),
                        Source = reader.GetStringOrDefault(8),
                        GroupName = reader.GetStringOrDefault(9),
                        IsActive = reader.GetBoolean(10),
                        CreateTime = new DateTime(reader.GetInt64(11))
                    };
                    rows.Add(msg);
                }
                // The reader is closed before the count query runs on the same connection.
                reader.Dispose();

                // The count uses the same level filter as the page, so TotalRecords covers exactly
                // the rows that paging can show.
                sql = "Select Count(*) From " + TableName + " ";
                if (level.HasValue)
                    sql += string.Format("Where Level={0} ", (int)level.Value);

                totalRecords = (await db.ExecuteScalarAsync(sql)).GetIntDefault();
            }

            return new DataPage<Message>(rows, pageSize, pageIndex)
            {
                TotalRecords = totalRecords
            };
        }
        /// <summary>
        /// Removes every message row but keeps the table and its schema.
        /// </summary>
        public async Task ClearAsync()
        {
            using (var db = await SQLiteDb.OpenAsync())
            {
                await db.ExecuteNonQueryAsync("DELETE FROM " + TableName);
            }
        }
    }

}
