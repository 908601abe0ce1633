/*
 * Declares an async check-and-request for notification permission that reports the outcome as a
 * bool.
 */
using System.Threading.Tasks;

namespace RenveLix.Resources
{
    public interface IPostNotificationPermissionService
    {
        Task<bool> CheckAndRequestPermissions();
    }
}
