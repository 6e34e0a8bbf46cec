using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text.Json.Nodes;
using Microsoft.Data.Sqlite;

namespace GHubSdk.SettingsDb;

public sealed record TableSchema(string Name, IReadOnlyList<ColumnSchema> Columns, int RowCount);

public static class SchemaExplorer
{
    public static List<TableSchema> Describe(string path)
    {
        // A new GUID folder per call keeps concurrent calls from overwriting each other's copies.
        string tempDir = Path.Combine(Path.GetTempPath(), "GHubExplorer", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(tempDir);
        string tempPath = Path.Combine(tempDir, "settings.db");
        try
        {
            File.Copy(path, tempPath, overwrite: true);
            // The WAL and shared-memory files are copied too, so recent writes not yet
            // checkpointed into the main file are visible in the copy.
            foreach (string suffix in new[] { "-wal", "-shm" })
            {
                if (File.Exists(path + suffix)) File.Copy(path + suffix, tempPath + suffix, overwrite: true);
            }

            // Without a pool, disposing the connection closes the copy, so the folder can be deleted.
            SqliteConnectionStringBuilder builder = new() { DataSource = tempPath, Mode = SqliteOpenMode.ReadOnly, Pooling = false };
            using SqliteConnection connection = new(builder.ToString());
            connection.Open();

            List<string> tableNames = new();
            using (SqliteCommand cmd = connection.CreateCommand())
            {
                // Internal tables such as sqlite_sequence are excluded by the sqlite_ prefix
                // filter.
                cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite_%';";
                using SqliteDataReader reader = cmd.ExecuteReader();
                while (reader.Read()) tableNames.Add(reader.GetString(0));
            }

            List<TableSchema> tables = new();
            foreach (string name in tableNames)
            {
                // Embedded double quotes are doubled so the name stays one quoted identifier: a"b
                // becomes "a""b".
                string quotedName = name.Replace("\"", "\"\"");
                List<ColumnSchema> columns = new();
                using (SqliteCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = $"PRAGMA table_info(\"{quotedName}\");";
                    using SqliteDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        // In table_info, column 1 is the column name and column 2 is its declared
                        // type, which is an empty string when no type was declared.
                        columns.Add(new ColumnSchema(reader.GetString(1), reader.GetString(2)));
                    }
                }

                int rowCount;
                using (SqliteCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = $"SELECT COUNT(*) FROM \"{quotedName}\";";
                    rowCount = Convert.ToInt32(cmd.ExecuteScalar());
                }

                tables.Add(new TableSchema(name, columns, rowCount));
            }

            return tables;
        }
        finally
        {
            // Deletion errors are ignored so they cannot replace the returned list or the
            // exception already being thrown; the folder may then stay behind.
            try { Directory.Delete(tempDir, recursive: true); } catch { }
        }
    }
}
