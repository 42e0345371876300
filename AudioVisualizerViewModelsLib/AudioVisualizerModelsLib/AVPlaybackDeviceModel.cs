using System.Collections.Generic;
using Razer.Synapse3.ViewModelCommon;

namespace AudioVisualizerModelsLib
{
    /// <summary>The playback device section: the chosen device and the devices to choose from.</summary>
    public class AVPlaybackDeviceModel : ObservableObjectModel
    {
        private string activePlaybackDevice;
        private List<string> playbackDevices;

        public string ActivePlaybackDevice { get => activePlaybackDevice; set { activePlaybackDevice = value; OnPropertyChanged(nameof(ActivePlaybackDevice)); } }

        public List<string> PlaybackDevices { get => playbackDevices; set { playbackDevices = value; OnPropertyChanged(nameof(PlaybackDevices)); } }
    }
}
