// Stand-in for the host service's accounts service (Common.IxtelinCentral.Accounts), which is outside this project
// (a sign-in service): one local user signs in and out, and the settings-load and sign-out events are raised.
using System;
using Contract.Central;

namespace Common.IxtelinCentral.Accounts
{
    public class LogoutAccountsEventArgs : EventArgs
    {
    }

    public interface IAccounts
    {
        /// <summary>
        /// Raised on sign-in for the services to load the user's settings.
        /// </summary>
        event Action<UserSettingsChangedEnum> OnPreLoadUserSettings;

        /// <summary>
        /// Raised on sign-in after every service has loaded the user's settings.
        /// </summary>
        event Action<UserSettingsChangedEnum> OnPostLoadUserSettings;

        event Action<LogoutAccountsEventArgs> LogoutComplete;
    }

    public class Accounts : IAccounts
    {
        public event Action<UserSettingsChangedEnum> OnPreLoadUserSettings;
        public event Action<UserSettingsChangedEnum> OnPostLoadUserSettings;
        public event Action<LogoutAccountsEventArgs> LogoutComplete;

        /// <summary>
        /// The signed-in user, or null.
        /// </summary>
        public string UserId { get; private set; }

        /// <summary>
        /// The signed-in user's session token, new at each sign-in, or null.
        /// </summary>
        public string Token { get; private set; }

        public void Login(string userId)
        {
            UserId = userId;
            Token = Guid.NewGuid().ToString("N");
            OnPreLoadUserSettings?.Invoke(UserSettingsChangedEnum.Login);
            OnPostLoadUserSettings?.Invoke(UserSettingsChangedEnum.Login);
        }

        public void Logout()
        {
            UserId = null;
            Token = null;
            LogoutComplete?.Invoke(new LogoutAccountsEventArgs());
        }
    }
}
