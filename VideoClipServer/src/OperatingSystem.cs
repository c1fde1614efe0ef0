namespace VideoClipServer
{
    using System;
    using Microsoft.WindowsAPICodePack.Shell;
    using SafeGuard.Utilities.SystemTools;

    public class OperatingSystem
    {
        public static string GetMyDocumentsFolder()
        {
            // Empty marks "not found yet" so the fallback below runs.
            string myDocumentsFolder = string.Empty;

            // make sure we are running on Windows 7, get the default Windows default saving location path
            if (SafeGuard.Utilities.SystemTools.OperatingSystem.IsWindows7())
            {
                // Opens the library read-only; the using block disposes the shell handle even if
                // reading the save folder throws.
                using (ShellLibrary documentsLibrary = ShellLibrary.Load("Documents", true))
                {
                    // An empty library has no folders to save into, so the default save folder is
                    // only read when the library holds at least one.
                    if (documentsLibrary.Count > 0)
                    {
                        myDocumentsFolder = documentsLibrary.DefaultSaveFolder;
                    }
                }
            }

            // Process failure case and/or Non-Windows 7 case using Environment.Personal (of Environment.SpecialFolder) which
            // is equivalent to "Documents" or library name of Windows 7
            if (string.IsNullOrEmpty(myDocumentsFolder))
            {
                myDocumentsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            return myDocumentsFolder;
        }
    }
}
