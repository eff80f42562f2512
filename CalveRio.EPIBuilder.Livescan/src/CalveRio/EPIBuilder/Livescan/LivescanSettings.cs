using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Windows.Forms;

using EPIUtils;
using EPIBUILDER;

namespace CalveRio.EPIBuilder.Livescan
{
	// Contains Livescan data:
	// - Image parameters
	// - Calibration parameters
	// - Processing parameters
	// - Custom colors and fonts
	public class LivescanSettings
	{
		// Defaults to use when nothing is saved in the system
		private const string stFingerCaptureDefault = "RIS";
		/// <summary>
		/// Used only until LoadSettings runs; after loading, an unknown saved abbreviation falls
		/// back to the right flat index instead.
		/// </summary>
		private const EPIFingerImageType efitDefault = EPIFingerImageType.FingerRightFlatThumb;
		private const EPIQualityMethod eqmDefault = default(EPIQualityMethod);
		public const int MinQualityDefault = 50;
		public const int MinSeqMatchDefault = 38;
		public const int MaxDupMatchDefault = 38;

		public LivescanSettings()
		{
			Log = new EPIDebugLog("EPICaptureTraceLog");
			ImageTypeDefault = efitDefault;
			MinAttempts = 0;
			MaxAttempts = 0;

			// Gives one threshold at construction so GetQualityThreshold has an entry to return
			// even before LoadSettings runs.
			QualityThreshold qt;
			qt.MinQuality = MinQualityDefault;
			qt.MinSeqMatch = MinSeqMatchDefault;
			qt.MaxDupMatch = MaxDupMatchDefault;
			QualityThresholds = new List<QualityThreshold>();
			QualityThresholds.Add(qt);
		}

		EPIDebugLog Log { get; set; }

		// --- Image Defaults ---
		// The default image type
		public EPIFingerImageType ImageTypeDefault { get; internal set; }

		// Auto-Advance mode - automatically capture the next image type after a good capture
		// (Otherwise, user must select the next finger to capture, even after a good capture)
		public bool AutoAdvance { get; internal set; }

		// --- Timeouts ---
		// Minimum number of capture attempts for each finger
		public int MinAttempts { get; internal set; }

		// Maximum number of capture attempts for each finger
		// If nonzero, overrides the default retry count specified in the device driver DLL
		public int MaxAttempts { get; internal set; }

		// Maximum time (in seconds) to keep trying to get a new WSQ
		public TimeSpan Timeout { get; internal set; }

		// Whether we should timeout or not
		public bool HasTimeout { get { return Timeout.TotalSeconds > 0.0; } }

		// --- Quality Checking ---
		// Master flag for doing quality checks. If false, captures are accepted unconditionally
		public bool DoQualityChecking { get; internal set; }

		// Quality method. Sequence checking is always done with the EPI method, but quality scores
		// are done by delegating to the driver DLL
		public EPIQualityMethod QualityMethod { get; internal set; }

		// Thresholds used to determine whether the current capture is Good or Bad
		public List<QualityThreshold> QualityThresholds { get; internal set; }

		// Gets the quality threshold to use for the given attempt number (0-based)
		public QualityThreshold GetQualityThreshold(int iAttempt)
		{
			// Attempts past the end of the list reuse the last threshold. With 2 entries, attempts
			// 2, 3 and so on use entry 1. The list must hold at least one entry.
			if (iAttempt >= QualityThresholds.Count)
				iAttempt = QualityThresholds.Count - 1;

			return QualityThresholds[iAttempt];
		}

		// --- Missing and Amputated Fingers ---
		// User is prompted for missing fingers before (1) continuing a partially
		// completed image (2) starting a palm capture (3) starting
		// an old-style plain, split-hand set of slaps
		public bool PromptMissingFingers { get; internal set; }

		// List of finger statuses that can be entered in EPIBuilder
		// First one is "Present" - i.e., ready to be captured
		public List<FingerStatusType> FingerStatusList { get; private set; }

		// List of finger statuses that can be entered in EPIBuilder
		// First one is "Present" - i.e., ready to be captured
		public List<FingerStatusType> PalmStatusList { get; private set; }

		/// <summary>
		/// Finger types, including slaps, use the finger statuses; palm-only types use the palm
		/// list. Items are filled by position, so a list index matches a status code.
		/// </summary>
		public void FillStatusListbox(IList items, EPIFingerImageType imageType)
		{
			List<FingerStatusType> list = ImageTypes.Info(imageType).HasFingers ?
				FingerStatusList :
				PalmStatusList;
			items.Clear();
			foreach (FingerStatusType st in list)
			{
				items.Add(st.Name);
			}
		}

