/*
 * Record that carries a success flag and a message describing the outcome.
 */
namespace Launcher.Services;

public sealed record MigrationResult(bool Success, string Message);
