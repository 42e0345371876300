using System;
using System.Drawing;
using System.IO;
using System.Linq;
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
        /// result. The bitmap reads from its stream for as long as it lives, so the stream is left
        /// open with it.
        /// </summary>
        public Bitmap Bitmap()
        {
            if (ByteArrayImage == null)
                return null;

            MemoryStream ms = new MemoryStream(ByteArrayImage);
            return new Bitmap(ms);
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
        /// Hashes the bytes, so images with the same bytes hash alike; a null array counts as 0.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 19;
                hash = hash * 87 + (this.ByteArrayImage?.SequenceHashCode() ?? 0);

                return hash;
            }
        }

        public override bool Equals(object obj) => Equals(obj as PreviewImage);

        /// <summary>
        /// Images are equal when both have no array or both arrays hold the same bytes.
        /// </summary>
        public bool Equals(PreviewImage other)
        {
            return other != null &&
                   (this.ByteArrayImage == other.ByteArrayImage ||
                    (this.ByteArrayImage != null && other.ByteArrayImage != null && this.ByteArrayImage.SequenceEqual(other.ByteArrayImage)));
        }
    }
}
