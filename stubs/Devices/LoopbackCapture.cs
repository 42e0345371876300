// Stand-in for the system's loopback capture of a playback endpoint (shared-mode capture of what the endpoint
// plays), which the visualizer engine opens by the endpoint's friendly name. Instead of the endpoint's sound it
// delivers, in real time and looping, the samples of the 16-bit PCM WAV file that the environment variable
// AV_CAPTURE_WAV names (silence when unset). The active playback endpoints are the friendly names listed, one a
// line (blank lines ignored), in the text file that AV_ENDPOINTS names; the default endpoint is always there.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Devices
{
    public sealed class LoopbackCapture
    {
        private readonly float[] _samples;
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private long _position;

        private LoopbackCapture(float[] samples, int sampleRate, int channels)
        {
            _samples = samples;
            SampleRate = sampleRate;
            Channels = channels;
        }

        public int SampleRate { get; }

        public int Channels { get; }

        /// <summary>The friendly names of the active playback endpoints.</summary>
        public static string[] Endpoints()
        {
            string file = Environment.GetEnvironmentVariable("AV_ENDPOINTS");
            if (string.IsNullOrEmpty(file) || !File.Exists(file)) return new string[0];
            return File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
        }

        /// <summary>
        /// Starts capturing the endpoint with this friendly name, or the default endpoint for null. An endpoint
        /// that isn't active can't be opened: the result is null.
        /// </summary>
        public static LoopbackCapture Open(string endpoint)
        {
            if (endpoint != null && !Endpoints().Contains(endpoint)) return null;
            string wav = Environment.GetEnvironmentVariable("AV_CAPTURE_WAV");
            if (string.IsNullOrEmpty(wav)) return new LoopbackCapture(null, 48000, 2);
            using (var reader = new BinaryReader(File.OpenRead(wav)))
            {
                // RIFF header, then chunks: "fmt " gives the channels and rate, "data" the 16-bit samples.
                reader.ReadBytes(12);
                int channels = 0, rate = 0;
                while (true)
                {
                    string id = new string(reader.ReadChars(4));
                    int size = reader.ReadInt32();
                    if (id == "fmt ")
                    {
                        byte[] format = reader.ReadBytes(size + (size & 1));
                        channels = BitConverter.ToInt16(format, 2);
                        rate = BitConverter.ToInt32(format, 4);
                        if (BitConverter.ToInt16(format, 0) != 1 || BitConverter.ToInt16(format, 14) != 16)
                            throw new InvalidDataException(wav + ": not 16-bit PCM");
                    }
                    else if (id == "data")
                    {
                        var samples = new float[size / 2];
                        for (int i = 0; i < samples.Length; i++) samples[i] = reader.ReadInt16() / 32768f;
                        return new LoopbackCapture(samples, rate, channels);
                    }
                    else
                    {
                        reader.ReadBytes(size + (size & 1));
                    }
                }
            }
        }

        /// <summary>
        /// Copies the interleaved samples played and not read yet, whole frames up to the buffer's length (the
        /// rest waits for the next read), and returns how many samples it wrote.
        /// </summary>
        public int Read(float[] buffer)
        {
            long played = (long)(_clock.Elapsed.TotalSeconds * SampleRate);
            int count = (int)Math.Min(played - _position, buffer.Length / Channels) * Channels;
            for (int i = 0; i < count; i++)
            {
                buffer[i] = _samples == null || _samples.Length == 0 ? 0f : _samples[(_position * Channels + i) % _samples.Length];
            }
            _position = _position + count / Channels;
            return count;
        }
    }
}
