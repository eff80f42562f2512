/*
 * Sends a capture event to the host callback only when it implements IEPICaptureCallback2, then
 * logs the event type. Failures in either step are swallowed so reporting cannot break a capture.
 */
using System;
using EPIBUILDER;

namespace EPIUtils
{
	static class CaptureEventUtils
	{
		public static void LogEPIEvent(EPIEventType eventType, Object oSource, Object oInfo, IEPICaptureCallback callback, EPIDebugLog log)
		{
			try
			{
				if (callback is IEPICaptureCallback2)
				{
					EPIEvent epiEvent = new EPIEventClass();
					epiEvent.Event = eventType;
					if (oSource != null)
						epiEvent.Source = oSource.GetType().GUID;
					epiEvent.Info = oInfo;
					((IEPICaptureCallback2)callback).CaptureEvent(epiEvent);
				}
			}
			catch { }													   // Errors here should be invisible to the plug-in

			try
			{
				if (log != null)
					log.Write("EPICaptureEvent: {0}", eventType);
			}
			catch { }
		}
	}
}