		public bool IsMissingStatus(EPIFinger finger, int status)
		{
			// Enum values below 10 are treated as single fingers; anything else is checked against
			// the palm statuses.
			int iFinger = (int)finger;
			if (iFinger < 10)
			{
				if (FingerStatusList != null && status >= 0 && status < FingerStatusList.Count)
					return !FingerStatusList[status].Captured;
				// When the lists are not loaded or the code is out of range, only status 0 counts
				// as present.
				return (status != 0);
			}

			if (PalmStatusList != null && status >= 0 && status < PalmStatusList.Count)
				return !PalmStatusList[status].Captured;
			return (status != 0);
		}


		// Loads/Saves fields from the system configuration
		public virtual void LoadSettings(string stDeviceKey)
		{
			Log.Write("LivescanSettings: LoadSettings: {0}", stDeviceKey);
			
			int i;

			IEPIConfig config = GetEPIConfig();

			string stFingerCapture = config.GetStringValue(stDeviceKey, "FingerCapture", stFingerCaptureDefault);
			// FromAbbrev returns -1 for an unknown abbreviation, so that case is caught by the
			// test below.
			EPIFingerImageType efitCapture = ImageTypes.FromAbbrev(stFingerCapture);
			if (efitCapture < 0)
				efitCapture = EPIFingerImageType.FingerRightFlatIndex;
			ImageTypeDefault = efitCapture;
			// With null, the capture list holds just the default image type, so ImageTypeDefault
			// must be set first.
			ParseCaptureList(null);

			AutoAdvance = (config.GetIntValue(stDeviceKey, "AutoAdvance", 0) != 0);
			MinAttempts = config.GetIntValue(stDeviceKey, "MinAttempts", 0);
			MaxAttempts = config.GetIntValue(stDeviceKey, "MaxAttempts", 0);

			// Capture Timeouts
			int iTimeout = config.GetIntValue(stDeviceKey, "CaptureTimeout", 0);
			// Stored in whole seconds; 0 turns off the timeout (see HasTimeout).
			Timeout = new TimeSpan(0, 0, iTimeout);

			// Quality checking (EPI proprietary sequence checking only for now)
			DoQualityChecking = (config.GetIntValue(stDeviceKey, "DoSequenceChecking", 0) != 0);
			QualityMethod = (EPIQualityMethod)config.GetIntValue(stDeviceKey, "QualityMethod", (int)eqmDefault);

			// Quality Thresholds
			QualityThresholds = new List<QualityThreshold>();
			int c = config.GetIntValue(stDeviceKey, "NumQuality", 1);
			// Keeps at least one threshold so GetQualityThreshold never indexes an empty list.
			if (c < 1) c = 1;
			for (i = 0; i < c; i++)
			{
				QualityThreshold qt;
				qt.MinQuality = config.GetIntValue(stDeviceKey, String.Format("ImageQuality{0}", i), MinQualityDefault);
				qt.MinSeqMatch = config.GetIntValue(stDeviceKey, String.Format("SeqMatch{0}", i), MinSeqMatchDefault);
				qt.MaxDupMatch = config.GetIntValue(stDeviceKey, String.Format("DuplicateMatch{0}", i), MaxDupMatchDefault);
				QualityThresholds.Add(qt);
			}

			// Missing fingers
			PromptMissingFingers = (config.GetIntValue(stDeviceKey, "PromptMissingFingers", 0) != 0);


			FingerStatusList = new List<FingerStatusType>();

			int cFingers = config.GetIntValue(stDeviceKey, "NumMissingStatusCodes", 0);
			// A count of 0 means nothing is saved, so the built-in Present/Missing/Cannot Scan set
			// is used. Present comes first because status 0 means present.
			if (cFingers == 0)
			{
				// Set up finger defaults
				FingerStatusType fst;
				fst.Name = LivescanRes.FingerStatusPresent;
				fst.Captured = true;
				FingerStatusList.Add(fst);

				fst.Name = LivescanRes.FingerStatusMissing;
				fst.Captured = false;
				FingerStatusList.Add(fst);

				fst.Name = LivescanRes.FingerStatusCannotScan;
				fst.Captured = false;
				FingerStatusList.Add(fst);

			}
			else
			{
				// Load finger statuses from the registry
				FingerStatusType fst;
				for (i = 0; i < cFingers; i++)
				{
					// A missing value gives a null name; the entry is still added so the indexes
					// stay in line with the saved codes.
					fst.Name = config.GetStringValue(stDeviceKey, String.Format("MissingStatus{0}", i), null);
					fst.Captured = (config.GetIntValue(stDeviceKey, String.Format("MissingStatusScanned{0}", i), 0) != 0);
					FingerStatusList.Add(fst);
				}
			}

			// Palm statuses
			PalmStatusList = new List<FingerStatusType>();
			int cPalms = config.GetIntValue(stDeviceKey, "NumPalmStatusCodes", 0);
			// Palms fall back to Present/Cannot Scan, again with Present at index 0.
			if (cPalms == 0)
			{
				// Set up palm defaults
				FingerStatusType fst;
				fst.Name = LivescanRes.PalmStatusPresent;
				fst.Captured = true;
				PalmStatusList.Add(fst);

				fst.Name = LivescanRes.PalmStatusCannotScan;
				fst.Captured = false;
				PalmStatusList.Add(fst);

			}
			else
			{
				// Load palm statuses from the registry
				FingerStatusType fst;
				for (i = 0; i < cPalms; i++)
				{
					fst.Name = config.GetStringValue(stDeviceKey, String.Format("PalmStatus{0}", i), null);
					fst.Captured = (config.GetIntValue(stDeviceKey, String.Format("PalmStatusScanned{0}", i), 0) != 0);
					PalmStatusList.Add(fst);
				}
			}

			// Not saved; set through SetDriverExtraData
			MissingFingers = null;
		}
		public virtual void SaveSettings(string stDeviceKey)
		{
			Log.Write("LivescanSettings: SaveSettings: {0}", stDeviceKey);

			int i;

			IEPIConfig config = GetEPIConfig();

			// Saved as the abbreviation, which LoadSettings reads back through FromAbbrev.
			config.SetStringValue(stDeviceKey, "FingerCapture", ImageTypes.Info(ImageTypeDefault).Abbrev);
			config.SetIntValue(stDeviceKey, "AutoAdvance", AutoAdvance ? 1 : 0);

			config.SetIntValue(stDeviceKey, "MinAttempts", MinAttempts);
			config.SetIntValue(stDeviceKey, "MaxAttempts", MaxAttempts);

			// Fractions of a second are dropped here.
			config.SetIntValue(stDeviceKey, "CaptureTimeout", (int)Timeout.TotalSeconds);

			config.SetIntValue(stDeviceKey, "DoSequenceChecking", (DoQualityChecking) ? 1 : 0);
			config.SetIntValue(stDeviceKey, "QualityMethod", (int)QualityMethod);

			// Every key written here matches a key read in LoadSettings, so a save followed by a
			// load round-trips.
			config.SetIntValue(stDeviceKey, "NumQuality", QualityThresholds.Count);
			for (i = 0; i < QualityThresholds.Count; i++ )
			{
				QualityThreshold qt = QualityThresholds[i];
				config.SetIntValue(stDeviceKey, String.Format("ImageQuality{0}", i), qt.MinQuality);
				config.SetIntValue(stDeviceKey, String.Format("SeqMatch{0}", i), qt.MinSeqMatch);
				config.SetIntValue(stDeviceKey, String.Format("DuplicateMatch{0}", i), qt.MaxDupMatch);
			}

			config.SetIntValue(stDeviceKey, "PromptMissingFingers", (PromptMissingFingers) ? 1 : 0);

			config.SetIntValue(stDeviceKey, "NumMissingStatusCodes", FingerStatusList.Count);
			for (i = 0; i < FingerStatusList.Count; i++)
			{
				FingerStatusType fst = FingerStatusList[i];
				config.SetStringValue(stDeviceKey, String.Format("MissingStatus{0}", i), fst.Name);
				config.SetIntValue(stDeviceKey, String.Format("MissingStatusScanned{0}", i), (fst.Captured) ? 1 : 0);
			}

			config.SetIntValue(stDeviceKey, "NumPalmStatusCodes", PalmStatusList.Count);
			for (i = 0; i < PalmStatusList.Count; i++)
			{
				FingerStatusType fst = PalmStatusList[i];
				config.SetStringValue(stDeviceKey, String.Format("PalmStatus{0}", i), fst.Name);
				config.SetIntValue(stDeviceKey, String.Format("PalmStatusScanned{0}", i), (fst.Captured) ? 1 : 0);
			}
		}

