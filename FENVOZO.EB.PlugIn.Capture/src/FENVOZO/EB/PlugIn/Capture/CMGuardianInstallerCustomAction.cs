using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration.Install;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace FENVOZO.EB.PlugIn.Capture
{
    /// <summary>
    /// RunInstaller(true) lets the install tooling find this class and call Install, Commit,
    /// Rollback and Uninstall on it.
    /// </summary>
    [RunInstaller(true)]
    public class CMGuardianInstallerCustomAction : Installer
    {
        #region Constants

        #region Parameter names
        const string c_stProgramFilesDirParam = "ProgramFilesDirParam";
        const string c_st3rdPath = "ThirdPartyPath";
        const string c_stPlugInPath = "PlugInPath";
        #endregion

        #region Registry key locations
        const string c_stSubKeyForSystemPath = @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment";
        const string c_stRegForSystemPath = @"HKEY_LOCAL_MACHINE\" + c_stSubKeyForSystemPath;

        const string c_stKeyForSystemPath = "Path";
        /// <summary>
        /// This is a key in the saved state dictionary, not a registry value.
        /// </summary>
        const string c_stPathExisted = "PathExisted"; // contains a boolean value
        #endregion
        #region RegSVR config
        const string c_stRegsvr = "RegSVR32.EXE";
        const string c_stEpiBuilderTLB = "EPIBuilder.tlb";
        #endregion

        #endregion

        #region Global variables

        private char[] pathSeparator;

        #endregion

        #region Win32 interop
        enum SendMessageTimeoutFlags : uint
        {
            SMTO_NORMAL = 0x0,
            SMTO_BLOCK = 0x1,
            SMTO_ABORTIFHUNG = 0x2,
            SMTO_NOTIMEOUTIFNOTHUNG = 0x8
        }
        [DllImport("user32.dll", EntryPoint = "SendMessageTimeout", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr SendMessageTimeout(
            IntPtr hWnd,
            uint Msg,
            UIntPtr wParam,
            string lParam,
            SendMessageTimeoutFlags fuFlags,
            uint uTimeout,
            out UIntPtr lpdwResult);
        #endregion

        #region Dispose function
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        #endregion

        #region Constructors
        
        public CMGuardianInstallerCustomAction()
        {
            InitializeComponent();

            pathSeparator = new char[] { ';' };
        }

        #endregion

        #region Internal functions

        /// <summary>
        /// Call by the installer before "commit" to setup
        /// things like the installdir, we save the path to the third
        /// party folder (LScan) and whether the path already existed in the system path.
        /// </summary>
        /// <param name="stateSaver"></param>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            // The state saver is kept and passed back as savedState in later phases, which have no
            // install parameters. A missing required parameter makes the indexer return null, so
            // ToString throws.
            stateSaver.Add(c_stProgramFilesDirParam, Context.Parameters[c_stProgramFilesDirParam].ToString());
            stateSaver.Add(c_st3rdPath, Context.Parameters[c_st3rdPath].ToString());
            if (Context.Parameters.ContainsKey(c_stPlugInPath))
            {
                stateSaver.Add(c_stPlugInPath, Context.Parameters[c_stPlugInPath].ToString());
            }
            else
            {
                // An empty plug-in path makes RunRegSVR skip registration in both directions.
                stateSaver.Add(c_stPlugInPath, string.Empty);
            }

            // You be sure your state saver dictionary doesn't have these two parameters in it!!
            stateSaver.Add(c_stPathExisted, false);

            // Get the system path
            string stCurPath = (string)Registry.GetValue(c_stRegForSystemPath, c_stKeyForSystemPath, "");
            // Matching is on the exact string, ignoring case only. "C:\App\LScan" and
            // "C:\App\LScan\" count as different entries.
            string[] existingPaths = stCurPath.Split(pathSeparator, StringSplitOptions.RemoveEmptyEntries);

            // Seach for our custom path (case insensitive)
            foreach (string path in existingPaths)
            {
                if (path.ToLower() == BuildLScanPath(stateSaver).ToLower())
                {
                    // Found it!
                    stateSaver[c_stPathExisted] = true;

                    // We got what we needed! his custom action got called once, I don't need to run again!!!
                    return;
                }
            }

            // Didn't find what we're looking for, and we've Installed correctly
            return;
        }

        public override void Commit(IDictionary savedState) 
        {
            base.Commit(savedState);

            ValidateSavedState(savedState);

            // The folder goes at the front of Path, so it is searched before every existing entry.
            if (!(bool)savedState[c_stPathExisted])
            {
                // Retrieve the system path to add it!!
                string stCurPath = GetPath();

                string stNewSystemPath = string.Empty;

                if (stCurPath.Length != 0)
                {
                    //   format:  c_stProgramFilesDirParam + c_st3rdPath + ";" + curPath;
                    stNewSystemPath = string.Format("{0};{1}", BuildLScanPath(savedState), stCurPath);
                }
                else
                {
                    // With an empty Path, no trailing ';' is written.
                    stNewSystemPath = BuildLScanPath(savedState);
                }

                // Register the new path into the system
                SetPath(stNewSystemPath);
            }

            // The plug-in is registered even when the folder was already on Path.
            RunRegSVR(savedState, false);
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);

            // Nothing is unregistered here because registration happens only in Commit. Commit may
            // not have run, so RemovePath may find nothing to drop, but Path is still rewritten
            // without empty entries.
            ValidateSavedState(savedState);

            DeletePath(savedState);
        }

        /// <summary>
        /// Removes the third party subpath from the system path. Does not do
        /// this if the path existed before install
        /// </summary>
        /// <param name="savedState"></param>
        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            
            ValidateSavedState(savedState);

            RunRegSVR(savedState, true);

            DeletePath(savedState);
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// Gets the system wide Path as stored, its variable references (such as %SystemRoot%) unexpanded
        /// </summary>
        private static string GetPath()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(c_stSubKeyForSystemPath))
            {
                return (string)key.GetValue(c_stKeyForSystemPath, "", RegistryValueOptions.DoNotExpandEnvironmentNames);
            }
        }

        /// <summary>
        /// Sets the system wide Path environment string
        /// uses the HLKM/SYSTEM/CurrentControlSet/Control/Session Manager/Environment/Path registry key
        /// </summary>
        /// <param name="newPath"></param>
        private static void SetPath(string newPath)
        {
            // Set the path key, keeping it expandable as Windows stores it
            Registry.SetValue(c_stRegForSystemPath, c_stKeyForSystemPath, newPath, RegistryValueKind.ExpandString);

            // Notifies other programs of the change
            IntPtr HWND_BROADCAST = new IntPtr(0xffff);

            const uint WM_SETTINGCHANGE = 0x1a;
            UIntPtr result;

            // Tells top-level windows to reload the environment. SMTO_ABORTIFHUNG and the 5000 ms
            // limit keep a hung window from stalling the install. The result is ignored.
            SendMessageTimeout(HWND_BROADCAST, WM_SETTINGCHANGE, UIntPtr.Zero, "Environment", SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, 5000, out result);
        }

        private static void RunRegSVR(IDictionary savedState, bool fUnregister)
        {
            // Skip RegSVR if there is no UI.
            if (((string)savedState[c_stPlugInPath]).Length == 0)
            {
                return;
            }

            Process RegProcess = null;

            try
            {
                // For example, "C:\App\" and "Plug.dll" with fUnregister give: /S /U
                // "C:\App\Plug.dll". /S suppresses regsvr32's message boxes.
                string sArgs = string.Format("/S{0} \"{1}{2}\"", fUnregister ? " /U" : "", savedState[c_stProgramFilesDirParam], savedState[c_stPlugInPath]);

                ProcessStartInfo info = new ProcessStartInfo(c_stRegsvr, sArgs);

                // This environment was taken when this process started, so it lacks Commit's
                // registry change. The folder is added here, for the child process only, so
                // libraries in it can be found while the component loads.
                StringDictionary EnvVariables = info.EnvironmentVariables;
                string curEnvPath = EnvVariables[c_stKeyForSystemPath];

                string newSystemPath = string.Empty;

                if (curEnvPath.Length != 0)
                {
                    //   format:  c_stProgramFilesDirParam + c_st3rdPath + ";" + curPath;
                    newSystemPath = string.Format("{0};{1}", BuildLScanPath(savedState), curEnvPath);
                }
                else
                {
                    newSystemPath = BuildLScanPath(savedState);
                }

                EnvVariables[c_stKeyForSystemPath] = newSystemPath;

                // Must be false, or the modified environment is not passed to the child.
                info.UseShellExecute = false;

                RegProcess = Process.Start(info);
            }
            catch (Win32Exception ex)
            {
                throw new InstallException(string.Format("Failed to run: \"{0}{1}\"", savedState[c_stProgramFilesDirParam], c_stRegsvr), ex);
            }

            // Waits with no time limit for regsvr32 to finish.
            while (!RegProcess.HasExited)
            {
                Thread.Sleep(100);
            }

            // Check the exit code
            int exitCode = RegProcess.ExitCode;
            RegProcess.Dispose();
            if (exitCode != 0)
            {
                // Throwing InstallException makes the installer treat this phase as failed.
                throw new InstallException("The installer failed to register the plug-in, please contact your application vendor");
            }
        }

        private void DeletePath(IDictionary savedState)
        {
            // This will only delete the paths if it was not found in the first place
            // so we don't destroy someone else's work
            if (!(bool)savedState[c_stPathExisted])
            {
                string stCurPath = GetPath();

                SetPath(RemovePath(stCurPath, BuildLScanPath(savedState)));
            }
        }

        /// <summary>
        /// Removes a path from a list of ';'-separated paths
        /// </summary>
        /// <param name="stCurPath"></param>
        /// <param name="stPathToRemove"></param>
        private string RemovePath(string stCurPath, string stPathToRemove)
        {
            string newPath = string.Empty;
            string[] stored = stCurPath.Split(pathSeparator, StringSplitOptions.RemoveEmptyEntries);

            // Skip the path to remove and insert the rest
            foreach (string path in stored)
            {
                // Every case-insensitive match is dropped, including duplicates, and empty entries
                // vanish. For example, "A;;B;a" minus "a" gives "B".
                if (path.ToLower() != stPathToRemove.ToLower())
                {
                    if (newPath.Length > 0)
                    {
                        newPath += ';';
                    }

                    newPath += path;
                }
            }

            // This is empty if nothing remains.
            return newPath;
        }

        private static void ValidateSavedState(IDictionary savedState)
        {
            if (savedState == null)
                throw new ArgumentException();
            // Only these two keys are checked. Install adds all four keys when it completes.
            if (!savedState.Contains(c_stProgramFilesDirParam))
                throw new ArgumentException();
            if (!savedState.Contains(c_stPathExisted))
                throw new ArgumentException();
        }

        /// <summary>
        /// The parts are joined with no separator, so the first must end in '\' or the second start
        /// with one. For example, "C:\App\" + "LScan" gives "C:\App\LScan".
        /// </summary>
        public static string BuildLScanPath(IDictionary savedState)
        {
            return string.Format("{0}{1}", savedState[c_stProgramFilesDirParam],
                                           savedState[c_st3rdPath]);
        }
        #endregion

    }
}
