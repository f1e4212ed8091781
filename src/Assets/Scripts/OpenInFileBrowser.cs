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

        /// <summary>
        /// Folders are opened directly, while any other path is passed with "-R" so Finder reveals
        /// it in its enclosing folder.
        /// </summary>
        public static void OpenInMac(string path)
        {
            bool flag = false;
            string path2 = path.Replace("\\", "/");
            if (Directory.Exists(path2))
            {
                flag = true;
            }
            // Strips surrounding quotes and escapes inner ones, then wraps the whole path in
            // quotes so spaces stay in one argument.
            path2 = path2.Trim('"').Replace("\"", "\\\"");
            if (!path2.StartsWith("\""))
            {
                path2 = "\"" + path2;
            }
            if (!path2.EndsWith("\""))
            {
                path2 += "\"";
            }
            string arguments = (flag ? "" : "-R ") + path2;
            try
            {
                // A Win32Exception, such as when "open" cannot be started, is caught and
                // swallowed, so callers never see a failure.
                Process.Start("open", arguments);
            }
            catch (Win32Exception ex)
            {
                ex.HelpLink = "";
            }
        }


        /// <summary>
        /// A null path is treated as empty, and forward slashes become backslashes before Explorer
        /// sees them.
        /// </summary>
        public static void OpenInWin(string path)
        {
            bool flag = false;
            path = (path ?? "");
            string path2 = path.Replace("/", "\\");
            if (Directory.Exists(path2))
            {
                flag = true;
            }

            try
            {
                // "/root" opens a folder, while "/select" highlights a file in its parent. Inner
                // quotes are removed because the path is wrapped in quotes here.
                Process.Start("explorer.exe", (flag ? "/root,\"" : "/select,\"") + path2.Replace("\"", "") + "\"");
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

            // On an unrecognized OS both launchers are tried, and each swallows its own launch
            // failure.
            OpenInWin(path);
            OpenInMac(path);
        }
    }

}