		// Brings up the configuration dialog
		public virtual void ShowDialog(string stDeviceKey, string stCaption, IWin32Window hwndParent)
		{
			ConfigFormLivescan formSettings = null;
			try
			{
				// Load the current settings
				LoadSettings(stDeviceKey);

				// Show the Dialog
				formSettings = new ConfigFormLivescan(this);
				if (!String.IsNullOrEmpty(stCaption))
				{
					formSettings.Text = stCaption;
				}
				DialogResult dr = formSettings.ShowDialog(hwndParent);
				if (dr == DialogResult.OK)
				{
					// Save values, if necessary
					SaveSettings(stDeviceKey);
				}
			}
			finally
			{
				// Disposed in finally so the form is released even when loading or saving throws.
				if (formSettings != null)
					formSettings.Dispose();
			}
		}

		// ----- Internal Stuff -----

		// Gets the config API with a base key of "Profiles\Plug-ins"
		private IEPIConfig GetEPIConfig()
		{
			IEPIConfig config = new EPIConfigClass();
			config.BaseKey = @"Profiles\Plug-ins";
			return config;
		}

		// --- Images ---
		// List of images to capture. For palms, specifies left or right, not the
		// type of palm image (upper/lower/etc.)
		public List<EPIFingerImageType> ImageTypeList { get; private set; }

