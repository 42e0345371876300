/*
 * Delegate types for the hub client's events: one carries the new playback device, one takes no
 * arguments.
 */
#region UsingRegion

using Contract.AudioVisualizerLib;

#endregion UsingRegion

namespace AudioVisualizerApp.SignalR
{
    #region Kraken

    public delegate void AVPlaybackDeviceChanged(AVPlaybackDevice device);

    #endregion Kraken

    #region Common

    public delegate void ResetAnimation();
    #endregion Common

}
