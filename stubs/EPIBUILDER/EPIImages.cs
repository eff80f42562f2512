// Stand-in for EPI Builder's image, finger-information and fingerprint-engine types (part of the
// EPIBUILDER type library stand-in). The image holder and the information objects do the real
// work; the fingerprint engine is a plain stand-in that scores an image by its contrast.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using EPIWinAPI;

namespace EPIBUILDER
{
    #region Image holder

    public interface IGAImage
    {
        void SetImageData(int hMem, int size, int format, int flags);
        void WriteToMem(out int pMem, out int size, int format, int bitDepth, int quality, int flags, int compress);
        void GetSize(out int width, out int height);
        void GetBitDepth(out int bitDepth);
        void LoadFromFile(string stFile);
    }
    public interface GAImage : IGAImage { }

    /// <summary>Holds one image; global-memory handles go through kernel32 (stubs/winapi.c).</summary>
    public class GAImageClass : GAImage
    {
        internal Bitmap Bitmap { get; set; }

        /// <summary>Takes an encoded image (BMP) in a global-memory block, and owns the block.</summary>
        public void SetImageData(int hMem, int size, int format, int flags)
        {
            byte[] data = new byte[size];
            Marshal.Copy(DLLKernel32.GlobalLock(new IntPtr(hMem)), data, 0, size);
            DLLKernel32.GlobalUnlock(new IntPtr(hMem));
            DLLKernel32.GlobalFree(new IntPtr(hMem));
            using (MemoryStream ms = new MemoryStream(data))
            using (Image image = Image.FromStream(ms))
            {
                Bitmap = new Bitmap(image);
            }
        }

        /// <summary>Writes the image as BMP at the asked bit depth (24 or 32) into a new block.</summary>
        public void WriteToMem(out int pMem, out int size, int format, int bitDepth, int quality, int flags, int compress)
        {
            using (Bitmap copy = new Bitmap(Bitmap.Width, Bitmap.Height, bitDepth == 24 ? PixelFormat.Format24bppRgb : PixelFormat.Format32bppArgb))
            using (MemoryStream ms = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(copy))
                {
                    g.DrawImageUnscaled(Bitmap, 0, 0);
                }
                copy.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                byte[] data = ms.ToArray();
                IntPtr h = DLLKernel32.GlobalAlloc(0, new UIntPtr((uint)data.Length));
                Marshal.Copy(data, 0, DLLKernel32.GlobalLock(h), data.Length);
                DLLKernel32.GlobalUnlock(h);
                pMem = h.ToInt32();
                size = data.Length;
            }
        }

        public void GetSize(out int width, out int height)
        {
            width = Bitmap.Width;
            height = Bitmap.Height;
        }

        public void GetBitDepth(out int bitDepth)
        {
            bitDepth = Image.GetPixelFormatSize(Bitmap.PixelFormat) == 24 ? 24 : 32;
        }

