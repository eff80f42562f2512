using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;
using EPIBUILDER;
using EPIUtils;
using System.Windows.Forms;
using System.Drawing;

namespace CalveRio.EPIBuilder.Livescan
{
    /// <summary>
    /// Holds the images captured for one set. Entries are added in capture order, including empty
    /// placeholders for skipped types, and all share one finger-status object.
    /// </summary>
    public class FingerprintImages
    {
        private List<FingerprintImage> m_images;
        IEPIFingerInfo m_fingerInfo;
        IEPIFingerprint m_epiFingerprint;
        /// <summary>
        /// This is a struct enumerator. It is kept in a field and passed by ref so that advancing
        /// it persists between GetNextImageType calls.
        /// </summary>
        List<EPIFingerImageType>.Enumerator m_enumImageTypes;
        LivescanSettings m_settings;

        public int ErrorCode { get; private set; }
        public string ErrorText1 { get; private set; }
        public string ErrorText2 { get; private set; }
        public int[] FingerQualities { get; private set; }
        private EPIDebugLog Log { get; set; }

        public int Count
        {
            get
            {
                return m_images.Count;
            }
        }

        public FingerprintImages(LivescanSettings settings)
        {
            this.Log = new EPIDebugLog("EPICaptureTraceLog");
            // Leaves the image list and finger info null. StartImageSet must run before any method
            // that adds images or reads finger status.
            DeleteImages();
            this.m_epiFingerprint = null;
            this.ErrorCode = 0;
            this.ErrorText1 = null;
            this.ErrorText2 = null;
            this.FingerQualities = null;
            this.m_settings = settings;
        }

        /// <summary>
        /// Delete all captured images.
        /// </summary>
        public void DeleteImages()
        {
            this.m_images = null;
            this.m_fingerInfo = null;
        }

        /// <summary>
        /// Called to start a set of captured images for a device.
        /// This figures out which images will be captured, and
        /// it sets up the fingerprint engine for captures, if
        /// quality checking is enabled.
        /// </summary>
        /// <param name="ppi"></param>
        /// <returns>Returns true if set is started, false if cancelled.</returns>
        public Boolean StartImageSet(int ppi)
        {
            Log.Write("FingerprintImages: StartImageSet");

            // Delete any stored image.
            this.m_images = new List<FingerprintImage>();
            // A new finger-status object is created for each set, so missing-finger marks do not
            // carry over from a previous set.
            this.m_fingerInfo = new EPIFingerInfoClass();

            // Set up the fingerprint object for quality checking.
            if (m_settings.DoQualityChecking)
            {
                // The engine object is reused across sets. InitSequence below resets it for the
                // new set at the given resolution.
                if (m_epiFingerprint == null)
                {
                    m_epiFingerprint = new EPIFingerprintClass();
                }
                m_epiFingerprint.QualityCheckMethod = (int)m_settings.QualityMethod;
                m_epiFingerprint.InitSequence(ppi);

                // Add old images to sequence checking.
                if (m_settings.OldImages != null)
                {
                    IGAImage image;
                    foreach (EPIFingerImageType imageType in m_settings.OldImages.Keys)
                    {
                        image = m_settings.OldImages[imageType];
                        // Images kept from earlier captures are fed in without quality or sequence
                        // checks, so that later captures are compared against them.
                        m_epiFingerprint.AddFingerprintImage((int)imageType, image, false, false);
                    }
                }
            }

            // Ask about missing fingers
            if (m_settings.PromptMissingFingers)
            {
                // Cancelling the missing-fingers dialog cancels the whole set before any
                // enumerator is created.
                if (!PromptForMissingFingers())
                {
                    return false;
                }
            }

            int status;

            // Set finger status
            if (m_settings.MissingFingers != null)
            {
                // Statuses are applied after the prompt, so values chosen in that dialog land in
                // the finger info and in the engine.
                foreach (EPIFinger finger in m_settings.MissingFingers.Keys)
                {
                    status = m_settings.MissingFingers[finger];
                    SetFingerMissingStatus(finger, status);
                }
            }

            // Create enumerator
            m_enumImageTypes = GetImageTypeEnum();

            return true;
        }

