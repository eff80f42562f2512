using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using EPIBUILDER;
using EPIWinAPI;

namespace EPIUtils
{
    #region ImageUtils class

    /// <summary>
    /// Commonly used image utility functions.
    /// </summary>
    internal static class ImageUtils
    {
        #region Conversion functions -- GAImage / Image / RAW RGB

        /// <summary>
        /// Convert a System.Drawing.Image to a GAImage.
        /// </summary>
        /// <param name="image">Image to convert</param>
        /// <returns></returns>
        public static GAImage ConvertImageToGAImage(Image image)
        {
            // Kept outside the try so the finally block can close the stream even if Save throws.
            MemoryStream ms = null;
            GAImage gaimage = null;
            try
            {
                ms = new MemoryStream();
                // Goes through an in-memory BMP because LoadGAImageFromMemory takes encoded bytes
                // plus a format tag, not a Bitmap.
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                gaimage = ImageUtils.LoadGAImageFromMemory(ms.ToArray(), EPIBUILDER.ImageFormat.BMP);
            }
            finally
            {
                if (ms != null) { ms.Close(); }
            }
            return gaimage;
        }

        /// <summary>
        /// Convert a GAImage to a System.Drawing.Image.
        /// </summary>
        /// <param name="gaimage">GAImage to convert</param>
        /// <returns></returns>
        public static Image ConvertGAImageToImage(IGAImage gaimage)
        {
            // The finally block unlocks while pLocked is non-zero and frees while hMem is non-zero.
            MemoryStream ms = null;
            byte[] data = null;
            IntPtr hMem = new IntPtr(0);
            IntPtr pLocked = new IntPtr(0);
            Image image = null;
            try
            {
                int size;
                int pMem;
                int bitDepth;

                gaimage.GetBitDepth(out bitDepth);
                // Asks for BMP output at the image's own bit depth so Image.FromStream can decode
                // it. The library returns a global memory handle in pMem and its byte count in
                // size.
                gaimage.WriteToMem(out pMem, out size, (int)EPIBUILDER.ImageFormat.BMP, bitDepth, 0, 0, 1);
                // A zero handle means nothing was written, so the method returns null.
                if (pMem != 0)
                {
                    hMem = new IntPtr(pMem); // Global handle of the image's block of memory.
                    data = new byte[size]; // Byte array to move the image in to, in managed heap.
                    pLocked = DLLKernel32.GlobalLock(hMem); // Unmanaged pointer to locked unmanaged pointer.
                    Marshal.Copy(pLocked, data, 0, size); // Copy unmanaged memory to managed array.
                    DLLKernel32.GlobalUnlock(hMem); // Unlock the image's block of memory.
                    // The block is already unlocked, so clearing pLocked keeps the finally block
                    // from unlocking it a second time.
                    pLocked = new IntPtr(0);
                    // The stream is left open. GDI+ needs the source stream for as long as the
                    // Image lives.
                    ms = new MemoryStream(data);
                    image = Image.FromStream(ms);
                }
            }
            finally
            {
                if (pLocked != IntPtr.Zero) { DLLKernel32.GlobalUnlock(hMem); }
                // The handle from WriteToMem is always freed here, on both the success path and
                // the exception path.
                if (hMem != IntPtr.Zero) { DLLKernel32.GlobalFree(hMem); }
            }
            return image;
        }

        /// <summary>
        /// Load a GAImage from memory.
        /// </summary>
        /// <param name="rgbImage"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public static GAImage LoadGAImageFromMemory(
            byte[] rgbImage,
            EPIBUILDER.ImageFormat format)
        {
            // hMem and pLocked are each set back to zero once they no longer need releasing.
            IntPtr hMem = new IntPtr(0);
            IntPtr pLocked = new IntPtr(0);
            GAImage gaimage = null;
            try
            {
                int size = rgbImage.Length;
                // Flag 0x0000 asks for fixed memory. The bytes are copied in while the block is
                // locked and unlocked straight afterwards.
                hMem = DLLKernel32.GlobalAlloc(0x0000, new UIntPtr((uint)size));
                pLocked = DLLKernel32.GlobalLock(hMem);
                Marshal.Copy(rgbImage, 0, pLocked, size);
                DLLKernel32.GlobalUnlock(hMem);

                // This is like an EPI object, using the underlying image technology.
                pLocked = new IntPtr(0);
                gaimage = new GAImageClass();
                // SetImageData receives the handle rather than a pointer. After this call the
                // GAImage owns the block.
                gaimage.SetImageData((int)hMem, size, (int)format, 0);
                // Clearing hMem stops the finally block from freeing memory the GAImage now owns.
                // If an earlier step throws, the block is freed there instead.
                hMem = new IntPtr(0);
            }
            finally
            {
                if (pLocked != IntPtr.Zero) { DLLKernel32.GlobalUnlock(hMem); }
                if (hMem != IntPtr.Zero) { DLLKernel32.GlobalFree(hMem); }
            }
            return gaimage;
        }

