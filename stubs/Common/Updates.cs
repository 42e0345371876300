// Stand-in for the host service's updates service (Common.IxtelinCentral.Updates), which is outside this project:
// its uninstallation event, which nothing raises here.
using System;

namespace Common.IxtelinCentral.Updates
{
    public class InstallEventArgs : EventArgs
    {
    }

    public interface IUpdates
    {
        event Action<InstallEventArgs> OnUninstallationCompleted;
    }

    public class Updates : IUpdates
    {
#pragma warning disable CS0067 // no updates are installed or removed here
        public event Action<InstallEventArgs> OnUninstallationCompleted;
#pragma warning restore CS0067
    }
}
