using System;
using System.Drawing;

namespace Norrorel.LiveScan
{
    /// <summary>
    /// Provides information about the last captured fingerprint image.
    /// </summary>
    public class ImageInformation
    {
        private IntPtr handle;
        private PrintType? printType;
        private Size size;
        private int resolution;

        /// <summary>
        /// A negative standardType means no print type was given and maps to null; any value of
        /// zero or more is cast straight to PrintType without checking that it is defined.
        /// </summary>
        internal ImageInformation(IntPtr handle, Size size, int resolution, int standardType)
        {
            this.handle = handle;
            // For example, -1 gives null and 2 gives (PrintType)2.
            this.printType = standardType < 0 ? null : (PrintType?)standardType;
            this.size = size;
            this.resolution = resolution;
        }

        /// <summary>
        /// Returns the hashcode for the underlying image handle.
        /// </summary>
        public override int GetHashCode()
        {
            // Hashing and equality both use only the handle, so two instances with the same handle
            // count as equal even if their size, resolution or print type differ.
            return handle.GetHashCode();
        }

        /// <summary>
        /// Indicates whether this instance is equal to the specified object.
        /// </summary>
        public override bool Equals(object obj)
        {
            ImageInformation imageInfo = obj as ImageInformation;
            // The handle is compared, not the contents, so this tells whether both refer to the
            // same native buffer.
            return imageInfo != null && imageInfo.handle == handle;
        }

        /// <summary>
        /// Gets the underlying image buffer handle.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                return handle;
            }
        }

        /// <summary>
        /// Gets the print or slap type, if specified during acquire. This value will be null 
        /// for a rolled acquire. 
        /// </summary>
        public PrintType? PrintType
        {
            get
            {
                return printType;
            }
        }

        /// <summary>
        /// Gets the resolution. 
        /// </summary>
        public int Resolution
        {
            get
            {
                return resolution;
            }
        }

        /// <summary>
        /// Gets the image size.
        /// </summary>
        public Size Size
        {
            get
            {
                return size;
            }
        }
    }
}
