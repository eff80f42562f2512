/*
 * Presents one scanner device's settings as .NET properties. Each live getter and setter makes a
 * single LiveScanExternals call on the handle passed to the internal constructor. Every live
 * accessor turns InvalidDeviceException and NotInitializedException into ObjectDisposedException,
 * which carries the StrDeviceDisposed message and keeps the original as its inner exception; other
 * failures propagate unchanged. The properties share only that handle and need no call order among
 * themselves. Nothing is locked, so concurrent property calls reach the native library
 * concurrently. FastTransition alone is a constant stub that never touches the device.
 */
namespace Norrorel.LiveScan {
	using System;

	/// <summary>
	/// Wraps one device handle and forwards each setting straight to the native library; no value
	/// is cached here, so every get and set is a live call on the device.
	/// </summary>
	public class DeviceOptions {
		/// <summary>
		/// This is the only field and the only shared state. Nothing in this class assigns it after
		/// the constructor, so every property call goes to the handle given at construction, and a
		/// read after a write is a second, separate native round trip.
		/// </summary>
		private IntPtr deviceHandle;
		/// <summary>
		/// The handle is stored as given and never checked or released by this class, so a stale
		/// handle surfaces only when a property is next read or written.
		/// </summary>
		internal DeviceOptions(IntPtr deviceHandle) {
			this.deviceHandle = deviceHandle;
		}
		/// <summary>
		/// This property is the template for the live properties below: one native call inside try,
		/// the two disposed-state exceptions rewrapped, and the rest rethrown. If the handle
		/// becomes invalid between a successful set and a later get, the get throws
		/// ObjectDisposedException even though the write went through.
		/// </summary>
		public bool AutoTrigger {
			get {
				try {
					// Returning from inside the try means the caller gets either the native result
					// or a translated exception, never a default value.
					return LiveScanExternals.DeviceGetAutoTriggerEnabled(this.deviceHandle);
				} catch (InvalidDeviceException e) {
					// An invalid handle is reported as ObjectDisposedException with the inner
					// exception kept, so callers see a closed device rather than a library error.
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (NotInitializedException e) {
					// Uninitialised state is treated the same as an invalid handle, so callers
					// handle one disposed-object case for both.
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (OutOfMemoryException) {
					// These rethrow clauses list what may escape unchanged; any exception type not
					// caught here also propagates untouched.
					throw;
				} catch (LibraryErrorException) {
					// Keep the catch clauses ordered so that a more derived exception is always
					// listed above its base. C# rejects a catch that follows one for its own base
					// type.
					throw;
				}
			}
			set {
				try {
					// Nothing is read back after the write, so the setter does not confirm that
					// the device kept the value.
					LiveScanExternals.DeviceSetAutoTriggerEnabled(this.deviceHandle, value);
				} catch (InvalidDeviceException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (NotInitializedException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (OutOfMemoryException) {
					throw;
				} catch (LibraryErrorException) {
					throw;
				}
			}
		}
		/// <summary>
		/// Range checks on the still time happen in the native call; this setter lets its
		/// ArgumentException through as is.
		/// </summary>
		public TimeSpan AutoTriggerStillTime {
			get {
				try {
					// Any conversion from native units to TimeSpan lives in LiveScanExternals;
					// this getter adds no rounding or clamping of its own.
					return LiveScanExternals.DeviceGetAutoTriggerStillTime(this.deviceHandle);
				} catch (InvalidDeviceException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (NotInitializedException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (OutOfMemoryException) {
					throw;
				} catch (LibraryErrorException) {
					throw;
				}
			}
			set {
				try {
					LiveScanExternals.DeviceSetAutoTriggerStillTime(this.deviceHandle, value);
				} catch (InvalidDeviceException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (NotInitializedException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (OutOfMemoryException) {
					throw;
				} catch (ArgumentException) {
					throw;
				} catch (LibraryErrorException) {
					throw;
				}
			}
		}
		/// <summary>
		/// The mode is an enum forwarded without an Enum.IsDefined check, so a cast integer reaches
		/// the native layer the same way SlapSpeed values do.
		/// </summary>
		public BandwidthControlMode BandwidthControl {
			get {
				try {
					return LiveScanExternals.DeviceGetBandwidthControlMode(this.deviceHandle);
				} catch (InvalidDeviceException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (NotInitializedException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (OutOfMemoryException) {
					throw;
				} catch (LibraryErrorException) {
					throw;
				}
			}
			set {
				try {
					// The bandwidth setter alone lets InvalidOperationException through, so a mode
					// the device cannot accept in its current state is kept distinct from a
					// disposed device.
					LiveScanExternals.DeviceSetBandwidthControlMode(this.deviceHandle, value);
				} catch (InvalidDeviceException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (InvalidOperationException) {
					throw;
				} catch (NotInitializedException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (OutOfMemoryException) {
					throw;
				} catch (ArgumentException) {
					throw;
				} catch (LibraryErrorException) {
					throw;
				}
			}
		}
		/// <summary>
		/// Read and written through the BlankFrameRecalibration pair of native calls, with the same
		/// two disposed-state mappings as every other bool option.
		/// </summary>
		public bool BlankFrameRecalibration {
			get {
				try {
					return LiveScanExternals.DeviceGetBlankFrameRecalibration(this.deviceHandle);
				} catch (InvalidDeviceException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (NotInitializedException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (OutOfMemoryException) {
					throw;
				} catch (LibraryErrorException) {
					throw;
				}
			}
			// Setter errors surface synchronously from the assignment itself, so a statement such
			// as options.BlankFrameRecalibration = true is where callers must catch
			// ObjectDisposedException.
			set {
				try {
					LiveScanExternals.DeviceSetBlankFrameRecalibration(this.deviceHandle, value);
				} catch (InvalidDeviceException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (NotInitializedException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (OutOfMemoryException) {
					throw;
				} catch (LibraryErrorException) {
					throw;
				}
			}
		}
		/// <summary>
		/// Both accessors use the ButtonsEnabled pair of native calls. A failed set leaves this
		/// object unchanged, since it holds no copy to roll back.
		/// </summary>
		public bool ButtonsEnabled {
			get {
				try {
					return LiveScanExternals.DeviceGetButtonsEnabled(this.deviceHandle);
				} catch (InvalidDeviceException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (NotInitializedException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (OutOfMemoryException) {
					throw;
				} catch (LibraryErrorException) {
					throw;
				}
			}
			set {
				try {
					LiveScanExternals.DeviceSetButtonsEnabled(this.deviceHandle, value);
				} catch (InvalidDeviceException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (NotInitializedException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (OutOfMemoryException) {
					throw;
				} catch (LibraryErrorException) {
					throw;
				}
			}
		}
		/// <summary>
		/// As with every live option, a caller that catches ObjectDisposedException can read
		/// InnerException to tell an invalid handle apart from the uninitialised case.
		/// </summary>
		public bool CalculateDataPresent {
			get {
				try {
					return LiveScanExternals.DeviceGetCalculateDataPresent(this.deviceHandle);
				} catch (InvalidDeviceException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (NotInitializedException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (OutOfMemoryException) {
					throw;
				} catch (LibraryErrorException) {
					throw;
				}
			}
			set {
				try {
					LiveScanExternals.DeviceSetCalculateDataPresent(this.deviceHandle, value);
				} catch (InvalidDeviceException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (NotInitializedException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (OutOfMemoryException) {
					throw;
				} catch (LibraryErrorException) {
					throw;
				}
			}
		}
		/// <summary>
		/// Kept for compatibility only: reading always returns false and writing is ignored, with
		/// no call to the device.
		/// </summary>
		[Obsolete("This property is no longer used.")]
		public bool FastTransition {
			get {
				// Returns a constant before any use of the handle, so unlike the live properties
				// it cannot throw ObjectDisposedException, even on an invalid handle.
				return false;
			}
			// Because assignments are dropped, a value written and then read back always comes out
			// false.
			set {
			}
		}
		/// <summary>
		/// Both accessors use the HidTriggerEnabled pair of native calls, although the property
		/// name is plural.
		/// </summary>
		public bool HidTriggers {
			get {
				try {
					return LiveScanExternals.DeviceGetHidTriggerEnabled(this.deviceHandle);
				} catch (InvalidDeviceException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (NotInitializedException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (OutOfMemoryException) {
					throw;
				} catch (LibraryErrorException) {
					throw;
				}
			}
			set {
				try {
					LiveScanExternals.DeviceSetHidTriggerEnabled(this.deviceHandle, value);
				} catch (InvalidDeviceException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (NotInitializedException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (OutOfMemoryException) {
					throw;
				} catch (LibraryErrorException) {
					throw;
				}
			}
		}
		/// <summary>
		/// Each access is a fresh call on the handle, so repeated reads in a loop each cost a
		/// native round trip.
		/// </summary>
		public bool KeepLightOn {
			get {
				try {
					return LiveScanExternals.DeviceGetKeepLightOn(this.deviceHandle);
				} catch (InvalidDeviceException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (NotInitializedException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (OutOfMemoryException) {
					throw;
				} catch (LibraryErrorException) {
					throw;
				}
			}
			set {
				try {
					LiveScanExternals.DeviceSetKeepLightOn(this.deviceHandle, value);
				} catch (InvalidDeviceException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (NotInitializedException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (OutOfMemoryException) {
					throw;
				} catch (LibraryErrorException) {
					throw;
				}
			}
		}
		/// <summary>
		/// The threshold is passed through without local validation; out-of-range values come back
		/// as ArgumentException from the native call.
		/// </summary>
		public double PlatenClearThreshold {
			get {
				try {
					return LiveScanExternals.DeviceGetPlatenClearThreshold(this.deviceHandle);
				} catch (InvalidDeviceException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (NotInitializedException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (OutOfMemoryException) {
					throw;
				} catch (LibraryErrorException) {
					throw;
				}
			}
			set {
				try {
					// NaN and the infinities are also passed through unscreened.
					LiveScanExternals.DeviceSetPlatenClearThreshold(this.deviceHandle, value);
				} catch (InvalidDeviceException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (NotInitializedException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (OutOfMemoryException) {
					throw;
				} catch (ArgumentException) {
					throw;
				} catch (LibraryErrorException) {
					throw;
				}
			}
		}

		/// <summary>
		/// Backed by the RollOneWay native pair. Like every bool option here, its setter lists only
		/// the disposed-state, memory and library errors.
		/// </summary>
		public bool RollOneWay {
			get {
				try {
					return LiveScanExternals.DeviceGetRollOneWay(this.deviceHandle);
				} catch (InvalidDeviceException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (NotInitializedException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (OutOfMemoryException) {
					throw;
				} catch (LibraryErrorException) {
					throw;
				}
			}
			set {
				try {
					LiveScanExternals.DeviceSetRollOneWay(this.deviceHandle, value);
				} catch (InvalidDeviceException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (NotInitializedException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (OutOfMemoryException) {
					throw;
				} catch (LibraryErrorException) {
					throw;
				}
			}
		}
		/// <summary>
		/// Any SlapSpeed value, including an undefined cast integer, is forwarded; rejection, if
		/// any, shows up as ArgumentException from the setter.
		/// </summary>
		public SlapSpeed SlapSpeed {
			// Inside this class the name SlapSpeed can denote both the property and the enum type.
			// C# resolves this by context, so the getter's return type is the enum.
			get {
				try {
					return LiveScanExternals.DeviceGetSlapSpeed(this.deviceHandle);
				} catch (InvalidDeviceException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (NotInitializedException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (OutOfMemoryException) {
					throw;
				} catch (LibraryErrorException) {
					throw;
				}
			}
			set {
				try {
					LiveScanExternals.DeviceSetSlapSpeed(this.deviceHandle, value);
				} catch (InvalidDeviceException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (NotInitializedException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (OutOfMemoryException) {
					throw;
				} catch (ArgumentException) {
					// The bare throw keeps the original stack trace of a rejected speed.
					throw;
				} catch (LibraryErrorException) {
					throw;
				}
			}
		}
		/// <summary>
		/// This is the last of the live options and follows the same pattern. None of the accessors
		/// share a helper, so a change to the error mapping must be repeated in each accessor of
		/// the class.
		/// </summary>
		public bool SplicerEnabled {
			get {
				try {
					return LiveScanExternals.DeviceGetSplicerEnabled(this.deviceHandle);
				} catch (InvalidDeviceException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (NotInitializedException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (OutOfMemoryException) {
					throw;
				} catch (LibraryErrorException) {
					throw;
				}
			}
			set {
				try {
					LiveScanExternals.DeviceSetSplicerEnabled(this.deviceHandle, value);
				} catch (InvalidDeviceException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (NotInitializedException e) {
					throw new ObjectDisposedException(Norrorel.LiveScan.Properties.Resources.StrDeviceDisposed, e);
				} catch (OutOfMemoryException) {
					throw;
				} catch (LibraryErrorException) {
					throw;
				}
			}
		}
	}
}
