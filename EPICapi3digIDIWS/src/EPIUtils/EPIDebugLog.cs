/*
 * Writes debug trace messages through an EPIBUILDER error object, and only when a registry debug
 * value for the given name is non-zero; otherwise each write does nothing. The constructor checks
 * the flag and creates the object. StartLog points the object's log at a text file in the common
 * documents folder. The Write overloads format each message, echo it to the console and send it as
 * an info trace. Every instance method swallows its own exceptions, so logging never throws to the
 * caller.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Win32;

namespace EPIUtils
{
	class EPIDebugLog
	{
		/// <summary>
		/// Key path read under both the current-user and local-machine hives.
		/// </summary>
		private const string stDebugRegKey = "Software\\CalveRio Systems\\EPIBUILDER\\6\\Debug";
		private const int CSIDL_COMMON_DOCUMENTS = 0x002e;
		private const int cchMaxPath = 260;

		/// <summary>
		/// Null when debugging is off; each instance method checks it before tracing.
		/// </summary>
		private EPIBUILDER.IGAError gaerror = null;

		[System.Runtime.InteropServices.DllImport("shell32.dll")]
		static extern uint SHGetFolderPathW(
			[System.Runtime.InteropServices.In] uint hwnd,
			[System.Runtime.InteropServices.In] int csidl,
			[System.Runtime.InteropServices.In] uint hToken,
			[System.Runtime.InteropServices.In] uint dwFlags,
			[System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string pszPath
		);

		public EPIDebugLog(string stRegValue)
		{
            try
            {
                // Any exception here is swallowed, so construction never fails.
                if (QueryDebugFlag(stRegValue))
                {
                    this.gaerror = new EPIBUILDER.GAErrorClass();
                    gaerror.Initialize();
                }
            }catch(Exception){
            }

		}

		// Determines whether or not registry indicates that we should
		// output debugging information
		public static bool QueryDebugFlag(string stFlag)
		{
			int iFlag = 0;
			string stKey;

			// Check registry
			stKey = "HKEY_CURRENT_USER\\" + stDebugRegKey;
			// GetValue returns null when the key is missing and the default 0 when the value is
			// missing. The machine hive is read only when the user value is zero or absent; for
			// example, user 0 and machine 1 gives true.
			object obj = Registry.GetValue(stKey, stFlag, 0);
			iFlag = (obj == null) ? 0 : (int)obj;

			// Check registry
			if (iFlag == 0)
			{
				stKey = "HKEY_LOCAL_MACHINE\\" + stDebugRegKey;
				obj = Registry.GetValue(stKey, stFlag, 0);
				iFlag = (obj == null) ? 0 : (int)obj;
			}

			return (iFlag != 0);
		}
		
		public void StartLog() {
            try
            {
                if(gaerror != null)
                {
                    string path = new string('\0', cchMaxPath);
                    SHGetFolderPathW(0,
                                     CSIDL_COMMON_DOCUMENTS,
                                     0,
                                     0,
                                     path);
                    path = path.Trim('\0');
                    // The trace file goes in the common documents folder.
                    path = System.IO.Path.Combine(path, "EPITraceLog.txt");
                    gaerror.SetLogOptions(EPIBUILDER.GALogFlag.GALOGFLAG_FILE, path);
                }
            }
            catch (Exception)
            {
            }
		}
		
		public void Write(string stFormat, params object[] args)
		{
            try
            {
                if (gaerror != null)
                {
                    // Formatting happens only when tracing is on, and a bad format string is
                    // swallowed.
                    string s = string.Format(stFormat, args);
                    Console.WriteLine(s);
                    gaerror.TraceMessage(EPIBUILDER.GATraceCategory.GATRACE_INFO, s);
                }

            }
            catch (Exception)
            {
            }
		}
		
		public void Write(Exception ex) 
		{
            try
            {
                // Logs the full message chain and the stack trace, then, if the innermost
                // exception differs, its chain and stack trace too. A null exception logs only a
                // placeholder.
                Write("Exception: {0}", GetExceptionMessage(ex));

                if (ex != null)
                {
                    Write(ex.StackTrace);

                    Exception exRoot = ex.GetBaseException();
                    if (exRoot != null && exRoot != ex)
                    {
                        Write("Root cause: {0}", GetExceptionMessage(exRoot));
                        Write(exRoot.StackTrace);
                    }
                }
            }
            catch (Exception)
            {
            }
		}

		public void WriteAssemblyVersion()
		{
            try
            {
                if (this.gaerror != null)
                {
                    // GetCallingAssembly gives the assembly that called this method, not the one
                    // holding this class.
                    Assembly a = Assembly.GetCallingAssembly();
                    AssemblyName n = a.GetName();
                    this.Write("EPI .NET assembly {0} {1}", n.Name, n.Version);
                }
            }
            catch (Exception)
            {
            }
		}

		// Recursively gets the complete message for an exception
		private string GetExceptionMessage(Exception ex) 
		{
			// Each level gives its type name and message, with inner levels on new lines, e.g.
			// "Exception: outer\nIOException: inner".
			string stMessage = "";

			if (ex == null) 
			{
				stMessage = "(null exception object)";
			}
			else
			{
				stMessage = string.Format("{0}: ", ex.GetType().Name);
				stMessage += ex.Message;

				if (ex.InnerException != null)
				{
					stMessage += "\n" + GetExceptionMessage(ex.InnerException);
				}
			}

			return stMessage;
		}

	}
}
