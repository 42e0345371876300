using System.IO;
using System.Runtime.Serialization;

namespace Contract.AudioVisualizerLib
{
    /// <summary>
    /// Deep copy of a data contract: the object goes through its serialised form, so the copy
    /// shares no list, stop or colour with its source.
    /// </summary>
    public static class CopyExtensions
    {
        public static T Copy<T>(this T source) where T : class
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var ms = new MemoryStream())
            {
                serializer.WriteObject(ms, source);
                ms.Position = 0;
                return (T)serializer.ReadObject(ms);
            }
        }
    }
}
