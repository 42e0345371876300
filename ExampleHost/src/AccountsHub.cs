// Stand-in for the host service's accounts hub, which is outside this project: the signed-in user's info for the
// visualizer program; the host sends OnLoginComplete / OnLogoutComplete through it.
using Common.IxtelinCentral.Accounts;
using Contract.Central;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;

namespace AudioVisualizerHost
{
    [HubName("AccountsHub")]
    public class AccountsHub : Hub
    {
        private readonly Accounts _accounts;

        public AccountsHub(Accounts accounts)
        {
            _accounts = accounts;
        }

        public IxtelinUserInfo GetIxtelinUser() => new IxtelinUserInfo { Token = _accounts.Token };
    }
}
