/*
 * Holds the playback device settings as a serializable data contract: the chosen device name and
 * the list of available names. The copy constructor, Equals and GetHashCode cover the same two
 * members, and Clone hands off to the Copy extension.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Contract.AudioVisualizerLib
{
    [System.Serializable]
    [DataContract]
    public class AVPlaybackDevice : IEquatable<AVPlaybackDevice>, ICloneable
    {
        [DataMember(Order = 1)]
        [DefaultValue("")]
        public string ActivePlaybackDevice { get; set; }

        [DataMember(Order = 2, IsRequired = true)]
        public List<string> PlaybackDevices { get; set; }

        public AVPlaybackDevice()
        {
            this.ActivePlaybackDevice = "";
            this.PlaybackDevices = new List<string>();
        }

        /// <summary>
        /// Builds a fresh list from the other object's names. Strings are immutable, so neither
        /// object can change what the other holds.
        /// </summary>
        public AVPlaybackDevice(AVPlaybackDevice other)
        {
            ActivePlaybackDevice = other.ActivePlaybackDevice;
            this.PlaybackDevices = new List<string>();
            this.PlaybackDevices.AddRange(other.PlaybackDevices);
        }

        object ICloneable.Clone() => Clone();

        public AVPlaybackDevice Clone()
        {
            return this.Copy();
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 19;
                hash = hash * 87 + this.ActivePlaybackDevice.GetHashCode();
                hash = hash * 87 + this.PlaybackDevices.SequenceHashCode();

                return hash;
            }
        }

        public override bool Equals(object obj) => Equals(obj as AVPlaybackDevice);

        public bool Equals(AVPlaybackDevice other)
        {
            // Names compare ordinally and case-sensitively, and the device lists must match in the
            // same order.
            return other != null &&
                   this.ActivePlaybackDevice.Equals(other.ActivePlaybackDevice) &&
                   this.PlaybackDevices.SequenceEqual(other.PlaybackDevices);
        }

        public override string ToString()
        {
            // Each device name goes on its own line after the label.
            string playbackDevices = string.Join(Environment.NewLine, this.PlaybackDevices.ToArray());

            return "" +
                "Active: " + this.ActivePlaybackDevice + Environment.NewLine +
                "Playback devices: " + playbackDevices;
        }
    }
}
