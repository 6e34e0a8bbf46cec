/*
 * Pairs a column's name with its declared type, both kept as plain strings.
 */
using Microsoft.Data.Sqlite;

namespace GHubSdk.SettingsDb;

public sealed record ColumnSchema(string Name, string DeclaredType);
