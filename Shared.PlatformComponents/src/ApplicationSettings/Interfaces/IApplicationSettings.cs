/*
 * Declares a key-value settings store whose stored and read types are chosen per call by a generic
 * parameter.
 */
namespace Shared.PlatformComponents.ApplicationSettings.Interfaces
{
    public interface IApplicationSettings
    {
        void AddOrUpdateValue<T>(string key, T value);
        bool Contains(string key);
        T GetValue<T>(string key);
        void Remove(string key);
    }
}