		// If live-scanning into an existing README, the images already there
		// (Otherwise, is null)
		public Dictionary<EPIFingerImageType, IGAImage> OldImages { get; private set; }

		// Whether palms are to be treated as slaps or as "missing fingers" style palms
		public bool UseMissingPalmsDialog { get; internal set; }

		// --- Missing and Amputated Fingers ---
		// Current state of the hand's fingers (or null, if not set)
		// Call SetDriverExtraData to set
		public Dictionary<EPIFinger, int> MissingFingers { get; set; }

		// Utility method to parse missing fingers and stuff (lots going on here)
		public void SetDriverExtraData(object o)
		{
			if (o == null)
			{
				Log.Write("LivescanSettings: SetDriverExtraData: Ignoring null");
				return;
			}
			if (o is string)
			{
				Log.Write("LivescanSettings: SetDriverExtraData: Parsing string");
				// A plain string is read as a comma-separated list of image abbreviations.
				ParseCaptureList((string)o);
				return;
			}

			// Only IGAFieldSet is used below, so an IGAFieldDisp must also support that cast.
			if (o is IGAFieldSet || o is IGAFieldDisp)
			{
				Log.Write("LivescanSettings: SetDriverExtraData: Getting data from fieldset");
				object dataItem;
				IGAFieldSet fldstOuter = (IGAFieldSet)o;
				int cDatas = fldstOuter.Count;

				// Each item is read only when the set is long enough to hold it, so a shorter set
				// from a driver leaves the later settings unchanged.
				if (cDatas > (int)ExtraCaptureData.FingerCaptureList)
				{
					dataItem = fldstOuter.Item((int)ExtraCaptureData.FingerCaptureList).Data;
					if (dataItem != null)
					{
						ParseCaptureList((string)dataItem);
					}
				}

				if (cDatas > (int)ExtraCaptureData.OldImages)
				{
					dataItem = fldstOuter.Item((int)ExtraCaptureData.OldImages).Data;
					IGAFieldSet fldstImages = (IGAFieldSet)dataItem;
					if (fldstImages != null)
					{
						OldImages = new Dictionary<EPIFingerImageType, IGAImage>();
						for (int i = 0; i < fldstImages.Count; i++)
						{
							IGAField fld = fldstImages.Item(i);
							EPIFingerImageType fit = ImageTypes.FromAbbrev(fld.Name);
							if (fit < 0)
							{
								// An unknown image abbreviation stops parsing. Dictionary entries
								// added before it are kept.
								throw new ArgumentException();
							}

							IGAImage imgOld = null;
							dataItem = fld.Data;
							if (dataItem is string)
							{
								// Filename; load from file
								imgOld = new GAImageClass();
								imgOld.LoadFromFile((string)dataItem);
							}
							else
							{
								// Assume IGAImage
								imgOld = (IGAImage)fld.Data;
							}

							if (imgOld != null)
							{
								// Add throws if the same image type appears twice in the set.
								OldImages.Add(fit, imgOld);
							}
						}
					}
				}

				if (cDatas > (int)ExtraCaptureData.PromptMissingFingers)
				{
					dataItem = fldstOuter.Item((int)ExtraCaptureData.PromptMissingFingers).Data;
					if (dataItem != null)
					{
						PromptMissingFingers = Convert.ToBoolean(dataItem);
					}
				}

				if (cDatas > (int)ExtraCaptureData.UseMissingPalmsDialog)
				{
					dataItem = fldstOuter.Item((int)ExtraCaptureData.UseMissingPalmsDialog).Data;
					if (dataItem != null)
					{
						UseMissingPalmsDialog = Convert.ToBoolean(dataItem);
					}
				}

				if (cDatas > (int)ExtraCaptureData.MissingFingers)
				{
					IGAFieldSet fldstStatus = (IGAFieldSet)fldstOuter.Item((int)ExtraCaptureData.MissingFingers).Data;
					if (fldstStatus != null)
					{
						List<FingerStatusType> list = new List<FingerStatusType>();
						for (int i = 0; i < fldstStatus.Count; i++)
						{
							FingerStatusType fst;
							IGAField fld = fldstStatus.Item(i);
							fst.Name = fld.Name;
							fst.Captured = Convert.ToBoolean(fld.Data);
							list.Add(fst);
						}

						// Put this list in the right place
						if (UseMissingPalmsDialog)
						{
							PalmStatusList = list;
						}
						else
						{
							FingerStatusList = list;
						}
					}
				}

				if (cDatas > (int)ExtraCaptureData.MissingFingersList)
				{
					IGAFieldSet fldstFingers = (IGAFieldSet)fldstOuter.Item((int)ExtraCaptureData.MissingFingersList).Data;
					if (fldstFingers != null)
					{
						MissingFingers = new Dictionary<EPIFinger, int>();

						int cFingers = fldstFingers.Count;
						// The number of fingers read is capped at 30.
						int cMax = 30;
						if (cFingers > cMax)
							cFingers = cMax;	// Paranoia sanity check

						for (int i = 0; i < cFingers; i++)
						{
							int status = Convert.ToInt32(fldstFingers.Item(i).Data);
							// Positions become EPIFinger values in order: item 0 maps to finger 0,
							// and so on.
							MissingFingers.Add((EPIFinger)i, status);
						}
					}
				}
			}
			else
			{
				Log.Write("LivescanSettings: SetDriverExtraData: Wrong type");
				throw new ArgumentException();
			}
		}

