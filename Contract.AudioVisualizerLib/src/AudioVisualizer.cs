/*
 * Bundles the six settings sections (status, playback device, preview, visualization, background
 * and properties) into one serializable data contract. The parameterless constructor creates a
 * default instance of each section, and the copy constructor clones each one through its own
 * Clone. Equals, GetHashCode and ToString all work section by section, handing off to that
 * section's own method. A change to any section's equality therefore shows up here.
 */
using System;
using System.Runtime.Serialization;

namespace Contract.AudioVisualizerLib
{
    [System.Serializable]
    [DataContract]
    public class AudioVisualizer : IEquatable<AudioVisualizer>, ICloneable
    {
        [DataMember(Order = 1)]
        public AVStatus Status { get; set; }

        [DataMember(Order = 2)]
        public AVPlaybackDevice Device { get; set; }

        [DataMember(Order = 3)]
        public AVPreview Preview { get; set; }

        [DataMember(Order = 4)]
        public AVVisualization Visualization { get; set; }

        [DataMember(Order = 5)]
        public AVBackground Background { get; set; }

        [DataMember(Order = 6)]
        public AVProperties Properties { get; set; }

        public AudioVisualizer()
        {
            this.Status = new AVStatus();
            this.Device = new AVPlaybackDevice();
            this.Preview = new AVPreview();
            this.Visualization = new AVVisualization();
            this.Background = new AVBackground();
            this.Properties = new AVProperties();
        }

        /// <summary>
        /// Every section of other must be non-null, because each one's Clone is called directly.
        /// </summary>
        public AudioVisualizer(AudioVisualizer other)
        {
            this.Status = other.Status.Clone();
            this.Device = other.Device.Clone();
            this.Preview = other.Preview.Clone();
            this.Visualization = other.Visualization.Clone();
            this.Background = other.Background.Clone();
            this.Properties = other.Properties.Clone();
        }

        object ICloneable.Clone() => Clone();

        public AudioVisualizer Clone()
        {
            return this.Copy();
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the six section hashes in declaration order, with the same 19-and-87
                // scheme the sections use. Unchecked lets the value wrap on overflow.
                int hash = 19;
                hash = hash * 87 + this.Status.GetHashCode();
                hash = hash * 87 + this.Device.GetHashCode();
                hash = hash * 87 + this.Preview.GetHashCode();
                hash = hash * 87 + this.Visualization.GetHashCode();
                hash = hash * 87 + this.Background.GetHashCode();
                hash = hash * 87 + this.Properties.GetHashCode();

                return hash;
            }
        }

        public override bool Equals(object obj) => Equals(obj as AudioVisualizer);

        public bool Equals(AudioVisualizer other)
        {
            // The && chain stops at the first section that differs, so later sections are not
            // compared.
            return other != null &&
                   this.Status.Equals(other.Status) &&
                   this.Device.Equals(other.Device) &&
                   this.Preview.Equals(other.Preview) &&
                   this.Visualization.Equals(other.Visualization) &&
                   this.Background.Equals(other.Background) &&
                   this.Properties.Equals(other.Properties);
        }

        public override string ToString()
        {
            // Each section's text follows its label, and multi-line sections keep their own line
            // breaks.
            return "" +
                "Status: " + this.Status.ToString() + Environment.NewLine +
                "Device: " + this.Device.ToString() + Environment.NewLine +
                "Preview: " + this.Preview.ToString() + Environment.NewLine +
                "Visualization: " + this.Visualization.ToString() + Environment.NewLine +
                "Background: " + this.Background.ToString() + Environment.NewLine +
                "Properties: " + this.Properties.ToString();
        }
    }
}
