/*
 * Holds the visualizer's run state and a list of application names as a serializable data
 * contract, along with the enum that names the state values and status events. The copy
 * constructor builds a fresh list of names. Equals and GetHashCode both read State and then the
 * list, in order.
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
    public class AVStatus : IEquatable<AVStatus>, ICloneable
    {
        [DataMember(Order = 1)]
        [DefaultValue(0)]
        public uint State { get; set; }

        /// <summary>
        /// IsRequired makes the data contract serializer reject input without this list.
        /// </summary>
        [DataMember(Order = 2, IsRequired = true)]
        public List<string> Applications { get; set; }

        public AVStatus()
        {
            this.State = 0;
            this.Applications = new List<string>();
        }

        public AVStatus(AVStatus other)
        {
            this.State = other.State;
            this.Applications = new List<string>();
            this.Applications.AddRange(other.Applications);
        }

        object ICloneable.Clone() => Clone();

        public AVStatus Clone()
        {
            return this.Copy();
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 19;
                hash = hash * 87 + this.State.GetHashCode();
                hash = hash * 87 + this.Applications.SequenceHashCode();

                return hash;
            }
        }

        public override bool Equals(object obj) => Equals(obj as AVStatus);

        public bool Equals(AVStatus other)
        {
            // The application lists must hold the same names in the same order to be equal.
            return other != null &&
                   this.State.Equals(other.State) &&
                   this.Applications.SequenceEqual(other.Applications);
        }

        public override string ToString()
        {
            // Each application name goes on its own line after the label.
            string apps = string.Join(Environment.NewLine, this.Applications.ToArray());

            return "" +
                "State: " + this.State + Environment.NewLine +
                "Apps: " + apps;
        }
    }

    /// <summary>
    /// Several names share a value: 0, 1 and 2 each belong to two names, so parsing either name
    /// gives the same number, and ToString on such a value may return either name. Compare values,
    /// not names.
    /// </summary>
    [DataContract]
    public enum AVStatusEnum
    {
        [EnumMember]
        Invalid = -1,

        [EnumMember]
        AudioDeviceChanged = 0,

        [EnumMember]
        AudioVisualizerStarted = 1,

        [EnumMember]
        AudioVisualizerStopped = 2,

        /// <summary>
        /// The values of <see cref="AVStatus.State"/>, which the visualizer program also reports:
        /// 0 stops it, 1 runs it, 2 runs it while a listed application runs.
        /// </summary>
        [EnumMember]
        AVDisable = 0,

        [EnumMember]
        AVEnable = 1,

        [EnumMember]
        AVIdle = 2,

        /// <summary>
        /// The service's view of the visualizer program: stopped, start requested, and the final
        /// outcomes a client reports.
        /// </summary>
        [EnumMember]
        Off = 3,

        [EnumMember]
        Startup = 4,

        [EnumMember]
        Failed = 5,

        [EnumMember]
        Successful = 6
    }
}
