/*
 * Declares asynchronous loading of the game list and saving of any sequence of GameEntry items.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Shared;

namespace Launcher.Services;

public interface IGameLibraryService
{
    Task<List<GameEntry>> LoadAsync();
    Task SaveAsync(IEnumerable<GameEntry> games);
}
