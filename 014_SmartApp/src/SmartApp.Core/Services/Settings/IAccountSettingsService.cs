/*
 * An async contract for reading and writing account string values, each keyed by a UserInfoType.
 */
using System.Threading.Tasks;

namespace SmartApp.Core.Services.Settings
{
    public interface IAccountSettingsService
    {
        Task<string> GetSecureUserSetting(UserInfoType userInfoType);
        Task SetSecureUserSetting(UserInfoType userInfoType, string value);
    }
}