		// Returns true iff it's time to stop capturing this finger
		public bool CheckMinAttempts(int cAttempts)
		{
			// MinAttempts of 0 means no minimum, so any number of attempts is enough.
			return (MinAttempts == 0) || (cAttempts >= MinAttempts);
		}

		// Returns true iff another capture attempt is allowed for this finger
		public bool CheckMaxAttempts(int cAttempts)
		{
			// MaxAttempts of 0 means no limit set here; the driver's own retry count applies.
			return (MaxAttempts == 0) || (cAttempts < MaxAttempts);
		}

		private void ParseCaptureList(string st)
		{
			// Replaced every time, so a bad entry leaves only the types parsed before it.
			ImageTypeList = new List<EPIFingerImageType>();

			// Null or empty falls back to the default image type alone.
			if (String.IsNullOrEmpty(st))
			{
				st = ImageTypes.Info(ImageTypeDefault).Abbrev;
			}

			int i = 0;
			while (i < st.Length)
			{
				int i1 = st.IndexOf(',', i);
				if (i1 < 0)
					i1 = st.Length;

				// Empty pieces, such as from a leading comma, fail the lookup and throw. "RS,LS"
				// gives the two slaps.
				string stAbbrev = st.Substring(i, i1 - i);
				EPIFingerImageType fit = ImageTypes.FromAbbrev(stAbbrev);
				if (fit == (EPIFingerImageType)(-1))
				{
					throw new ArgumentException(LivescanRes.ErrCaptureList);
				}

				ImageTypeList.Add(fit);
				i = i1;
				// Steps over the comma. A trailing comma ends the loop with no empty entry.
				if (i < st.Length)
					i++;
			}

		}
	}

	/// <summary>
	/// This structure holds Capture Type Info for each capture type
	/// </summary>
	public struct CaptureTypeInfo
	{
		/// <summary>
		/// These hold resource IDs; the prompt text is looked up in the current culture each time
		/// it is read.
		/// </summary>
		private string m_idPlaceFingers;
		private string m_idScanning;
		private string m_idLiftFingers;

		public bool CanSequenceCheck { get; private set; }

		public string PromptPlaceFingers { get { return GetString(m_idPlaceFingers); } }
		public string PromptScanning { get { return GetString(m_idScanning); } }
		public string PromptLiftFingers { get { return GetString(m_idLiftFingers); } }

		// Internal - called from ImageTypes class constructor
		internal CaptureTypeInfo(bool fCanSequenceCheck, string idPlaceFingers, string idScanning, string idLiftFingers)
			: this()
		{
			CanSequenceCheck = fCanSequenceCheck;
			m_idPlaceFingers = idPlaceFingers;
			m_idScanning = idScanning;
			m_idLiftFingers = idLiftFingers;
		}

		private string GetString(string id) { return LivescanRes.ResourceManager.GetString(id, LivescanRes.Culture); }
	}


