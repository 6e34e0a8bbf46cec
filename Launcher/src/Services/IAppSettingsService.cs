/*
 * Declares asynchronous loading and saving of the AppSettings object.
 */
using System.Threading.Tasks;

namespace Launcher.Services;

public interface IAppSettingsService
{
    Task<AppSettings> LoadAsync();
    Task SaveAsync(AppSettings settings);
}
