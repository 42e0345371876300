namespace Contract.AudioVisualizerLib
{
    /// <summary>
    /// The service's visualizer functions: the configuration operations, and the service's in-memory view of
    /// the visualizer program.
    /// </summary>
    public interface IAVManager : IAVResolver
    {
        AVStatusEnum AVStatus { get; set; }
    }
}
