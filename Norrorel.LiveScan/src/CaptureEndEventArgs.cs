using System;
using System.Drawing;

namespace Norrorel.LiveScan
{
    /// <summary>
    /// Provides data for the CaptureEnd LiveScanManager event.
    /// </summary>
    public class CaptureEndEventArgs : EventArgs, IDisposable
    {
        // Variables for storing parameters from unmanaged Live-Scan functions.
        private Image image = null;
        /// <summary>
        /// Only the Image built from this handle is disposed by this class. Neither bitmapHandle
        /// nor rawData is released here.
        /// </summary>
        private IntPtr bitmapHandle;
        private IntPtr rawData;
        private SchemaState schemaState;
        private TimeSpan schemaResetDelay;
        private Size imageSize;
        private int resolution;
        // Thread synchronization lock object.
        private object imageLock = new object();
        // Flag for whether or not to dispose of image in Dispose.
        private bool disposeImage;

        /// <summary>
        /// Normal constructor.
        /// </summary>
        /// <param name="bitmapHandle">Handle to the captured image.</param>
        /// <param name="rawData">Pointer to raw image data.</param>
        /// <param name="schemaState">State of schema used during capture.</param>
        /// <param name="schemaResetDelay">Return value for the schema reset delay.</param>
        /// <param name="imageSize">Size of the captured image.</param>
        /// <param name="resolution">The image resolution, in pixels per inch.</param>
        internal CaptureEndEventArgs(IntPtr bitmapHandle, IntPtr rawData, SchemaState schemaState, TimeSpan schemaResetDelay,
            Size imageSize, int resolution)
        {
            this.bitmapHandle = bitmapHandle;
            this.rawData = rawData;
            this.schemaState = schemaState;
            this.schemaResetDelay = schemaResetDelay;
            this.imageSize = imageSize;
            this.resolution = resolution;
            // Defaults to true, so Dispose releases the Image unless a handler clears DisposeImage
            // to keep it.
            this.disposeImage = true;
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~CaptureEndEventArgs()
        {
            // Passes false, so the finalizer leaves the Image alone. Only an explicit Dispose call
            // releases it here.
            Dispose(false);
        }
        /// <summary>
        /// Releases resources used by this instance.
        /// This method is part of the IDisposable implementation.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // With DisposeImage false, the Image is not disposed here and stays usable after
                // this object is disposed.
                if (this.disposeImage)
                {
                    // Shares imageLock with the Image getter so disposal never overlaps creation
                    // of the Image.
                    lock (imageLock)
                    {
                        if (this.image != null)
                        {
                            image.Dispose();
                            // Clearing the field makes a repeated Dispose a no-op. A later read of
                            // Image would build a new Image from the same handle.
                            image = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Flag whether or not to dispose of the captured image.
        /// If the image is not disposed of here, it will still be
        /// disposed of when the containing structure is garbage collected and
        /// its finalizer called, however there may be a delay before then.
        /// Therefore setting this to false allows immediate use of the captured
        /// image which will be consequently later disposed of by the containing
        /// structure.
        /// </summary>
        public bool DisposeImage
        {
            get { return disposeImage; }
            set { disposeImage = value; }
        }
        /// <summary>
        /// Height of the captured image. The value of this property is the same as the
        /// Height of the Image provided by the Image property of this class.
        /// </summary>
        [Obsolete("Use ImageSize.Height instead.")]
        public int Height { get { return imageSize.Height; } }
        /// <summary>
        /// Captured image.
        /// </summary>
        public Image Image
        {
            get
            {
                // The lock makes concurrent first reads create a single Image rather than one per
                // caller.
                lock (imageLock)
                {
                    if (image == null)
                    {
                        // Created lazily on first access, so handlers that only use RawData or
                        // ImageSize never build an Image.
                        image = Image.FromHbitmap(bitmapHandle);
                    }
                }

                return image;
            }
        }
        /// <summary>
        /// Size of the captured image. The value of this property is the same as the
        /// Size of the Image provided by the Image property of this class.
        /// </summary>
        public Size ImageSize { get { return imageSize; } }
        /// <summary>
        /// Resolution (in pixels per inch) of the captured image. The value of this property is the same
        /// as the horizontal resolution and vertical resolution of the Image
        /// provided by the Image property of this class.
        /// </summary>
        public int Resolution { get { return resolution; } }
        /// <summary>
        /// Raw fingerprint image data.
        /// </summary>
        public IntPtr RawData { get { return rawData; } }
        /// <summary>
        /// Getter or setter for the schema reset delay. The schema
        /// reset delay is the amount of time that must pass before an automatic schema detection algorithm
        /// is turned on again.
        /// </summary>
        public TimeSpan SchemaResetDelay { get { return schemaResetDelay; } set { schemaResetDelay = value; } }
        /// <summary>
        /// Getter or setter for the state of the capture schema, for devices that
        /// support an automatic schema feature. This can be used to turn on or off
        /// the automatic schema detection algorithm as fingerprints are scanned.
        /// </summary>
        public SchemaState SchemaState { get { return schemaState; } set { schemaState = value; } }
        /// <summary>
        /// Width of the captured image. The value of this property is the same as
        /// Width of the Image provided by the Image property of this class.
        /// </summary>
        [Obsolete("Use ImageSize.Width instead.")]
        public int Width { get { return imageSize.Width; } }
    }
}
