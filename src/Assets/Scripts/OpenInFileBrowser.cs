/*
 * Opens a path in the desktop file browser, picking the command from the OS name Unity reports.
 * Open tries Windows first, then Mac OS, and when neither name matches it runs both variants in
 * turn. Each variant normalizes the slashes and checks whether the path is an existing folder. A
 * folder is opened itself; any other path is shown selected inside its parent. A Win32Exception
 * from starting the process is caught and not rethrown.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using UnityEngine;

namespace Assets.Scripts
{
    public static class OpenInFileBrowser
    {
        public static bool IsInMacOS
        {
            get
            {
                // The match can fall anywhere in Unity's free-form OS description, not just at its
                // start.
                return SystemInfo.operatingSystem.IndexOf("Mac OS") != -1;
            }
        }

        public static bool IsInWinOS
        {
            get
            {
                return SystemInfo.operatingSystem.IndexOf("Windows") != -1;
            }
        }

        public static void Test()
        {
            UnityEngine.Debug.Log("Application.persistentDataPath: " + Application.persistentDataPath);
            LogHandler.LogWarning("Application.persistentDataPath: " + Application.persistentDataPath);
            OpenInFileBrowser.Open(Application.persistentDataPath);
        }

        public static void OpenInMac(string path)
        {
            bool isFolder = false;
            string macPath = path.Replace("\\", "/");
            if (Directory.Exists(macPath))
            {
                isFolder = true;
            }
            // Outer quotes are stripped and inner ones escaped, then one pair is added so a path
            // with spaces reaches open as a single argument.
            macPath = macPath.Trim('"').Replace("\"", "\\\"");
            if (!macPath.StartsWith("\""))
            {
                macPath = "\"" + macPath;
            }
            if (!macPath.EndsWith("\""))
            {
                macPath += "\"";
            }
            // Folders open directly; for any other path, -R makes open reveal the item in Finder
            // instead of launching it.
            string arguments = (isFolder ? "" : "-R ") + macPath;
            try
            {
                Process.Start("open", arguments);
            }
            catch (Win32Exception ex)
            {
                ex.HelpLink = "";
            }
        }


        public static void OpenInWin(string path)
        {
            bool isFolder = false;
            // A null path becomes empty so that the Replace calls below do not throw.
            path = (path ?? "");
            string winPath = path.Replace("/", "\\");
            if (Directory.Exists(winPath))
            {
                isFolder = true;
            }

            try
            {
                // /root, opens the folder as the view root, while /select, opens the parent with
                // the item highlighted. Inner quotes are removed because the whole path is wrapped
                // in one pair.
                Process.Start("explorer.exe", (isFolder ? "/root,\"" : "/select,\"") + winPath.Replace("\"", "") + "\"");
            }
            catch (Win32Exception ex)
            {
                ex.HelpLink = "";
            }
        }

        public static void Open(string path)
        {
            if (IsInWinOS)
            {
                OpenInWin(path);
                return;
            }

            if (IsInMacOS)
            {
                OpenInMac(path);
                return;
            }

            // Each call catches its own Win32Exception, so the second attempt still runs if the
            // first fails to start.
            OpenInWin(path);
            OpenInMac(path);
        }
    }

}
