using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;

namespace Contract.AudioVisualizerLib
{
    /// <summary>
    /// Holds an encoded preview picture as raw bytes. These bytes are the serialised form.
    /// </summary>
    [System.Serializable]
    [DataContract]
    public class PreviewImage : IEquatable<PreviewImage>, ICloneable
    {
        [DataMember(Order = 1)]
        public byte[] ByteArrayImage { get; set; }

        /// <summary>
        /// A null byte array means there is no image. Bitmap() returns null in that case.
        /// </summary>
        public PreviewImage()
        {
            ByteArrayImage = null;
        }

        /// <summary>
        /// Decodes the stored bytes into a new Bitmap each time it is called. Callers own the
        /// result.
        /// </summary>
        public Bitmap Bitmap()
        {
            if (ByteArrayImage == null)
                return null;

            using (MemoryStream ms = new MemoryStream(ByteArrayImage))
            {
                return new Bitmap(ms);
            }
        }

        /// <summary>
        /// Assigns the same array reference, so both objects point at one byte buffer.
        /// </summary>
        public PreviewImage(PreviewImage other)
        {
            ByteArrayImage = other.ByteArrayImage;
        }

        object ICloneable.Clone() => Clone();

        public PreviewImage Clone()
        {
            return this.Copy();
        }

        /// <summary>
        /// Calls GetHashCode on the array, so a null array throws here.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 19;
                hash = hash * 87 + this.ByteArrayImage.GetHashCode();

                return hash;
            }
        }

        public override bool Equals(object obj) => Equals(obj as PreviewImage);

        public bool Equals(PreviewImage other)
        {
            return other != null &&
                   this.ByteArrayImage.Equals(other.ByteArrayImage);
        }
    }
}
