namespace Launcher.Services;

/// <summary>
/// Keeps each game's trainer in DataRoot/Trainers, named after the game, so the launcher finds it
/// again when the same game is added later.
/// </summary>
public static class TrainerFileManager
{
    private static string TrainersFolder => Path.Combine(DataLocationService.DataRoot, "Trainers");

    /// <summary>
    /// Moves the chosen file into the Trainers folder, renamed after the game with its own
    /// extension, and returns its new path. A trainer already stored for that name is replaced.
    /// </summary>
    public static string MoveForGame(string sourcePath, string gameName)
    {
        Directory.CreateDirectory(TrainersFolder);
        string destination = Path.Combine(TrainersFolder, FileNameFor(gameName) + Path.GetExtension(sourcePath));
        if (!string.Equals(Path.GetFullPath(sourcePath), Path.GetFullPath(destination), StringComparison.OrdinalIgnoreCase))
        {
            File.Move(sourcePath, destination, overwrite: true);
        }
        return destination;
    }

    /// <summary>The trainer already stored for that game, else null.</summary>
    public static string? FindExistingForGame(string gameName)
    {
        if (string.IsNullOrWhiteSpace(gameName) || !Directory.Exists(TrainersFolder)) return null;
        string wanted = FileNameFor(gameName);
        return Directory.GetFiles(TrainersFolder)
            .FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), wanted, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>The game's name with the characters a file name cannot hold replaced by "_".</summary>
    private static string FileNameFor(string gameName)
    {
        char[] invalid = Path.GetInvalidFileNameChars();
        return new string(gameName.Trim().Select(c => invalid.Contains(c) ? '_' : c).ToArray());
    }
}
