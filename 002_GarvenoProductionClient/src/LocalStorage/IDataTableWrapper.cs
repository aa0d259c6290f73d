/*
 * Describes one local SQLite table by name and version, and creates or drops it in a SQLiteDb.
 */
using System;

namespace Garveno.ProductionClient.LocalStorage
{
    public interface IDataTableWrapper
    {
        int Version { get; }

        string TableName { get; }

        void CreateTable(SQLiteDb db);

        void DropTable(SQLiteDb db);
    }
}