	public static class CaptureTypes
	{
		public static CaptureTypeInfo Info(CaptureType ct)
		{
			// The array is indexed by CaptureType value, so its order must follow that enum, with
			// index 0 as the invalid entry.
			return rginfo[(int)ct];
		}

		private static CaptureTypeInfo[] rginfo = 
		{
			// (Invalid)
			new CaptureTypeInfo(false, null, null, null),

			// Finger Flat
			new CaptureTypeInfo(true, "PromptPlaceFinger", "PromptScanningFinger", "PromptLiftFinger"),

			// Finger Roll
			new CaptureTypeInfo(true, "PromptPlaceRoll", "PromptScanningRoll", "PromptLiftFinger"),

			// Finger Slap
			new CaptureTypeInfo(true, "PromptPlaceFingers", "PromptScanningFingers", "PromptLiftFingers"),

			// Palm - Full
			new CaptureTypeInfo(true, "PromptPlaceFullPalm", "PromptScanningPalm", "PromptLiftPalm"),

			// Palm - Writer's
			new CaptureTypeInfo(false, "PromptPlaceWritersPalm", "PromptScanningPalm", "PromptLiftPalm"),

			// Palm - Lower Half
			new CaptureTypeInfo(true, "PromptPlaceLowerPalm", "PromptScanningPalm", "PromptLiftPalm"),

			// Palm - Upper Half
			new CaptureTypeInfo(true, "PromptPlaceUpperPalm", "PromptScanningPalm", "PromptLiftPalm"),

			// Thumbs Slap
			new CaptureTypeInfo(true, "PromptPlaceThumbs", "PromptScanningThumbs", "PromptLiftThumbs"),
		};
	}


	/// <summary>
	/// This structure holds all the capture information for each ImageType
	/// </summary>
	public struct ImageTypeInfo
	{
		// String to load from resources
		private string m_idName;
		/// <summary>
		/// Resource ID for the hand icon that Icon loads.
		/// </summary>
		private string m_idPic;

		// Getters
		public string Abbrev { get; private set; }
		public CaptureType CaptureType { get; private set; }
		public EPIFinger Finger { get; private set; }
		public string Name { get { return LivescanRes.ResourceManager.GetString(m_idName, LivescanRes.Culture); } }
		public System.Drawing.Image Icon { get { return (System.Drawing.Image)LivescanRes.ResourceManager.GetObject(m_idPic, LivescanRes.Culture); } }

		// SubImages - null if not a 4-finger slap or palm
		public EPIFingerImageType[] SubImages { get; private set; }

		// Individual EPIFingers contained in this capture (null, 1-finger, 4-finger)
		public EPIFinger[] Fingers
		{
			// A single finger returns itself; slaps and full palms return the fingers of their
			// sub-images in table order; other palms return null.
			get
			{
				if (Finger != (EPIFinger)(-1))
				{
					EPIFinger[] rgf = { Finger };
					return rgf;
				}
				else if (SubImages != null)
				{
					EPIFinger[] rgf = new EPIFinger[SubImages.Length];
					for (int i = 0; i < SubImages.Length; i++)
					{
						rgf[i] = ImageTypes.Info(SubImages[i]).Finger;
					}
					return rgf;
				}
				else
				{
					return null;
				}
			}
		}


		// Finger or Palm (including slaps)?
		public bool HasFingers { get { return (Finger != (EPIFinger)(-1)) || (SubImages != null);} }

		// Getter - whether EPI proprietary sequence checking supports this finger type
		public bool CanSequenceCheck { get { return CaptureTypes.Info(CaptureType).CanSequenceCheck; } }

		// Internal - called from ImageTypes class constructor
		internal ImageTypeInfo(string stAbbrev, CaptureType capType, EPIFinger finger, string idName, string idPic, EPIFingerImageType[] subImages) : this()
		{
			Abbrev = stAbbrev;
			CaptureType = capType;
			Finger = finger;
			SubImages = subImages;

			m_idName = idName;
			m_idPic = idPic;
		}
	}

