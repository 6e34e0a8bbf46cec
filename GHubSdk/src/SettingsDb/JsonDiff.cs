/*
 * Walks two JSON trees in step and records each difference as an entry with a path such as
 * $.a.b[2], a change kind and both values rendered as JSON text. Objects are compared key by key,
 * arrays index by index, and any other pair by its serialized text.
 */
using System.Text.Json.Nodes;

namespace GHubSdk.SettingsDb;

public sealed record JsonDiffEntry(
    string Path,
    string ChangeType,
    string? OldValue,
    string? NewValue);

/// <summary>Comparaison récursive de deux valeurs JSON.</summary>
public static class JsonDiff
{
    public static List<JsonDiffEntry> Compare(JsonNode? left, JsonNode? right, string rootPath = "$")
    {
        var diffs = new List<JsonDiffEntry>();
        CompareNode(left, right, rootPath, diffs);
        return diffs;
    }

    private static void CompareNode(JsonNode? left, JsonNode? right, string path, List<JsonDiffEntry> diffs)
    {
        if (left is null && right is null)
        {
            return;
        }

        if (left is null || right is null)
        {
            // A value present only on the right is "ajouté" and one present only on the left is
            // "supprimé", with the missing side stored as null. A JSON null value reads as a null
            // node, so it counts the same as a missing key.
            diffs.Add(new JsonDiffEntry(path, left is null ? "ajouté" : "supprimé", Render(left), Render(right)));
            return;
        }

        if (left is JsonObject leftObject && right is JsonObject rightObject)
        {
            // Keys from both sides are merged and sorted ordinally, so entries come out in a
            // stable order.
            var keys = new SortedSet<string>(leftObject.Select(kv => kv.Key), StringComparer.Ordinal);
            keys.UnionWith(rightObject.Select(kv => kv.Key));
            foreach (var key in keys)
            {
                leftObject.TryGetPropertyValue(key, out var childLeft);
                rightObject.TryGetPropertyValue(key, out var childRight);
                CompareNode(childLeft, childRight, $"{path}.{key}", diffs);
            }

            return;
        }

        if (left is JsonArray leftArray && right is JsonArray rightArray)
        {
            // Elements are paired by position, so [1,2] against [0,1,2] gives $[0] 1→0, $[1] 2→1
            // and $[2] added, rather than one insertion.
            var max = Math.Max(leftArray.Count, rightArray.Count);
            for (var i = 0; i < max; i++)
            {
                var childLeft = i < leftArray.Count ? leftArray[i] : null;
                var childRight = i < rightArray.Count ? rightArray[i] : null;
                CompareNode(childLeft, childRight, $"{path}[{i}]", diffs);
            }

            return;
        }

        // Reached for scalars and for mismatched kinds such as an object against an array, which
        // yield a single "modifié" entry holding both whole values.
        var leftText = Render(left);
        var rightText = Render(right);
        if (!string.Equals(leftText, rightText, StringComparison.Ordinal))
        {
            diffs.Add(new JsonDiffEntry(path, "modifié", leftText, rightText));
        }
    }

    private static string? Render(JsonNode? node) =>
        node?.ToJsonString();
}
