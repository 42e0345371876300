// Stand-in for the colour type of the bigger program's shared contracts (Contract.Common), which is
// outside this project: the three channels, value equality and a readable text.
using System;
using System.Runtime.Serialization;

namespace Contract.Common
{
    [Serializable]
    [DataContract]
    public class RzColor : IEquatable<RzColor>
    {
        [DataMember(Order = 1)]
        public byte Red { get; set; }

        [DataMember(Order = 2)]
        public byte Green { get; set; }

        [DataMember(Order = 3)]
        public byte Blue { get; set; }

        public override bool Equals(object obj) => Equals(obj as RzColor);

        public bool Equals(RzColor other)
        {
            return other != null && Red == other.Red && Green == other.Green && Blue == other.Blue;
        }

        public override int GetHashCode() => (Red << 16) | (Green << 8) | Blue;

        public override string ToString() => $"R: {Red} G: {Green} B: {Blue}";
    }
}
