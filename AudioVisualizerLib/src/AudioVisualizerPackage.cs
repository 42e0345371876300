/*
 * Registers the audio visualizer services in the SimpleInjector container, each as a singleton, so
 * the hub manager, the settings resolver, the client list and the AV manager each share one
 * instance for the container's lifetime.
 */
using AudioVisualizerLib.Common;
using AudioVisualizerLib.Hub;
using AudioVisualizerLib.Storage;
using Common.Internal;
using Contract.AudioVisualizerLib;
using SimpleInjector;
using SimpleInjector.Packaging;

namespace AudioVisualizerLib
{
    public class AudioVisualizerPackage : IPackage
    {
        public void RegisterServices(Container container)
        {
            container.Register<Contract.AudioVisualizerLib.IAVManager, AVManager>(SimpleInjector.Lifestyle.Singleton);
            container.Register<Contract.AudioVisualizerLib.IDataAVResolver, AudioVisualizerDataResolver>(SimpleInjector.Lifestyle.Singleton);
			container.Register<IThreadSafeList<AudioVisualizerLib.Hub.AudioVisualizerClient>, AudioVisualizerClientList>(SimpleInjector.Lifestyle.Singleton);
			// The hub manager's constructor takes the other three services registered above.
			container.Register<AudioVisualizerLib.Hub.IAudioVisualizerHubManager, AudioVisualizerHubManager>(SimpleInjector.Lifestyle.Singleton);
		}
    }
}