        /// <summary>
        /// Convert a raw RGB image to a System.Drawing.Image.
        /// </summary>
        /// <param name="rgbImage">Raw RGB image</param>
        /// <param name="width">Width in pixels, must be a multiple of 4.</param>
        /// <param name="height">Height in pixels</param>
        /// <returns>System.Drawing.Image object.</returns>
        public static Image ConvertRawRGBToImage(byte[] rgbImage, int width, int height)
        {
            // A width that is a multiple of 4 makes each 24-bit row exactly width*3 bytes with no
            // stride padding. A single flat copy then lines up with Scan0; for example, width 8
            // gives a 24-byte row.
            if ((width & 0x03) != 0)
                throw new ArgumentException();

            Bitmap image = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            Rectangle rect = new Rectangle(0, 0, image.Width, image.Height);
            BitmapData map = image.LockBits(rect, ImageLockMode.WriteOnly, image.PixelFormat);
            // The copy length comes from the input array, so rgbImage is expected to hold exactly
            // width*height*3 bytes.
            Marshal.Copy(rgbImage, 0, map.Scan0, rgbImage.Length);
            image.UnlockBits(map);
            return image;
        }

        #endregion

        #region Size computation functions

        /// <summary>
        /// Shrink a size's dimensions so that the aspect ratio is no larger than
        /// the aspect ratio of sizeRatio.
        /// </summary>
        /// <param name="size">The size to shrink.</param>
        /// <param name="sizeRatio">The target aspect ratio to shrink to.</param>
        /// <returns>size with the shrunk aspect ratio.</returns>
        /// <remarks>
        /// This takes a rectangle (size) and makes it smaller in a specified
        /// dimension to have an aspect ratio no larger than sizeRatio.
        /// </remarks>
        public static Size ShrinkAspectRatio(Size size, Size sizeRatio)
        {
            // A zero ratio component has no defined aspect, so the size is returned unchanged.
            if ((sizeRatio.Width == 0) || (sizeRatio.Height == 0))
            {
                return size;
            }

            bool neg_width;
            // Signs are stripped here and restored at the end, so the ratio arithmetic only ever
            // sees non-negative dimensions.
            if (size.Width < 0)
            {
                neg_width = true;
                size.Width = -size.Width;
            }
            else
            {
                neg_width = false;
            }

            bool neg_height;
            if (size.Height < 0)
            {
                neg_height = true;
                size.Height = -size.Height;
            }
            else
            {
                neg_height = false;
            }

            // I want to cut off size.Width or size.Height, depending on sizeRatio

            // In ratio = size.Width / size.Height and asp = sizeRatio.Width / sizeRatio.Height,
            // if ratio < asp, I'm too tall and narrow; crop off the height.
            if (sizeRatio.Width * size.Height > size.Width * sizeRatio.Height)
            {
                // heightNew = heightOld * ratio / aspect, heightNew = heightOld * width / heightOld * height / aspect
                size.Height = MulDiv(size.Width, sizeRatio.Height, sizeRatio.Width);
            }
            else
            {
                // widthNew = heightNew * aspect = heightNew * width / height
                size.Width = sizeRatio.Width * size.Height / sizeRatio.Height;
            }

            if (neg_width)
            {
                size.Width = -size.Width;
            }
            if (neg_height)
            {
                size.Height = -size.Height;
            }
            return size;
        }

        /// <summary>
        /// Grow size to be at least as big as sizeRatio and have it's aspect
        /// ratio be that of sizeRatio.
        /// </summary>
        /// <param name="size">Size to grow.</param>
        /// <param name="sizeRatio">Size specifying a desired aspect ratio.</param>
        /// <returns>Size grown to new aspect ratio.</returns>
        public static Size GrowAspectRatio(Size size, Size sizeRatio)
        {
            // A zero ratio component has no defined aspect, so the size is returned unchanged.
            if ((sizeRatio.Width == 0) || (sizeRatio.Height == 0))
            {
                return size;
            }

            // Grow size to have a bigger aspect ratio than sizeRatio.
            // If size.height is the variable, then size.height' = size.width * ratioRatio.height / sizeRatio.width.
            // While if size.width is the variable, then size.width' = sizeRatio.width * size.height / sizeRatio.height
            // Since we only can grow a zero dimension in this way, we grow that dimension.
            // However, if neither dimension is currently zero, then grow the one that is smaller for least distortion.
            if (((long)sizeRatio.Width * (long)size.Height) < ((long)size.Width * (long)sizeRatio.Height))
            {
                size.Height = MulDiv(size.Width, sizeRatio.Height, sizeRatio.Width);
            }
            else
            {
                // Example: size 30x60 with ratio 4x3 gives width MulDiv(4,60,3) = 80, so the
                // result is 80x60.
                size.Width = MulDiv(sizeRatio.Width, size.Height, sizeRatio.Height);
            }

            return size;
        }

        /// <summary>
        /// Multiply and round the number.
        /// 
        /// Computes (int) Math.Round(((double) number * (double) numerator) / (double) denominator), but 
        /// the 'round' has some quirks in that it rounds even .5 numbers out (1.5 gets rounded to 2).  
        /// This function first multiplies (by 1.0) top and bottom, then rounds the bottom
        /// to get the correct result.
        /// </summary>
        /// <param name="number"></param>
        /// <param name="numerator"></param>
        /// <param name="denominator"></param>
        /// <returns></returns>
        public static int MulDiv(int number, int numerator, int denominator)
        {
            // Adding 0.5 and then truncating rounds halves up for non-negative results. For
            // example, 3*1/2 = 1.5 gives 2.
            return (int)((((double)number * (double)numerator) / (double)denominator) + 0.5);
        }

        #endregion
    }

    #endregion
}