	/// <summary>
	/// rginfo is indexed by EPIFingerImageType value, so entries must stay in that enum's order.
	/// FromAbbrev also returns an index into it.
	/// </summary>
	public static class ImageTypes
	{
		// Collection of image information for each ImageType
		private static ImageTypeInfo[] rginfo =
		{
			// ===== Finger Rolls =====

			// FingerRightThumbRoll
			new ImageTypeInfo("RTR", CaptureType.FingerRoll, EPIFinger.RightThumb, "ImageTypeRTR", "HandRightThumb", null),

			// FingerRightIndexRoll
			new ImageTypeInfo("RIR", CaptureType.FingerRoll, EPIFinger.RightIndex, "ImageTypeRIR", "HandRightIndex", null),

			// FingerRightMiddleRoll
			new ImageTypeInfo("RMR", CaptureType.FingerRoll, EPIFinger.RightMiddle, "ImageTypeRMR", "HandRightMiddle", null),

			// FingerRightRingRoll
			new ImageTypeInfo("RRR", CaptureType.FingerRoll, EPIFinger.RightRing, "ImageTypeRRR", "HandRightRing", null),

			// FingerRightLittleRoll
			new ImageTypeInfo("RPR", CaptureType.FingerRoll, EPIFinger.RightLittle, "ImageTypeRPR", "HandRightLittle", null),

			// FingerLeftThumbRoll
			new ImageTypeInfo("LTR", CaptureType.FingerRoll, EPIFinger.LeftThumb, "ImageTypeLTR", "HandLeftThumb", null),

			// FingerLeftIndexRoll
			new ImageTypeInfo("LIR", CaptureType.FingerRoll, EPIFinger.LeftIndex, "ImageTypeLIR", "HandLeftIndex", null),

			// FingerLeftMiddleRoll
			new ImageTypeInfo("LMR", CaptureType.FingerRoll, EPIFinger.LeftMiddle, "ImageTypeLMR", "HandLeftMiddle", null),

			// FingerLeftRingRoll
			new ImageTypeInfo("LRR", CaptureType.FingerRoll, EPIFinger.LeftRing, "ImageTypeLRR", "HandLeftRing", null),

			// FingerLeftLittleRoll
			new ImageTypeInfo("LPR", CaptureType.FingerRoll, EPIFinger.LeftLittle, "ImageTypeLPR", "HandLeftLittle", null),


			// ===== Finger Flats =====

			// FingerRightThumb
			new ImageTypeInfo("RTS", CaptureType.FingerFlat, EPIFinger.RightThumb, "ImageTypeRTS", "HandRightThumb", null),

			// FingerLeftThumb
			new ImageTypeInfo("LTS", CaptureType.FingerFlat, EPIFinger.LeftThumb, "ImageTypeLTS", "HandLeftThumb", null),

			// FingerRightFourSlap
			new ImageTypeInfo(
				"RS",
				CaptureType.FourSlap,
				(EPIFinger)(-1),
				"ImageTypeRS",
				"HandRight4Slap",
				new EPIFingerImageType[] {
					EPIFingerImageType.FingerRightFlatIndex,
					EPIFingerImageType.FingerRightFlatMiddle,
					EPIFingerImageType.FingerRightFlatRing,
					EPIFingerImageType.FingerRightFlatLittle
				}),

			// FingerLeftFourSlap
			new ImageTypeInfo(
				"LS",
				CaptureType.FourSlap,
				(EPIFinger)(-1),
				"ImageTypeLS",
				"HandLeft4Slap",
				new EPIFingerImageType[] {
					EPIFingerImageType.FingerLeftFlatIndex,
					EPIFingerImageType.FingerLeftFlatMiddle,
					EPIFingerImageType.FingerLeftFlatRing,
					EPIFingerImageType.FingerLeftFlatLittle
				}),

			// Finger - Right Index - Flat
			new ImageTypeInfo("RIS", CaptureType.FingerFlat, EPIFinger.RightIndex, "ImageTypeRIS", "HandRightIndex", null),

			// Finger - Right Middle - Flat
			new ImageTypeInfo("RMS", CaptureType.FingerFlat, EPIFinger.RightMiddle, "ImageTypeRMS", "HandRightMiddle", null),

			// Finger - Right Ring - Flat
			new ImageTypeInfo("RRS", CaptureType.FingerFlat, EPIFinger.RightRing, "ImageTypeRRS", "HandRightRing", null),

			// Finger - Right Little - Flat
			new ImageTypeInfo("RPS", CaptureType.FingerFlat, EPIFinger.RightLittle, "ImageTypeRPS", "HandRightLittle", null),

			// Finger - Left Index - Flat
			new ImageTypeInfo("LIS", CaptureType.FingerFlat, EPIFinger.LeftIndex, "ImageTypeLIS", "HandLeftIndex", null),

			// Finger - Left Middle - Flat
			new ImageTypeInfo("LMS", CaptureType.FingerFlat, EPIFinger.LeftMiddle, "ImageTypeLMS", "HandLeftMiddle", null),

			// Finger - Left Ring - Flat
			new ImageTypeInfo("LRS", CaptureType.FingerFlat, EPIFinger.LeftRing, "ImageTypeLRS", "HandLeftRing", null),

			// Finger - Left Little - Flat
			new ImageTypeInfo("LPS", CaptureType.FingerFlat, EPIFinger.LeftLittle, "ImageTypeLPS", "HandLeftLittle", null),

			// PalmRight
			new ImageTypeInfo(
				"RP",
				CaptureType.FullPalm,
				(EPIFinger)(-1),
				"ImageTypeRP",
				"HandRightPalm",
				new EPIFingerImageType[] {
					EPIFingerImageType.FingerRightFlatIndex,
					EPIFingerImageType.FingerRightFlatMiddle,
					EPIFingerImageType.FingerRightFlatRing,
					EPIFingerImageType.FingerRightFlatLittle
				}),

			// PalmLeft
			new ImageTypeInfo(
				"LP",
				CaptureType.FullPalm,
				(EPIFinger)(-1),
				"ImageTypeLP",
				"HandLeftPalm",
				new EPIFingerImageType[] {
					EPIFingerImageType.FingerLeftFlatIndex,
					EPIFingerImageType.FingerLeftFlatMiddle,
					EPIFingerImageType.FingerLeftFlatRing,
					EPIFingerImageType.FingerLeftFlatLittle
				}),

			// PalmRightHalf
			new ImageTypeInfo("RH", CaptureType.WritersPalm, (EPIFinger)(-1), "ImageTypeRH", "HandRightWritersPalm", null),

			// PalmLeftHalf
			new ImageTypeInfo("LH", CaptureType.WritersPalm, (EPIFinger)(-1), "ImageTypeLH", "HandLeftWritersPalm", null),

			// PalmRightLower
			new ImageTypeInfo("RLP", CaptureType.LowerPalm, (EPIFinger)(-1), "ImageTypeRLP", "HandRightLPalm", null),

			// PalmLeftLower
			new ImageTypeInfo("LLP", CaptureType.LowerPalm, (EPIFinger)(-1), "ImageTypeLLP", "HandLeftLPalm", null),

			// PalmRightUpper
			new ImageTypeInfo("RUP", CaptureType.UpperPalm, (EPIFinger)(-1), "ImageTypeRUP", "HandRightUPalm", null),

			// PalmLeftUpper
			new ImageTypeInfo("LUP", CaptureType.UpperPalm, (EPIFinger)(-1), "ImageTypeLUP", "HandLeftUPalm", null),

			// TwoThumbSlap
			new ImageTypeInfo(
				"TTS",
				CaptureType.Thumbs,
				(EPIFinger)(-1),
				"ImageTypeTTS",
				"Hand2Thumbs",
				new EPIFingerImageType[]{
					EPIFingerImageType.FingerRightFlatThumb,
					EPIFingerImageType.FingerLeftFlatThumb
				})
		};