        /// <summary>
        /// Enumerate the device's image types, one at a time.
        /// If the image type has no fingers for it (missing fingers
        /// or some such) then this skips it and does not return
        /// it.  The last image this returns is set as the current image.
        /// </summary>
        /// <returns></returns>
        public List<EPIFingerImageType>.Enumerator GetImageTypeEnum()
        {
            return m_settings.ImageTypeList.GetEnumerator();
        }

        public Boolean GetNextImageType(out EPIFingerImageType imageType)
        {
            // The stored enumerator is advanced here, and skipped types are recorded as empty
            // images so the record keeps every type in the list.
            return GetNextImageType(ref m_enumImageTypes, out imageType, true);
        }

        // I need to do this when computing the number of fingers/images we're capturing.
        public Boolean GetNextImageType(ref List<EPIFingerImageType>.Enumerator enumerator, 
            out EPIFingerImageType imageType, Boolean fStoreSkippedImages)
        {
            Log.Write("FingerprintImages: GetNextImageType");

            // Out placeholder for the case where the list runs out and false is returned.
            imageType = (EPIFingerImageType)(-1);

            while (true)
            {
                if (!enumerator.MoveNext())
                {
                    return false;
                }

                imageType = enumerator.Current;

                // If this image type really captures no fingers, skip it.
                ImageTypeInfo imageInfo = ImageTypes.Info(imageType);
                // Types without fingers are never skipped. Only finger types whose fingers are all
                // marked missing are passed over.
                if (imageInfo.HasFingers && (NumFingersForImage(imageType) == 0))
                {
                    if (fStoreSkippedImages)
                    {
                        AddEmptyImage(imageType, 0);
                    }
                    continue;
                }

                // Stop skipping
                return true;
            }
        }

        /// <summary>
        /// Counts over a fresh enumerator without storing skips, so reading this property neither
        /// advances the capture sequence nor adds images.
        /// </summary>
        public Boolean IsCapturingSeveralFingers
        {
            get
            {
                int numFingers = 0;
                EPIFingerImageType imageType;
                List<EPIFingerImageType>.Enumerator enumerator = this.GetImageTypeEnum();
                while (this.GetNextImageType(ref enumerator, out imageType, false))
                {
                    EPIFinger[] fingers = ImageTypes.Info(imageType).Fingers;
                    if (fingers != null)
                    {
                        // Counts every finger listed for each non-skipped type, including any
                        // individually marked missing.
                        numFingers += fingers.Length;
                    }
                }
                // There should always be at least 1 since we capture plains for the page_2.
                return (numFingers > 1);
            }
        }

        /// <summary>
        /// Sets or clears the missing status of a finger.
        /// </summary>
        /// <param name="finger"></param>
        /// <param name="status"></param>
        public void SetFingerMissingStatus(EPIFinger finger, int status)
        {
            // Mark it as missing in the EPIBUILDER record.
            m_fingerInfo.set_FingerStatus(finger, status);

            // Mark it in quality checking.
            if (m_settings.DoQualityChecking &&
                (finger < EPIFinger.EPI_OTHER_LEFT_INDEX))
            {
                // Only fingers below EPI_OTHER_LEFT_INDEX are passed to the engine. The settings
                // decide whether this status counts as truly missing.
                Boolean fMissingReal = m_settings.IsMissingStatus(finger, status);
                m_epiFingerprint.SetFingerMissing((int)finger, 
                    (fMissingReal ? EPILibrary.EPI_FING_MISSING_ONCARD : EPILibrary.EPI_FING_PRESENT));
            }
        }