        public void LoadFromFile(string stFile)
        {
            using (Image image = Image.FromFile(stFile))
            {
                Bitmap = new Bitmap(image);
            }
        }
    }

    #endregion

    #region Finger and image information

    public interface IEPIFingerInfo
    {
        int get_FingerStatus(EPIFinger finger);
        void set_FingerStatus(EPIFinger finger, int status);
    }
    public interface EPIFingerInfo : IEPIFingerInfo { }
    /// <summary>A status per finger; 0 (present) unless set.</summary>
    public class EPIFingerInfoClass : EPIFingerInfo
    {
        private readonly Dictionary<EPIFinger, int> status = new Dictionary<EPIFinger, int>();

        public int get_FingerStatus(EPIFinger finger)
        {
            int value;
            return status.TryGetValue(finger, out value) ? value : 0;
        }

        public void set_FingerStatus(EPIFinger finger, int value)
        {
            status[finger] = value;
        }
    }

    public interface IEPIFingerSubImageInfo
    {
        EPIFinger Finger { get; set; }
        int quality { get; set; }
        EPIFingerPattern Pattern { get; set; }
        double PatternConfidence { get; set; }
        int NumMinutiae { get; set; }
        void SetBoundingRect(int left, int top, int right, int bottom);
    }
    public interface EPIFingerSubImageInfo : IEPIFingerSubImageInfo { }
    public class EPIFingerSubImageInfoClass : EPIFingerSubImageInfo
    {
        public EPIFinger Finger { get; set; }
        public int quality { get; set; }
        public EPIFingerPattern Pattern { get; set; }
        public double PatternConfidence { get; set; }
        public int NumMinutiae { get; set; }
        public Rectangle BoundingRect { get; private set; }

        public void SetBoundingRect(int left, int top, int right, int bottom)
        {
            BoundingRect = Rectangle.FromLTRB(left, top, right, bottom);
        }
    }

    public interface IEPIFingerImageInfo
    {
        EPIFingerImageType ImageType { get; set; }
        EPIImageStatus ImageStatus { get; set; }
        EPIImageInfo ExtraInfo { get; set; }
        int CaptureAttempts { get; set; }
        DateTime CaptureStart { get; set; }
        object CaptureEnd { get; set; }
        int Resolution { get; set; }
        int quality { get; set; }
        int SequenceCheck { get; set; }
        int DuplicateCheck { get; set; }
        EPIFingerInfo FingerInfo { get; set; }
        IGAFieldSet SubImages { get; }
        void AddSubImageInfo(EPIFinger finger);
    }
    public interface EPIFingerImageInfo : IEPIFingerImageInfo, IGAFieldSet { }

    /// <summary>An image's information; as a field set it lists its values by name.</summary>
    public class EPIFingerImageInfoClass : EPIFingerImageInfo
    {
        private readonly GAFieldClass subImages = new GAFieldClass();

        public EPIFingerImageType ImageType { get; set; }
        public EPIImageStatus ImageStatus { get; set; }
        public EPIImageInfo ExtraInfo { get; set; }
        public int CaptureAttempts { get; set; }
        public DateTime CaptureStart { get; set; }
        public object CaptureEnd { get; set; }
        public int Resolution { get; set; }
        public int quality { get; set; }
        public int SequenceCheck { get; set; }
        public int DuplicateCheck { get; set; }
        public EPIFingerInfo FingerInfo { get; set; }
        public IGAFieldSet SubImages { get { return subImages; } }

        public void AddSubImageInfo(EPIFinger finger)
        {
            subImages.Add(finger.ToString(), new EPIFingerSubImageInfoClass { Finger = finger });
        }

        private object[] Values()
        {
            return new object[] { "ImageType", ImageType, "ImageStatus", ImageStatus, "ExtraInfo", ExtraInfo,
                "CaptureAttempts", CaptureAttempts, "CaptureStart", CaptureStart, "CaptureEnd", CaptureEnd,
                "Resolution", Resolution, "Quality", quality, "SequenceCheck", SequenceCheck,
                "DuplicateCheck", DuplicateCheck, "FingerInfo", FingerInfo, "SubImages", subImages };
        }

        public int Count { get { return Values().Length / 2; } }

        public IGAField Item(int index)
        {
            object[] values = Values();
            return new GAFieldClass((string)values[2 * index], values[2 * index + 1]);
        }
    }

    #endregion

    #region Fingerprint engine: plain stand-in

    public interface IEPIFingerprint
    {
        int QualityCheckMethod { get; set; }
        int QualityMin { get; set; }
        int SequenceMatchMin { get; set; }
        int DuplicateMatchMax { get; set; }
        string LastErrorMessage { get; }
        int LastQuality { get; }
        int LastSequenceCheck { get; }
        int LastDuplicateCheck { get; }
        void InitSequence(int ppi);
        void AddFingerprintImage(int imageType, IGAImage image, bool fCheckQuality, bool fCheckSequence);
        void SetFingerMissing(int finger, int status);
        void GetLastFingerQuality(out int count, out int q1, out int q2, out int q3, out int q4);
        object GetQualityImage(int imageType, int width, int height);
        int get_imageQuality(int imageType);
        void GetImageFingerPattern(int imageType, out int pattern, out double confidence);
        int get_FingerMinutiaeCount(int imageType);
        void GetFingerCropRect(int imageType, out int left, out int top, out int right, out int bottom);
    }
    public interface EPIFingerprint : IEPIFingerprint { }

    /// <summary>
    /// Stand-in for the fingerprint engine. A quality (0-100) is the contrast of the pixels: their
    /// standard deviation of brightness, scaled. A slap's image is cut into one vertical strip per
    /// finger, each scored on its own. The quality picture is the image added for that type, framed.
    /// Pattern, minutiae and crop values are plain.
    /// </summary>
    public class EPIFingerprintClass : EPIFingerprint
    {
        private static readonly Dictionary<int, int[]> subImageTypes = new Dictionary<int, int[]>
        {
            { 12, new[] { 14, 15, 16, 17 } }, { 13, new[] { 18, 19, 20, 21 } },
            { 22, new[] { 14, 15, 16, 17 } }, { 23, new[] { 18, 19, 20, 21 } }, { 30, new[] { 10, 11 } }
        };
        private readonly Dictionary<int, int> qualities = new Dictionary<int, int>();
        private readonly Dictionary<int, Rectangle> crops = new Dictionary<int, Rectangle>();
        private readonly Dictionary<int, Bitmap> images = new Dictionary<int, Bitmap>();
        private readonly Dictionary<int, int> missing = new Dictionary<int, int>();
        private int[] lastFingerQualities = new int[0];

        public int QualityCheckMethod { get; set; }
        public int QualityMin { get; set; }
        public int SequenceMatchMin { get; set; }
        public int DuplicateMatchMax { get; set; }
        public string LastErrorMessage { get; private set; }
        public int LastQuality { get; private set; }
        public int LastSequenceCheck { get; private set; }
        public int LastDuplicateCheck { get; private set; }

        public void InitSequence(int ppi)
        {
            qualities.Clear();
            crops.Clear();
            images.Clear();
            missing.Clear();
        }

        public void SetFingerMissing(int finger, int status)
        {
            missing[finger] = status;
        }

        private static int Contrast(Bitmap bitmap, Rectangle area)
        {
            double sum = 0, sumSquares = 0;
            int n = 0;
            for (int y = area.Top; y < area.Bottom; y += 2)
                for (int x = area.Left; x < area.Right; x += 2, n++)
                {
                    double v = bitmap.GetPixel(x, y).GetBrightness() * 255;
                    sum += v;
                    sumSquares += v * v;
                }
            if (n == 0)
                return 0;
            double sd = Math.Sqrt(Math.Max(0, sumSquares / n - (sum / n) * (sum / n)));
            return (int)Math.Min(100, Math.Round(sd * 100 / 128));
        }

        public void AddFingerprintImage(int imageType, IGAImage image, bool fCheckQuality, bool fCheckSequence)
        {
            Bitmap bitmap = ((GAImageClass)image).Bitmap;
            LastErrorMessage = null;
            LastQuality = Contrast(bitmap, new Rectangle(Point.Empty, bitmap.Size));
            LastSequenceCheck = 100;
            LastDuplicateCheck = 0;
            qualities[imageType] = LastQuality;
            crops[imageType] = new Rectangle(Point.Empty, bitmap.Size);
            images[imageType] = new Bitmap(bitmap);

            int[] subs;
            if (subImageTypes.TryGetValue(imageType, out subs))
            {
                lastFingerQualities = new int[subs.Length];
                int width = bitmap.Width / subs.Length;
                for (int i = 0; i < subs.Length; i++)
                {
                    Rectangle strip = new Rectangle(i * width, 0, width, bitmap.Height);
                    lastFingerQualities[i] = qualities[subs[i]] = Contrast(bitmap, strip);
                    crops[subs[i]] = strip;
                }
            }
            else
            {
                lastFingerQualities = new[] { LastQuality };
            }

            if (fCheckQuality && LastQuality < QualityMin)
            {
                LastErrorMessage = string.Format("Image quality {0} is below {1}.", LastQuality, QualityMin);
                throw new COMException(LastErrorMessage, (int)EPIErrNum.EPI_ERR_FPQUALITY);
            }
        }

        public void GetLastFingerQuality(out int count, out int q1, out int q2, out int q3, out int q4)
        {
            int[] q = lastFingerQualities;
            count = q.Length;
            q1 = count > 0 ? q[0] : 0;
            q2 = count > 1 ? q[1] : 0;
            q3 = count > 2 ? q[2] : 0;
            q4 = count > 3 ? q[3] : 0;
        }

        /// <summary>
        /// The image added for the type at the asked size (white where none was added), opaque, in
        /// a green frame for a good last image, red otherwise.
        /// </summary>
        public object GetQualityImage(int imageType, int width, int height)
        {
            Bitmap picture = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            Bitmap image;
            using (Graphics g = Graphics.FromImage(picture))
            using (Pen pen = new Pen(LastQuality >= QualityMin ? Color.Green : Color.Red, 4))
            {
                g.Clear(Color.White);
                if (images.TryGetValue(imageType, out image))
                    g.DrawImage(image, 0, 0, width, height);
                g.DrawRectangle(pen, 2, 2, width - 4, height - 4);
            }
            return new GAImageClass { Bitmap = picture };
        }

        public int get_imageQuality(int imageType)
        {
            int q;
            return qualities.TryGetValue(imageType, out q) ? q : -1;
        }

        public void GetImageFingerPattern(int imageType, out int pattern, out double confidence)
        {
            pattern = (int)EPIFingerPattern.epifpUnknown;
            confidence = 0;
        }

        public int get_FingerMinutiaeCount(int imageType)
        {
            return 0;
        }

        public void GetFingerCropRect(int imageType, out int left, out int top, out int right, out int bottom)
        {
            Rectangle r;
            crops.TryGetValue(imageType, out r);
            left = r.Left;
            top = r.Top;
            right = r.Right;
            bottom = r.Bottom;
        }
    }

    #endregion
}
