/*
 * Pairs a marker number with a color as a serializable data contract. The stop lists in the
 * visualization and background settings compare through its Equals, and both Equals and
 * GetHashCode read Marker and then Color.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

using Contract.Common;

namespace Contract.AudioVisualizerLib
{
    [System.Serializable]
    [DataContract]
    public class ColorStop : IEquatable<ColorStop>, ICloneable
    {
        [DataMember(Order = 1)]
        [DefaultValue(0)]
        public uint Marker { get; set; }

        [DataMember(Order = 2)]
        public RzColor Color { get; set; }

        public ColorStop()
        {
            this.Marker = 0;
            this.Color = new RzColor();
        }

        public ColorStop(ColorStop other)
        {
            Marker = other.Marker;
            Color = other.Color;
        }

        object ICloneable.Clone() => Clone();

        public ColorStop Clone()
        {
            return this.Copy();
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // With Marker 3 the running value is 19 * 87 + 3 = 1656. That is then multiplied
                // by 87 before Color's hash is added.
                int hash = 19;
                hash = hash * 87 + this.Marker.GetHashCode();
                hash = hash * 87 + this.Color.GetHashCode();

                return hash;
            }
        }

        public override bool Equals(object obj) => Equals(obj as ColorStop);

        public bool Equals(ColorStop other)
        {
            return other != null &&
                   this.Marker.Equals(other.Marker) &&
                   this.Color.Equals(other.Color);
        }

        public override string ToString()
        {
            // The marker and the color go on separate lines, with the color shown in its own
            // string form.
            return "" +
                "Marker: " + this.Marker + Environment.NewLine +
                "RzColor: " + this.Color;
        }
    }
}