        /// <summary>
        /// Prompts for missing fingers, even if we won't capture them.
        /// We find out if we'll capture several fingers in the image first.
        /// Shared/Dll/CaptureImages->PromptForMissingFingers()
        /// </summary>
        private Boolean PromptForMissingFingers()
        {
            // With one finger or fewer there is nothing to ask about, so the method proceeds as if
            // the dialog had been accepted.
            if (!this.IsCapturingSeveralFingers)
            {
                return true;
            }

            MissingFingersForm f = new MissingFingersForm(m_settings);
            DialogResult r = f.ShowDialog();
            f.Dispose();
            if (r != DialogResult.OK)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Counts the fingers of an image that are not marked as missing.
        /// </summary>
        /// <param name="imageType"></param>
        /// <returns></returns>
        public int NumFingersForImage(EPIFingerImageType imageType)
        {
            // Needs m_fingerInfo, so this is only valid after StartImageSet.
            int numFingers = 0;
            EPIFinger[] fingers = ImageTypes.Info(imageType).Fingers;
            if (fingers != null)
            {
                int status;
                foreach (EPIFinger finger in fingers)
                {
                    status = m_fingerInfo.get_FingerStatus(finger);
                    if (!m_settings.IsMissingStatus(finger, status))
                    {
                        numFingers++;
                    }
                }
            }
            return numFingers;
        }

        /// <summary>
        /// Process a fingerprint image.  This checks the quality, and
        /// prompts the user to accept or reject the image.
        /// </summary>
        /// <param name="image"></param>
        /// <returns>Returns true to accept the image, false to reject.</returns>
        public Boolean CheckImageQuality(FingerprintImage image, int iAttempt)
        {
            Log.Write("FingerprintImages: CheckImageQuality");

            ImageTypeInfo typeInfo = ImageTypes.Info(image.ImageType);
            Boolean fAccept = false;

            // Quality checking is disabled.
            if (m_epiFingerprint == null)
            {
                Log.Write("FingerprintImages: CheckImageQuality: (disabled)");
                fAccept = true;
            }
            // Quality checking is enabled, but this image could not be checked.
            else if (!typeInfo.CanSequenceCheck)
            {
                Log.Write("FingerprintImages: CheckImageQuality: Not this image type");
                fAccept = true;
            }
            else
            {
                // Thresholds can vary with the attempt number, so a retry may be judged by
                // different limits.
                QualityThreshold thresh = m_settings.GetQualityThreshold(iAttempt);

                // Set fingerprint engine's QC thresholds.
                this.m_epiFingerprint.QualityMin = thresh.MinQuality;
                this.m_epiFingerprint.SequenceMatchMin = thresh.MinSeqMatch;
                this.m_epiFingerprint.DuplicateMatchMax = thresh.MaxDupMatch;

                // Clear out old error messages.
                this.ErrorCode = 0;
                this.ErrorText1 = null;
                this.ErrorText2 = null;
                this.FingerQualities = null;

                // Check quality of this image.
                EPIImageInfo extraInfo = EPIImageInfo.EPI_INFO_NONE;
                try
                {
                    // Any rejection by quality, sequence, duplicate or enroll checks arrives as an
                    // exception. Only a clean return leaves fAccept set to true.
                    this.m_epiFingerprint.AddFingerprintImage((int)image.ImageType,
                        image.Image, true, true);
                    fAccept = true;
                    Log.Write("FingerprintImages: CheckImageQuality: AddFingerprintImage: OK");
                }
                catch (COMException ex) // m_epiFingerprint.AddFingerprintImage
                {
                    this.ErrorCode = ex.ErrorCode;
                    Log.Write("FingerprintImages: CheckImageQuality: AddFingerprintImage: ERROR: 0x{0:X}", ErrorCode);
                    EPIErrNum ec = (EPIErrNum)ErrorCode;
                    switch (ec)
                    {
                        case EPIErrNum.EPI_ERR_FPQUALITY:
                        {
                            extraInfo = EPIImageInfo.EPI_INFO_LOWQUALITY;
                            ErrorText1 = LivescanRes.ErrEFPImageQuality;
                            break;
                        }
                        case EPIErrNum.EPI_ERR_FPSEQUENCECHECK:
                        {
                            extraInfo = EPIImageInfo.EPI_INFO_SEQUENCEERROR;
                            ErrorText1 = LivescanRes.ErrEFPSequenceCheck;
                            break;
                        }
                        case EPIErrNum.EPI_ERR_FPDUPLICATECHECK:
                        {
                            // A duplicate is stored with the same extra info as a sequence error,
                            // so PromptAcceptImage shows the sequence text for both.
                            extraInfo = EPIImageInfo.EPI_INFO_SEQUENCEERROR;
                            ErrorText1 = LivescanRes.ErrEFPDuplicate;
                            break;
                        }
                        case EPIErrNum.EPI_ERR_FPFAILEDENROLL:
                        {
                            extraInfo = EPIImageInfo.EPI_INFO_FAILEDENROLL;
                            ErrorText1 = LivescanRes.ErrEFPFailedEnroll;
                            break;
                        }
                        default:
                        {
                            ErrorText1 = LivescanRes.ErrEFPGeneral;
                            break;
                        }
                    }
                    // ErrorText1 holds the localized category and ErrorText2 the exception detail.
                    ErrorText2 = ex.Message;
                }
                catch (Exception ex) // m_epiFingerprint.AddFingerprintImage
                {
                    ErrorText1 = LivescanRes.ErrEFPGeneral;
                    ErrorText2 = ex.Message;
                }

                // If the fingerprint DLL raised an error, get that.
                // It hides this string in a regular function call, since
                // error functions are for a thrown COMException.
                string error1_from_fingerprint_dll = m_epiFingerprint.LastErrorMessage;
                // When non-empty, the engine's own message replaces the exception text in
                // ErrorText2.
                if (!String.IsNullOrEmpty(error1_from_fingerprint_dll))
                {
                    ErrorText2 = error1_from_fingerprint_dll;
                }

                // In any case, there's feedback.
                image.Info.ImageStatus = fAccept ? EPIImageStatus.EPI_IMG_FEEDBACK_ACCEPT : EPIImageStatus.EPI_IMG_FEEDBACK_REJECT;
                image.Info.ExtraInfo = extraInfo;

                image.Info.quality = this.m_epiFingerprint.LastQuality;
                image.Info.SequenceCheck = this.m_epiFingerprint.LastSequenceCheck;
                image.Info.DuplicateCheck = this.m_epiFingerprint.LastDuplicateCheck;

                // Get fingerprint qualities from the last processed image.
                int cQualities;
                int q1, q2, q3, q4;

                m_epiFingerprint.GetLastFingerQuality(out cQualities, out q1, out q2, out q3, out q4);

                // A count of 0 or 1 leaves FingerQualities null, so callers get per-finger values
                // only for multi-finger images.
                if (cQualities > 1)
                {
                    this.FingerQualities = new int[cQualities];
                    this.FingerQualities[0] = q1;
                    this.FingerQualities[1] = q2;
                    if (cQualities > 2) { this.FingerQualities[2] = q3; }
                    if (cQualities > 3) { this.FingerQualities[3] = q4; }

                    // Special case:  The middle 2 R4/L4 fingerprints got reversed.
                    // The hand image is always fine, so we'll swap them here.
                    if (cQualities == 4)
                    {
                        // Reverses the four values so that they are in the opposite order to the
                        // engine's report. Example: [a,b,c,d] becomes [d,c,b,a].
                        if ((image.ImageType == EPIFingerImageType.EPI_PLAIN_RIGHT_4)
                            || (image.ImageType == EPIFingerImageType.Mob_Plain_Right_4))
                        {
                            // Swap reversal (#1 = #4, #2 = #3)
                            q1 = this.FingerQualities[0];
                            this.FingerQualities[0] = this.FingerQualities[3];
                            this.FingerQualities[3] = q1;

                            q1 = this.FingerQualities[1];
                            this.FingerQualities[1] = this.FingerQualities[2];
                            this.FingerQualities[2] = q1;
                        }
                    }
                    // For 2-finger scan, it's backwards
                    else if ((2 == cQualities)
                        && (image.ImageType == EPIFingerImageType.EPI_PLAIN_THUMBS))
                    {
                        int swap = FingerQualities[0];
                        FingerQualities[0] = FingerQualities[1];
                        FingerQualities[1] = swap;
                    }
                }
            } // end bottom-half of image with feedback

            return fAccept;
        }

        /// <summary>
        /// Create an image from the last feedback performed on fpimage.
        /// Feedback is just an image with red/green/yellow x's showing on
        /// top of the image (a transparent overlay).
        /// </summary>
        /// <param name="fpimage"></param>
        /// <returns></returns>
        public Image CreateQualityImage(FingerprintImage fpimage)
        {
            Log.Write("FingerprintImages: CreateQualityImage");

            Image image = null;

            if ((fpimage != null) && (fpimage.Image != null) && (m_epiFingerprint != null))
            {
                // The 400 defaults are overwritten by GetSize. The overlay is requested at the
                // captured image's own dimensions.
                int width = 400, height = 400;
                fpimage.Image.GetSize(out width, out height);
                IGAImage qimage = (IGAImage)m_epiFingerprint.GetQualityImage((int)fpimage.ImageType, width, height);
                image = ImageUtils.ConvertGAImageToImage(qimage);
                Log.Write("FingerprintImages: CheckImageQuality: CreateQualityImage: OK");
            }

            return image;
        }

        /// <summary>
        /// Prompt to see if the user wants to accept a low quality image.
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public Boolean PromptAcceptImage(FingerprintImage image)
        {
            // Accepted images skip the prompt. Any other status asks the operator, with text
            // chosen from ExtraInfo.
            if (image.Info.ImageStatus != EPIImageStatus.EPI_IMG_FEEDBACK_ACCEPT)
            {
                string strextra;
                switch (image.Info.ExtraInfo)
                {
                    case EPIImageInfo.EPI_INFO_SEQUENCEERROR:
                        {
                            // These are resource key names, looked up in the current culture on
                            // the next line.
                            strextra = "ErrEFPSequenceCheck";
                            break;
                        }
                    case EPIImageInfo.EPI_INFO_FAILEDENROLL:
                        {
                            strextra = "ErrEFPFailedEnroll";
                            break;
                        }
                    default:
                        {
                            strextra = "ErrEFPImageQuality";
                            break;
                        }
                }
                string promptAccept = String.Format(LivescanRes.PromptAcceptImage, LivescanRes.ResourceManager.GetString(strextra, LivescanRes.Culture));
                DialogResult ret = MessageBox.Show(promptAccept, LivescanRes.CaptionAcceptImage, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                // Answering No rejects the image, which is then not stored.
                if (ret != DialogResult.Yes)
                {
                    return false;
                }
            }

            AcceptImageNoPrompt(image);
            return true;
        }

        /// <summary>
        /// When checkQuality is enabled, gets the quality and information about each sub-image,
        /// and stores it along with the image to the list of accepted images.
        /// </summary>
        public void AcceptImageNoPrompt(FingerprintImage image)
        {
            if (m_settings.DoQualityChecking)
            {
                // Set subimage information in the image info object.
                EPIFingerImageType[] subImageTypes = ImageTypes.GetSubImages(image.ImageType);
                // Sub-images are read back by position, in the same order FingerprintImage's
                // constructor created the entries.
                if (subImageTypes != null)
                {
                    int pattern;
                    double patternConfidence;
                    int left, top, right, bottom;
                    IGAFieldSet subImages = image.Info.SubImages;
                    int index = 0;
                    IEPIFingerSubImageInfo subImageInfo;
                    int quality;
                    foreach (EPIFingerImageType subImageType in subImageTypes)
                    {
                        subImageInfo = (IEPIFingerSubImageInfo)subImages.Item(index++).Data;
                        quality = m_epiFingerprint.get_imageQuality((int)subImageType);
                        // Negative engine quality values are stored as 0.
                        if (quality < 0)
                        {
                            quality = 0;
                        }
                        subImageInfo.quality = quality;
                        m_epiFingerprint.GetImageFingerPattern((int)subImageType, out pattern, out patternConfidence);
                        subImageInfo.Pattern = (EPIFingerPattern)pattern;
                        subImageInfo.PatternConfidence = patternConfidence;
                        subImageInfo.NumMinutiae = m_epiFingerprint.get_FingerMinutiaeCount((int)subImageType);
                        m_epiFingerprint.GetFingerCropRect((int)subImageType, out left, out top, out right, out bottom);
                        subImageInfo.SetBoundingRect(left, top, right, bottom);
                    }
                }
            }

            // Add the captured image and information into the image list.
            image.Info.CaptureEnd = DateTime.Now;
            this.AddImage(image);
        }

        /// <summary>
        /// Prompts to skip an image that's missing or cannot be printed.
        /// Currently, it asks for a reason, then whether each
        /// finger in the combined image is missing.  Plain-Four can have
        /// one or multiple finger(s) missing.
        /// </summary>
        /// <param name="imageType"></param>
        /// <param name="cAttempts"></param>
        public Boolean PromptSkipImage(EPIFingerImageType imageType, int cAttempts)
        {
            using (SkipImageForm dialog = new SkipImageForm(imageType, m_settings))
            {
                DialogResult result = dialog.ShowDialog();

                // Any result other than OK cancels the capture, and nothing is recorded for this
                // type.
                if (result == DialogResult.OK)
                {
                    // Skip image and fingers with provided reason.
                    this.SkipImageAndFingers(imageType, dialog.Reason, cAttempts);
                    return true;
                }

                // Cancel capture.
                return false;
            }
        }

        /// <summary>
        /// Skip the given image and set each finger we expected in the image to refused.
        /// </summary>
        /// <param name="imageType"></param>
        /// <param name="reason"></param>
        public void SkipImageAndFingers(EPIFingerImageType imageType, int reason, int cAttempts)
        {
            Log.Write("FingerprintImages: SkipImageAndFingers");

            // Mark all fingers in image as refused/missing.
            ImageTypeInfo imageInfo = ImageTypes.Info(imageType);
            // The skip reason is stored as each finger's status, so it is also passed to the
            // quality engine. Palms other than full palms have no fingers.
            foreach (EPIFinger finger in imageInfo.Fingers ?? new EPIFinger[0])
            {
                SetFingerMissingStatus(finger, reason);
            }

            // Add this to the record.
            this.AddEmptyImage(imageType, cAttempts);
        }

        /// <summary>
        /// Add an empty image to the record.
        /// </summary>
        /// <param name="imageType"></param>
        public void AddEmptyImage(EPIFingerImageType imageType, int cAttempts)
        {
            FingerprintImage fpImage;

            Log.Write("FingerprintImages: AddEmptyImage");
            // The image is null, so GetImageOrData returns null for this index in the image range.
            EPIFingerImageInfo imageInfo = new EPIFingerImageInfoClass();
            imageInfo.ImageStatus = EPIImageStatus.EPI_IMG_EMPTY;
            imageInfo.ExtraInfo = EPIImageInfo.EPI_INFO_NONE;
            imageInfo.CaptureAttempts = cAttempts;
            fpImage = new FingerprintImage(imageType, null, imageInfo);
            this.AddImage(fpImage);
        }

        /// <summary>
        /// Add an image and associated information to the image list.
        /// </summary>
        /// <param name="image"></param>
        private void AddImage(FingerprintImage image)
        {
            Log.Write("FingerprintImages: AddImage");

            // Set the finger info object.
            image.Info.FingerInfo = (EPIFingerInfo)m_fingerInfo;

            // Add the image to our record.
            this.m_images.Add(image);
        }

        /// <summary>
        /// Return the image or its data at the given index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Object GetImageOrData(int index)
        {
            // Indexes form two ranges: 0..n-1 return images and n..2n-1 return their info.
            // Example: with n = 3, index 4 returns the info of image 1.
            Log.Write("FingerprintImages: GetImageOrData: {0}", index);

            int cItems = this.m_images.Count;
            if (index < cItems)
            {
                Log.Write("FingerprintImages: GetImageOrData: Returning image");
                return this.m_images[index].Image;
            }

            index -= cItems;
            if (index < cItems)
            {
                Log.Write("FingerprintImages: GetImageOrData: Returning data");
                return (IGAFieldSet)m_images[index].Info;
            }

            Log.Write("FingerprintImages: GetImageOrData: Returning null");
            return null;
        }
    }
}
