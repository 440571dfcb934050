/*
 * Service contract with a single Register method that takes a settings object.
 */
using SettingsLib;

namespace CynoLia.Services
{
    public interface INotificationRegisterService
    {
        void Register (ISettings settings);
    }
}
