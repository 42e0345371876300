/*
 * Wraps a single preview state number as a serializable data contract, with copy, clone, equality
 * and hashing over that one member.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Contract.AudioVisualizerLib
{
    [System.Serializable]
    [DataContract]
    public class AVPreview : IEquatable<AVPreview>, ICloneable
    {
        [DataMember(Order = 1)]
        [DefaultValue(0)]
        public uint State { get; set; }

        public AVPreview()
        {
            this.State = 0;
        }

        public AVPreview(AVPreview other)
        {
            State = other.State;
        }

        object ICloneable.Clone() => Clone();

        public AVPreview Clone()
        {
            return this.Copy();
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // With State 2 the hash is 19 * 87 + 2 = 1655, since a uint hashes to its own
                // value.
                int hash = 19;
                hash = hash * 87 + this.State.GetHashCode();

                return hash;
            }
        }

        public override bool Equals(object obj) => Equals(obj as AVPreview);

        public bool Equals(AVPreview other)
        {
            return other != null &&
                   this.State.Equals(other.State);
        }

        public override string ToString()
        {
            return "" +
                "State: " + this.State;
        }
    }
}
