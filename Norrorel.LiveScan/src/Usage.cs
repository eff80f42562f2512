using System;

namespace Norrorel.LiveScan
{
	/// <summary>
	/// This is used to retrieve runtime usage statistics.
	/// </summary>
	public enum Usage : int
	{
		/// <summary>
		/// The user cancelled the capture.
		/// </summary>
		Canceled = 0,
		/// <summary>
		/// Something went wrong with the capture.
		/// </summary>
		Failed = 1,
		/// <summary>
		/// Get/set/update how long the lights have been on in seconds.  Requires UsageCategoryAll.
		/// </summary>
		LightOnTotal = 2,
		/// <summary>
		/// Get/set/update how many times the lights have been turned off.
		/// </summary>
		LightTurnedOff = 3,
		/// <summary>
		/// Get/set/update how many times the lights have been turned on.
		/// </summary>
		LightTurnedOn = 4,
		/// <summary>
		/// Number of rescanned rolls.
		/// </summary>
		RescannedRolls = 5,
		/// <summary>
		/// Number of rescanned slaps.
		/// </summary>
		RescannedSlaps = 6,
		/// <summary>
		/// Get/set/update how many rolls have been scanned.
		/// </summary>
		ScannedRolls = 7,
		/// <summary>
		/// Get/set/update how many flats have been scanned.
		/// </summary>
		ScannedSlaps = 8,
		/// <summary>
		/// Get/set/update how many times the trigger has overridden handling.
		/// </summary>
		TriggerOverrides = 10,
		/// <summary>
		/// Get/set/update how many times the trigger has restarted scanning.
		/// </summary>
		TriggerRestarts = 11,
	}

	/// <summary>
	/// The values are bit masks and may be combined.
	/// </summary>
	[Flags]
	internal enum UsageCategory : int
	{
		/// <summary>
		/// Light and Operations each use one bit.
		/// </summary>
		Light=0x01,
		Operations=0x02,
		/// <summary>
		/// All is Light | Operations (0x01 | 0x02 = 0x03). Keep it in step if another category is
		/// added.
		/// </summary>
		All=0x03
	}
}
