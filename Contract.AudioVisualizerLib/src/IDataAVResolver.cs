/*
 * Extends the resolver contract with an event that carries a property name string.
 */
namespace Contract.AudioVisualizerLib
{
    public delegate void OnAVSettingsUpdated(string property);

    public interface IDataAVResolver : IAVResolver
    {
        event OnAVSettingsUpdated OnAVSettingsUpdatedEvent;
    }
}