		public static ImageTypeInfo Info(EPIFingerImageType fit)
		{
			// Throws IndexOutOfRangeException for -1 as returned by FromAbbrev, so callers must
			// check that first.
			return rginfo[(int)fit];
		}

		// Returns the list of Subimages for a finger type
		// - If this fingertype has a list of subimages, returns it
		// - If this fingertype is a wet-hand finger, returns an array listing only itself
		// - If this fingertype isn't wet, returns null
		public static EPIFingerImageType[] GetSubImages(EPIFingerImageType fit)
		{
			// Types with sub-images return those; single fingers return themselves; other palm
			// types return null.
			ImageTypeInfo iti = ImageTypes.Info(fit);
			EPIFingerImageType[] rgfit = iti.SubImages;

			if (rgfit == null)
			{
				EPIFinger ef = ImageTypes.Info(fit).Finger;
				if (ef != (EPIFinger)(-1))
				{
					EPIFingerImageType[] rgfitThis = {fit};
					rgfit = rgfitThis;
				}
			}

			return rgfit;
		}

		// Returns index of the given abbreviation within rginfo array
		public static EPIFingerImageType FromAbbrev(string stAbbrev)
		{
			// Abbreviations are compared ignoring case, and the first match wins.
			for (int i = 0; i < rginfo.Length; i++)
			{

				if (rginfo[i].Abbrev.Equals(stAbbrev, StringComparison.InvariantCultureIgnoreCase))
				{
					return (EPIFingerImageType)i;
				}
			}

			return (EPIFingerImageType)(-1);
		}
	}

	/// <summary>
	/// This exception is thrown when the capture into an existing README file
	///   doesn't match the existing contents of the file
	/// </summary>
	public class CaptureTypeException : Exception
	{
		/// <summary>
		/// The text always comes from resources in the current culture.
		/// </summary>
		public override string Message
		{
			get { return LivescanRes.ErrWrongCaptureType; }
		}

		public CaptureTypeException() : base() { }
	}

}
