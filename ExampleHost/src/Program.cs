using System;
using System.Threading;

namespace AudioVisualizerHost
{
    /// <summary>
    /// Starts the example host from App.config and raises a host event for each line typed.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            ExampleHost.Start();
            Console.WriteLine($"Serving {ExampleHost.BaseUrl} (SignalR at {ExampleHost.SignalRUrl}).");
            Console.WriteLine(ExampleHost.Usage);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (!ExampleHost.Command(line))
                {
                    ExampleHost.Stop();
                    return;
                }
            }

            // Without standard input the host serves until it is stopped.
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
