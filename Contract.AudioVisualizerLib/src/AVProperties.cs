/*
 * Holds two numeric visualizer properties, decay and scale, as a serializable data contract, with
 * copy, clone, equality and hashing over both.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Contract.AudioVisualizerLib
{
    [System.Serializable]
    [DataContract]
    public class AVProperties : IEquatable<AVProperties>, ICloneable
    {
        [DataMember(Order = 1)]
        [DefaultValue(10)]
        public uint Decay { get; set; }

        [DataMember(Order = 2)]
        [DefaultValue(1)]
        public uint Scale { get; set; }

        public AVProperties()
        {
            this.Decay = 10;
            this.Scale = 1;
        }

        public AVProperties(AVProperties other)
        {
            Decay = other.Decay;
            Scale = other.Scale;
        }

        object ICloneable.Clone() => Clone();

        public AVProperties Clone()
        {
            return this.Copy();
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // For the defaults, Decay 10 and Scale 1, the hash is 19 * 87 + 10 = 1663, then
                // 1663 * 87 + 1 = 144682. Swapping the two values gives 143908, so member order
                // matters.
                int hash = 19;
                hash = hash * 87 + this.Decay.GetHashCode();
                hash = hash * 87 + this.Scale.GetHashCode();

                return hash;
            }
        }

        public override bool Equals(object obj) => Equals(obj as AVProperties);

        public bool Equals(AVProperties other)
        {
            // Both numbers must match exactly for the objects to be equal.
            return other != null &&
                   this.Decay.Equals(other.Decay) &&
                   this.Scale.Equals(other.Scale);
        }

        public override string ToString()
        {
            return "" +
                "Decay: " + this.Decay + Environment.NewLine +
                "Scale: " + this.Scale;
        }
    }
}
