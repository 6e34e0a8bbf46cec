/*
 * Loads a whole SQLite settings file into memory as a snapshot. Like the schema scan, it works on
 * a temporary read-only copy that includes the -wal/-shm files and is deleted afterwards. Every
 * user table is read in full with SELECT *, and each cell value is kept as returned, with DBNull
 * turned into null. Text and BLOB cells that start with { or [ and parse as JSON are also stored,
 * as parsed nodes, in the row's ParsedJsonColumns. Tables are keyed by name, case-insensitively.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Data.Sqlite;

namespace GHubSdk.SettingsDb;

/// <summary>
/// Columns holds every column of the row, including nulls; ParsedJsonColumns holds only those that
/// parsed as a JSON object or array, under the same case-sensitive names.
/// </summary>
public sealed class SettingsDbRow
{
    public required Dictionary<string, object?> Columns { get; init; }
    // Colonnes qui contenaient du JSON exploitable, déjà parsées au chargement.
    public Dictionary<string, JsonNode> ParsedJsonColumns { get; init; } = new();
}

public sealed class SettingsDbTable
{
    public required string Name { get; init; }
    public required List<string> ColumnNames { get; init; }
    public required List<SettingsDbRow> Rows { get; init; }
}

public sealed class SettingsDbSnapshot
{
    public required string SourcePath { get; init; }
    public required string Label { get; init; }
    /// <summary>
    /// Filled by LoadSnapshot with a case-insensitive comparer, so "Data" and "data" find the same
    /// table.
    /// </summary>
    public required Dictionary<string, SettingsDbTable> Tables { get; init; }
}

public static class SettingsDbLoader
{
    // Charge un snapshot en lecture seule (réplique -wal/-shm pour voir les écritures récentes de G HUB).
    public static SettingsDbSnapshot LoadSnapshot(string path, string? label = null)
    {
        // Checking first gives a clear message and stops before any temporary folder is created.
        if (!File.Exists(path))
            throw new FileNotFoundException($"settings.db introuvable: {path}", path);

        string tempDir = Path.Combine(Path.GetTempPath(), "GHubExplorer", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(tempDir);
        string tempPath = Path.Combine(tempDir, "settings.db");
        try
        {
            File.Copy(path, tempPath, overwrite: true);
            foreach (string suffix in new[] { "-wal", "-shm" })
            {
                string aux = path + suffix;
                if (File.Exists(aux)) File.Copy(aux, tempPath + suffix, overwrite: true);
            }

            SqliteConnectionStringBuilder builder = new()
            {
                DataSource = tempPath,
                Mode = SqliteOpenMode.ReadOnly,
                // Without a pool, disposing the connection closes the copy, so the folder can be deleted.
                Pooling = false,
            };
            using SqliteConnection connection = new(builder.ToString());
            connection.Open();

            Dictionary<string, SettingsDbTable> tables = new(StringComparer.OrdinalIgnoreCase);
            foreach (string tableName in ListTables(connection))
            {
                tables[tableName] = ReadTable(connection, tableName);
            }

            return new SettingsDbSnapshot
            {
                SourcePath = path,
                Label = label ?? Path.GetFileNameWithoutExtension(path),
                Tables = tables,
            };
        }
        finally
        {
            try { Directory.Delete(tempDir, recursive: true); } catch { }
        }
    }

    private static List<string> ListTables(SqliteConnection connection)
    {
        List<string> tables = new();
        using SqliteCommand cmd = connection.CreateCommand();
        cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite_%';";
        using SqliteDataReader reader = cmd.ExecuteReader();
        while (reader.Read()) tables.Add(reader.GetString(0));
        return tables;
    }

    private static SettingsDbTable ReadTable(SqliteConnection connection, string tableName)
    {
        List<SettingsDbRow> rows = new();
        List<string> columnNames = new();

        using SqliteCommand cmd = connection.CreateCommand();
        // The entire table is read into memory with no paging, so memory use grows with the
        // database size.
        cmd.CommandText = $"SELECT * FROM \"{tableName.Replace("\"", "\"\"")}\";";
        using SqliteDataReader reader = cmd.ExecuteReader();
        // Column names are taken before the first Read, so an empty table still reports its
        // columns.
        for (int i = 0; i < reader.FieldCount; i++) columnNames.Add(reader.GetName(i));

        while (reader.Read())
        {
            Dictionary<string, object?> columns = new();
            Dictionary<string, JsonNode> jsonColumns = new();

            for (int i = 0; i < reader.FieldCount; i++)
            {
                string name = columnNames[i];
                // SQL NULL is stored as null, so callers never see DBNull.Value.
                object? value = reader.IsDBNull(i) ? null : reader.GetValue(i);
                columns[name] = value;

                string? textValue = ExtractPossibleText(value);
                if (textValue != null && TryParseJson(textValue, out JsonNode? parsed) && parsed != null)
                {
                    jsonColumns[name] = parsed;
                }
            }

            rows.Add(new SettingsDbRow { Columns = columns, ParsedJsonColumns = jsonColumns });
        }

        return new SettingsDbTable { Name = tableName, ColumnNames = columnNames, Rows = rows };
    }

    /// <summary>
    /// Only text and BLOB values can become JSON; integers and reals are never examined.
    /// </summary>
    private static string? ExtractPossibleText(object? raw) => raw switch
    {
        string s => s,
        byte[] b => TryGetText(b),
        _ => null,
    };

    private static string? TryGetText(byte[] bytes)
    {
        try
        {
            // Each BLOB is decoded as UTF-8 text; text that does not look like JSON is dropped by
            // the first-character check in TryParseJson.
            return System.Text.Encoding.UTF8.GetString(bytes);
        }
        catch
        {
            return null;
        }
    }

    private static bool TryParseJson(string text, out JsonNode? node)
    {
        node = null;
        string trimmed = text.TrimStart();
        // Only objects and arrays get past this filter: "  {\"a\":1}" goes on to parsing, while
        // "42", "true" or a bare quoted string return false without calling the parser.
        if (trimmed.Length == 0 || (trimmed[0] != '{' && trimmed[0] != '[')) return false;
        try
        {
            // The untrimmed text is parsed, because the parser accepts leading whitespace;
            // malformed text such as "{abc" throws JsonException, so the cell keeps only its raw
            // value.
            node = JsonNode.Parse(text);
            return true;
        }
        catch (JsonException)
        {
            return false;
        }
    }
}
