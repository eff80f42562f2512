using System;
using System.Drawing;

namespace Norrorel.LiveScan
{
    /// <summary>
    /// Provides data for the FrameAvailable event: one live frame. As with CaptureEndEventArgs,
    /// the Image is built from the native bitmap handle on first access and disposed with this
    /// object unless DisposeImage is cleared.
    /// </summary>
    public class FrameAvailableEventArgs : EventArgs, IDisposable
    {
        private Image image = null;
        private IntPtr bitmapHandle;
        private Size imageSize;
        private int resolution;
        private object imageLock = new object();
        private bool disposeImage = true;

        internal FrameAvailableEventArgs(IntPtr bitmapHandle, Size imageSize, int resolution)
        {
            this.bitmapHandle = bitmapHandle;
            this.imageSize = imageSize;
            this.resolution = resolution;
        }

        public void Dispose()
        {
            if (this.disposeImage)
            {
                lock (imageLock)
                {
                    if (this.image != null)
                    {
                        image.Dispose();
                        image = null;
                    }
                }
            }
        }

        /// <summary>
        /// Flag whether or not to dispose of the frame image with this object.
        /// </summary>
        public bool DisposeImage
        {
            get { return disposeImage; }
            set { disposeImage = value; }
        }

        /// <summary>
        /// The frame.
        /// </summary>
        public Image Image
        {
            get
            {
                lock (imageLock)
                {
                    if (image == null)
                    {
                        image = Image.FromHbitmap(bitmapHandle);
                    }
                }

                return image;
            }
        }

        /// <summary>
        /// Size of the frame.
        /// </summary>
        public Size ImageSize { get { return imageSize; } }
        /// <summary>
        /// Resolution (in pixels per inch) of the frame.
        /// </summary>
        public int Resolution { get { return resolution; } }
    }
}
