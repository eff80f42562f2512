// Stand-in for EPI Builder's COM type library (EPIBUILDER), the host program's types that the
// plug-in and the Livescan library use, in the shape a type-library import gives them: interface
// IX, coclass interface X, class XClass, indexed properties as get_/set_ methods. Called members
// only. Where small, the classes do the real work (config store, image holder, field sets, trace
// file); the fingerprint engine is a plain stand-in; the licence object always refuses.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace EPIBUILDER
{
    #region Enums and constants

    /// <summary>Image types: the indexes of ImageTypes' table in LivescanSettings.cs.</summary>
    public enum EPIFingerImageType
    {
        FingerRightThumbRoll = 0, FingerRightIndexRoll, FingerRightMiddleRoll, FingerRightRingRoll, FingerRightLittleRoll,
        FingerLeftThumbRoll, FingerLeftIndexRoll, FingerLeftMiddleRoll, FingerLeftRingRoll, FingerLeftLittleRoll,
        eRightThumb = 0, eRightIndex, eRightMiddle, eRightRing, eRightLittle,
        eLeftThumb, eLeftIndex, eLeftMiddle, eLeftRing, eLeftLittle,
        FingerRightFlatThumb = 10, FingerLeftFlatThumb = 11,
        FingerRightFourSlap = 12, EPI_PLAIN_RIGHT_4 = 12, Mob_Plain_Right_4 = 12,
        FingerLeftFourSlap = 13,
        FingerRightFlatIndex = 14, FingerRightFlatMiddle, FingerRightFlatRing, FingerRightFlatLittle,
        FingerLeftFlatIndex = 18, FingerLeftFlatMiddle, FingerLeftFlatRing, FingerLeftFlatLittle,
        PalmRight = 22, PalmLeft, PalmRightHalf, PalmLeftHalf, PalmRightLower, PalmLeftLower, PalmRightUpper, PalmLeftUpper,
        TwoThumbSlap = 30, EPI_PLAIN_THUMBS = 30,
        epifiMISSING = 255
    }

    /// <summary>Fingers: right thumb ... left little = 0 ... 9.</summary>
    public enum EPIFinger
    {
        RightThumb = 0, RightIndex, RightMiddle, RightRing, RightLittle,
        LeftThumb, LeftIndex, LeftMiddle, LeftRing, LeftLittle,
        eRightThumb = 0, eRightIndex, eRightMiddle, eRightRing, eRightLittle,
        eLeftThumb, eLeftIndex, eLeftMiddle, eLeftRing, eLeftLittle,
        EPI_OTHER_LEFT_INDEX = 10
    }

    public static class EPILibrary
    {
        public const int EPI_FING_PRESENT = 0;
        public const int EPI_FING_MISSING_ONCARD = 1;
    }

    public enum EPIErrNum
    {
        EPI_ERR_FPQUALITY = unchecked((int)0x80040301),
        EPI_ERR_FPSEQUENCECHECK = unchecked((int)0x80040302),
        EPI_ERR_FPDUPLICATECHECK = unchecked((int)0x80040303),
        EPI_ERR_FPFAILEDENROLL = unchecked((int)0x80040304)
    }

    public enum EpiCapError
    {
        epiCapErrorSuccess = 0,
        epiCapErrorEOF = unchecked((int)0x80040401),
        epiCapErrorPluginDlgCancelled = unchecked((int)0x80040402)
    }

    public enum EPIImageStatus { EPI_IMG_EMPTY = 0, epiisNone = 0, epiisOK = 1, epiisPoorQuality = 2, EPI_IMG_FEEDBACK_ACCEPT = 3, EPI_IMG_FEEDBACK_REJECT = 4 }
    public enum EPIImageInfo { EPI_INFO_NONE = 0, epiiiNone = 0, EPI_INFO_LOWQUALITY = 1, epiiiPoorQuality = 1, EPI_INFO_SEQUENCEERROR = 2, EPI_INFO_FAILEDENROLL = 3 }
    public enum EPIQualityMethod { epiqmNIST = 0, epiqmOther = 1 }
    public enum EPIFingerPattern { epifpUnknown = 0 }
    public enum EPIEventType { epievError = 0, epievStartFingerCapture, epievEndFingerCapture, epievStartImageCapture, epievEndImageCapture }
    public enum EPICapAbout { epiCapAboutDriverName = 0, epiCapAboutDriverVersion, epiCapAboutCompany }
    public enum EPICapUserLevel { epiCapUserLevelUser = 0, epiCapUserLevelAdmin }
    public enum EPICapAspectRatio { epiCapAspectNone = 0 }
    public enum EPICapCropBox { epiCapCropBoxNone = 0 }
    public enum ImageFormat { BMP = 0, JPG = 1 }
    public enum GALogFlag { GALOGFLAG_FILE = 1 }
    public enum GATraceCategory { GATRACE_INFO = 0 }

    public enum EPIDriverCapabilities
    {
        epiDevCapUnknown = 0, epiDevCapCropSignature, epiDevCapCropFingerImageManual, epiDevCapCropFingerImageAutomatic,
        epiDevCapCropPhoto, epiDevCapMugshot, epiDevCapFrontAndSideMugshot, epiDevCapLiveVideo, epiDevCapFocusable,
        epiDevCapAspectRatio, epiDevCapFreezable, epiDevCapUseFlash, epiDevCapFingerAndPalm, epiDevCapIris,
        epiDevCap10Printer_User_Interface, epiDevCapFingerWithAutoCapture, epiDevCapIrisAndWithoutFace1_0_2,
        epiDevCapScrollingPreview, epiDevCapMultipleFingers, epiDevCapSegmentsFingerImage3_1_1,
        epiDevCapSegmentsFingerImage3_1_2, epiDevCapSegmentsFingerImage3_1_3, epiDevCapSegmentsFingerImage4_4_1,
        epiDevCapSegmentsFingerImage4_4_2_or_4_4_3, epiDevCapSegmentsFingerImage4_4_2_and_4_4_3,
        epiDevCapFingerHandlerHand1, epiDevCapFingerHandlerHand2
    }

    #endregion

    #region Plug-in and host interfaces

    public interface IEPICaptureCallback { }

    public interface IEPICaptureCallback2 : IEPICaptureCallback
    {
        void CaptureEvent(EPIEvent pEvent);
    }

    public interface IEPICaptureDriver
    {
        void CameraAdjustBrightness(int lDeviceInfo, int nAmount);
        void CameraAdjustContrast(int lDeviceInfo, int nAmount);
        void CameraAdjustHue(int lDeviceInfo, int nAmount);
        void CameraAdjustSaturation(int lDeviceInfo, int nAmount);
        void CameraFloodlights(int lDeviceInfo, bool fOn);
        void CameraFocusIn(int lDeviceInfo, int nAmount);
        void CameraFocusOut(int lDeviceInfo, int nAmount);
        void CameraPanLeft(int lDeviceInfo, int nAmount);
        void CameraPanRight(int lDeviceInfo, int nAmount);
        void CameraTiltDown(int lDeviceInfo, int nAmount);
        void CameraTiltUp(int lDeviceInfo, int nAmount);
        void CameraUseFlash(int lDeviceInfo, bool fUseFlash);
        void CameraZoomIn(int lDeviceInfo, int nAmount);
        void CameraZoomOut(int lDeviceInfo, int nAmount);
        void Capture(int lDeviceInfo);
        void CaptureUI(int lDeviceInfo, int hwndParent, string stCaption, bool fCropImage);
        void LiveVideo(int lDeviceInfo, bool fLiveVideo);
        void Clear(int lDeviceInfo);
        void Freeze(int lDeviceInfo);
        void SetCameraAutoFocus(int lDeviceInfo, bool fAutoFocus);
        void Unfreeze(int lDeviceInfo);
        void CloseDevice(int lDeviceInfo);
        void ConfigureUI(string stDeviceName, int hwndParent, string stCaption, int lConfigOptions, EPICapUserLevel UserLevel);
        int DeviceCount { get; }
        string get_DeviceName(int index);
        EPIDeviceInfo DeviceInfo { get; }
        object DriverExtraData { set; }
        string DriverName { get; }
        string DriverNameShort { get; }
        void GetCropRect(int lDeviceInfo, out int plLeft, out int plTop, out int plRight, out int plBottom);
        int GetDIB(int lDeviceInfo, int index);
        object GetImage(int lDeviceInfo, int index);
        int GetJPEG(int lDeviceInfo, int index);
        void Hide(int lDeviceInfo);
        int InitDevice(string stDeviceName, int hWnd, IEPICaptureCallback pCallback);
        void SetAspectRatio(int lDeviceInfo, int lWidth, int lHeight, EPICapAspectRatio AspectCropWin);
        void SetCropRect(int lDeviceInfo, int lLeft, int lTop, int lRight, int lBottom, EPICapCropBox CropBoxOption);
        void Show(int lDeviceInfo);
    }

    public interface IEPICaptureDriverLoaded
    {
        string get_About(EPICapAbout aboutWhat);
        int get_CanReturnImageFormats(int lDeviceInfo);
        bool get_IsDriverCapable(int lDeviceInfo, EPIDriverCapabilities devCap);
    }

    #endregion

    #region Events and device information: data holders

    public interface IEPIEvent
    {
        EPIEventType Event { get; set; }
        Guid Source { get; set; }
        object Info { get; set; }
    }
    public interface EPIEvent : IEPIEvent { }
    public class EPIEventClass : EPIEvent
    {
        public EPIEventType Event { get; set; }
        public Guid Source { get; set; }
        public object Info { get; set; }
    }

    public interface IEPIDeviceInfo
    {
        string Build { get; set; }
        string Info { get; set; }
        string Version { get; set; }
        string FirmwareVersion { get; set; }
        string SoftwareVersion { get; set; }
        object Extra { get; set; }
    }
    public interface EPIDeviceInfo : IEPIDeviceInfo { }
    public class EPIDeviceInfoClass : EPIDeviceInfo
    {
        public string Build { get; set; }
        public string Info { get; set; }
        public string Version { get; set; }
        public string FirmwareVersion { get; set; }
        public string SoftwareVersion { get; set; }
        public object Extra { get; set; }
    }

    #endregion

    #region Licence: always refuses

    public interface IEPILicense
    {
        void SetLicenseFileSecondary(int lProduct, string stLicenseFile, string stKey, string stSecret);
    }
    public interface EPILicense : IEPILicense { }
    /// <summary>Stand-in for the licence check: there is no licence server, so it always refuses.</summary>
    public class EPILicenseClass : EPILicense
    {
        public void SetLicenseFileSecondary(int lProduct, string stLicenseFile, string stKey, string stSecret)
        {
            throw new COMException("No valid licence for this product.", unchecked((int)0x80040501));
        }
    }

    #endregion

    #region Configuration store

    public interface IEPIConfig
    {
        string BaseKey { get; set; }
        string GetStringValue(string stKey, string stName, string stDefault);
        void SetStringValue(string stKey, string stName, string stValue);
        int GetIntValue(string stKey, string stName, int iDefault);
        void SetIntValue(string stKey, string stName, int iValue);
    }
    public interface EPIConfig : IEPIConfig { }
    /// <summary>
    /// Values live in the registry under HKCU\Software\CalveRio Systems\EPIBUILDER\6\BaseKey\key;
    /// a missing value gives back the default.
    /// </summary>
    public class EPIConfigClass : EPIConfig
    {
        public string BaseKey { get; set; }

        private string KeyName(string stKey)
        {
            return @"HKEY_CURRENT_USER\Software\CalveRio Systems\EPIBUILDER\6\" + BaseKey + @"\" + stKey;
        }

        public string GetStringValue(string stKey, string stName, string stDefault)
        {
            object o = Microsoft.Win32.Registry.GetValue(KeyName(stKey), stName, null);
            return o == null ? stDefault : o.ToString();
        }

        public void SetStringValue(string stKey, string stName, string stValue)
        {
            Microsoft.Win32.Registry.SetValue(KeyName(stKey), stName, stValue ?? string.Empty);
        }

        public int GetIntValue(string stKey, string stName, int iDefault)
        {
            object o = Microsoft.Win32.Registry.GetValue(KeyName(stKey), stName, null);
            return o == null ? iDefault : Convert.ToInt32(o);
        }

        public void SetIntValue(string stKey, string stName, int iValue)
        {
            Microsoft.Win32.Registry.SetValue(KeyName(stKey), stName, iValue);
        }
    }

    #endregion

    #region Trace log

    public interface IGAError
    {
        void Initialize();
        void SetLogOptions(GALogFlag flags, string stLogFile);
        void TraceMessage(GATraceCategory category, string stMessage);
    }
    public interface GAError : IGAError { }
    /// <summary>Appends trace messages to the log file that SetLogOptions names.</summary>
    public class GAErrorClass : GAError
    {
        private string logFile;

        public void Initialize() { logFile = null; }

        public void SetLogOptions(GALogFlag flags, string stLogFile)
        {
            logFile = (flags & GALogFlag.GALOGFLAG_FILE) != 0 ? stLogFile : null;
        }

        public void TraceMessage(GATraceCategory category, string stMessage)
        {
            if (logFile != null)
                System.IO.File.AppendAllText(logFile, stMessage + Environment.NewLine);
        }
    }

    #endregion

    #region Field sets

    public interface IGAField
    {
        string Name { get; set; }
        object Data { get; set; }
    }

    public interface IGAFieldSet
    {
        int Count { get; }
        IGAField Item(int index);
    }

    public interface IGAFieldDisp : IGAField, IGAFieldSet { }
    public interface GAField : IGAFieldDisp { }

    /// <summary>A named value that can also hold a set of fields (Add appends one).</summary>
    public class GAFieldClass : GAField
    {
        private readonly List<IGAField> fields = new List<IGAField>();

        public GAFieldClass() { }
        public GAFieldClass(string name, object data) { Name = name; Data = data; }

        public string Name { get; set; }
        public object Data { get; set; }
        public int Count { get { return fields.Count; } }
        public IGAField Item(int index) { return fields[index]; }

        public GAFieldClass Add(string name, object data)
        {
            fields.Add(new GAFieldClass(name, data));
            return this;
        }
    }

    #endregion
}
