/*
 * Holds the visualization settings as a serializable data contract: the selected effect, the list
 * of effects, brightness, color stops and a single color. The parameterless constructor gives
 * every member a non-null starting value, and the copy constructor builds fresh lists. Equals and
 * GetHashCode read the same five members in the same order, so objects that compare equal hash
 * alike. Any new member must join both.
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
    public class AVVisualization : IEquatable<AVVisualization>, ICloneable
    {
        [DataMember(Order = 1)]
        [DefaultValue("")]
        public string ActiveEffect { get; set; }

        /// <summary>
        /// IsRequired makes the data contract serializer reject data without this list; ColorStops
        /// carries no such flag.
        /// </summary>
        [DataMember(Order = 2, IsRequired = true)]
        public List<string> Effects { get; set; }

        [DataMember(Order = 3)]
        [DefaultValue(100)]
        public uint Brightness { get; set; }

        [DataMember(Order = 4)]
        public List<ColorStop> ColorStops { get; set; }

        [DataMember(Order = 5)]
        public RzColor Color { get; set; }

        public AVVisualization()
        {
            this.ActiveEffect = "";
            this.Effects = new List<string>();
            this.Brightness = 100;
            this.ColorStops = new List<ColorStop>();
            this.Color = new RzColor();
        }

        /// <summary>
        /// Effects and ColorStops are copied into new lists, so adding or removing entries on one
        /// object does not change the other; the stops themselves are shared.
        /// </summary>
        public AVVisualization(AVVisualization other)
        {
            this.ActiveEffect = other.ActiveEffect;
            this.Effects = new List<string>();
            this.Effects.AddRange(other.Effects);
            this.Brightness = other.Brightness;
            this.ColorStops = new List<ColorStop>(other.ColorStops);
            this.Color = other.Color;

        }

        object ICloneable.Clone() => Clone();

        public AVVisualization Clone()
        {
            return this.Copy();
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Each step multiplies by 87 and adds the next member's hash. Unchecked lets the
                // value wrap instead of throwing on overflow.
                int hash = 19;
                hash = hash * 87 + this.ActiveEffect.GetHashCode();
                hash = hash * 87 + this.Effects.SequenceHashCode();
                hash = hash * 87 + this.Brightness.GetHashCode();
                hash = hash * 87 + this.ColorStops.SequenceHashCode();
                hash = hash * 87 + this.Color.GetHashCode();
                
                return hash;
            }
        }

        public override bool Equals(object obj) => Equals(obj as AVVisualization);

        public bool Equals(AVVisualization other)
        {
            // Effects and stops compare entry by entry in order. A stop matches when its marker
            // and color match, as ColorStop.Equals decides.
            return other != null &&
                   this.ActiveEffect.Equals(other.ActiveEffect) &&
                   this.Effects.SequenceEqual(other.Effects) &&
                   this.Brightness.Equals(other.Brightness) &&
                   this.ColorStops.SequenceEqual(other.ColorStops) &&
                   this.Color.Equals(other.Color);
        }

        public override string ToString()
        {
            // An empty list joins to an empty string, so the label is followed directly by the
            // line break.
            string effects    = string.Join( Environment.NewLine, this.Effects.ToArray() );
            string colorStops = string.Join<ColorStop>( Environment.NewLine, this.ColorStops.ToArray() );

            return "" +
                "ActiveEffect: " + this.ActiveEffect + Environment.NewLine +
                "Brightness: " + this.Brightness + Environment.NewLine +
                "Effects: " + effects + Environment.NewLine +
                "Stops: " + colorStops + Environment.NewLine +
                "Color: " + this.Color.ToString();
        }
    }
}
