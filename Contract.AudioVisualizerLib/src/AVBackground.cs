/*
 * Holds the audio visualizer's background settings as a serializable data contract: the selected
 * background, the list to choose from, a reactive flag, brightness, color stops and a single
 * color. The parameterless constructor gives every member a non-null starting value, the copy
 * constructor builds fresh lists, and Clone hands off to the Copy extension. Equals and
 * GetHashCode read the same six members in the same order, so objects that compare equal also hash
 * alike. A new member must join both of them, and ToString too if it should show in the text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

using Contract.Common;

namespace Contract.AudioVisualizerLib
{
    [System.Serializable]
    [DataContract]
    public class AVBackground : IEquatable<AVBackground>, ICloneable
    {
        /// <summary>
        /// Order fixes each member's place in the serialized contract. DefaultValue only documents
        /// the value; the constructor is what assigns it.
        /// </summary>
        [DataMember(Order = 1)]
        [DefaultValue("")]
        public string ActiveBackground { get; set; }

        /// <summary>
        /// IsRequired makes the data contract serializer reject input that lacks this list.
        /// </summary>
        [DataMember(Order = 2, IsRequired = true)]
        public List<string> Backgrounds { get; set; }

        [DataMember(Order = 3)]
        [DefaultValue(false)]
        public bool Reactive { get; set; }

        [DataMember(Order = 4)]
        [DefaultValue(100)]
        public uint Brightness { get; set; }

        [DataMember(Order = 5)]
        public List<ColorStop> ColorStops { get; set; }

        [DataMember(Order = 6)]
        public RzColor Color { get; set; }

        public AVBackground()
        {
            this.ActiveBackground = "";
            this.Backgrounds = new List<string>();
            this.Reactive = false;
            this.Brightness = 100;
            this.ColorStops = new List<ColorStop>();
            this.Color = new RzColor();
        }

        /// <summary>
        /// Backgrounds and ColorStops are copied into new lists, so adding or removing entries on
        /// one object does not change the other; the stops themselves are shared.
        /// </summary>
        public AVBackground(AVBackground other)
        {
            ActiveBackground = other.ActiveBackground;
            this.Backgrounds = new List<string>();
            this.Backgrounds.AddRange(other.Backgrounds);
            Reactive = other.Reactive;
            Brightness = other.Brightness;
            ColorStops = new List<ColorStop>(other.ColorStops);
            Color = other.Color;
        }

        object ICloneable.Clone() => Clone();

        public AVBackground Clone()
        {
            return this.Copy();
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Starts at 19, then for each member multiplies by 87 and adds that member's hash.
                // Unchecked lets the sum wrap on overflow instead of throwing.
                int hash = 19;
                hash = hash * 87 + this.ActiveBackground.GetHashCode();
                hash = hash * 87 + this.Backgrounds.SequenceHashCode();
                hash = hash * 87 + this.Reactive.GetHashCode();
                hash = hash * 87 + this.Brightness.GetHashCode();
                hash = hash * 87 + this.ColorStops.SequenceHashCode();
                hash = hash * 87 + this.Color.GetHashCode();
                
                return hash;
            }
        }

        public override bool Equals(object obj) => Equals(obj as AVBackground);

        public bool Equals(AVBackground other)
        {
            // Lists compare entry by entry in order, so the same backgrounds in a different order
            // are unequal. Stops compare through ColorStop.Equals.
            return other != null &&
                   this.ActiveBackground.Equals(other.ActiveBackground) &&
                   this.Backgrounds.SequenceEqual(other.Backgrounds) &&
                   this.Reactive.Equals(other.Reactive) &&
                   this.Brightness.Equals(other.Brightness) &&
                   this.ColorStops.SequenceEqual(other.ColorStops) &&
                   this.Color.Equals(other.Color);
        }

        public override string ToString()
        {
            // An empty list joins to an empty string, so nothing follows its label.
            string backgrounds = string.Join(Environment.NewLine, this.Backgrounds.ToArray());
            string colorStops  = string.Join<ColorStop>(Environment.NewLine, this.ColorStops.ToArray());

            return "" +
                "ActiveBackground: " + this.ActiveBackground + Environment.NewLine +
                "Brightness: " + this.Brightness + Environment.NewLine +
                "Backgrounds: " + backgrounds + Environment.NewLine +
                "Reactive: " + this.Reactive.ToString() + Environment.NewLine +
                "Stops: " + colorStops + Environment.NewLine +
                "Color: " + this.Color.ToString();
        }
    }
}
