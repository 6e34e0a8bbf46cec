/*
 * Declares asynchronous loading, adding and removing of blacklist entries; adding takes an
 * executable path, a name and optional arguments.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Launcher.Services.GameScanning;

public interface IScanBlacklistService
{
    Task<List<BlacklistEntry>> LoadEntriesAsync();

    Task AddAsync(string exePath, string name, string? arguments);

    Task RemoveAsync(BlacklistEntry entry);
}
