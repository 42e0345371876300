using Contract.AudioVisualizerLib;
using System;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace AudioVisualizerMapperLib
{
    /// <summary>
    /// Passes a preview image between processes on one machine through a memory-mapped file; both
    /// sides must run as users who resolve the same temp folder.
    /// </summary>
    public class AudioVisualizerMapper
    {
        private const string FILE = "2D49506F-96E3-410B-A73C-68A3CEE9830B";
        private const string PREVIEW = "Preview";
        private string _filePath = string.Empty;

        #region Public Methodes
        public AudioVisualizerMapper()
        {
            // The writer and the reader build this same path, so both reach the same file.
            _filePath = System.IO.Path.GetTempPath() + FILE;
        }

        public void Write(PreviewImage previewImage)
        {
            // Nothing is written for a null or empty image, so any earlier contents stay in place.
            if (null == previewImage || null == previewImage.ByteArrayImage || previewImage.ByteArrayImage.Length == 0)
            {
                return;
            }
            try
            {
                var length = previewImage.ByteArrayImage.Length;

                // A file left longer by an earlier image is cut to this image's length first, since
                // the mapping can't be smaller than the file.
                var file = new FileInfo(_filePath);
                if (file.Exists && file.Length > length)
                {
                    using (var stream = file.OpenWrite())
                        stream.SetLength(length);
                }

                // Create a memory-mapped file.
                using (var mmFile = MemoryMappedFile.CreateFromFile(_filePath, FileMode.OpenOrCreate, PREVIEW, length))
                {
                    // Create a view of the file.
                    using (var view = mmFile.CreateViewStream(0, length))
                    {
                        // Save image to memory-mapped file.
                        view.Write(previewImage.ByteArrayImage, 0, length);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public bool Read(out PreviewImage img)
        {
            try
            {
                img = new PreviewImage();
                // FileMode.Open makes the read fail and return false when nothing has been written
                // yet.
                using (var mmFile = MemoryMappedFile.CreateFromFile(_filePath, FileMode.Open, PREVIEW))
                {
                    using (var view = mmFile.CreateViewStream())
                    {
                        // The view is rounded up to whole pages; the file's length is the image's.
                        var buffer = new byte[new FileInfo(_filePath).Length];
                        view.Read(buffer, 0, buffer.Length);
                        img.ByteArrayImage = buffer;
                    }
                }
                return true;
            }
            catch (System.Exception)
            {
                // The out parameter must be assigned on every path, so callers get null here.
                img = null;
                return false;
            }
        }
        #endregion
    }
}
