using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Assets.Scripts;
using IngameDebugConsole;
using UnityEngine;

namespace Assets.Scripts
{
    public class LogHandler
    {
        enum LogType
        {
            Normal,
            Warning,
            Error
        }

        // strategy is client logs are held in these structures, note we have multiple clients active in debug mode at times
        private static Dictionary<string, Dictionary<int, string>> clientEmails;
        public const long TicksPerMillisecond = 10000;


        static bool SendingLogs;


        public static string ReduceFileName(string fileName)
        {
            int index = fileName.LastIndexOf('\\');
            if( index < 0)
                index = fileName.LastIndexOf('/');

            if( index < 0)
                return fileName;

            string reducedFileName = fileName.Substring(index + 1);

            index = reducedFileName.LastIndexOf('.');
            if(index < 0)
                return reducedFileName;

            return reducedFileName.Substring(0, index);
        }
        public static void Assert(bool assertion, string msg, [CallerLineNumber]int line = 0, [CallerFilePath]string file = "", [CallerMemberName]string member = "") 
        {
			if(!assertion)
                Log(LogType.Error, msg, file, member, line);
            return;
        }

        public static void Assert(bool assertion, [CallerLineNumber]int line = 0, [CallerFilePath]string file = "", [CallerMemberName]string member = "") 
        {
			if(!assertion)
                Log(LogType.Error, "Assertion Failure", file, member, line);
            return;
        }

        public static void LogError(string msg, [CallerFilePath]string file = "", [CallerMemberName]string member = "", [CallerLineNumber]int line = 0) 
        {
            Log(LogType.Error, msg, file, member, line);
        }

        public static void LogWarning(string msg, [CallerFilePath]string file = "", [CallerMemberName]string member = "", [CallerLineNumber]int line = 0) 
        {
            Log(LogType.Warning, msg, file, member, line);
        }


        public static void Log(string msg, [CallerFilePath]string file = "", [CallerMemberName]string member = "", [CallerLineNumber]int line = 0) 
        {
            Log(LogType.Normal, msg, file, member, line);
        }

        public static string CurrentUTCtag()
        {
            long timeSpan = DateTime.UtcNow.Ticks >> 24;

            // bitwise & to get only the last 20bits of the ticks
            timeSpan &= 0xfffff;

            // adding on ms for accurate sequencing, we need to preserve the leading zeros, so we add a leading bit
            // the normally incremental 20 bits of tick is our base number, 0xfffff (   1048575) , then the msec number to follow
            string formattedTimeSpan = string.Format("{0:x}", timeSpan + 0x100000 ).Substring(1);

            return  formattedTimeSpan;

        }

        static void Log(LogType type, string msg, string file, string member, int line) 
        {
            if(!GameParameters.cClientLogging && !PersistentData.IsPlayerAdmin)
            {
                // disabled for release default!
                return;
            }

            string utcTag = CurrentUTCtag();

            string timestamp = string.Format("{0}/{1}/{2}", Time.fixedTime, Time.fixedUnscaledTime, utcTag);

            file = ReduceFileName(file);
            string message = string.Format( "({0}/{1}.{2}) {3}", timestamp, file, line, msg );

            switch(type)
            {
            case LogType.Normal:
                {
                    Debug.Log("("+message);
                }
                break;
            case LogType.Warning:
                {
                    Debug.LogWarning("*W:("+message);
                }
                break;
            case LogType.Error:
                {
                    Debug.LogError("*E:("+message);
                }
                break;
            }

            return;
        }

        public static bool PhoneHome(string body)
        {
            LogHandler.Log("PhoneHome() email request");
            int success = 0;

            if(success != 0)
            {
                GameController.instance.SendBroadcastMsg("Logs emailed");
            }
            else
            {
                GameController.instance.SendBroadcastMsg("Logs email Failed!");
            }

            return success != 0;
        }

        static void AddEmail(string id, int threadNum, int ThreadSize, string email)
        {
            Dictionary<int, string> aThread;
            if(clientEmails.ContainsKey(id) == false)
            {
                aThread = new Dictionary<int, string>(ThreadSize);
                LogWarning("New client thread started " + id);
                clientEmails.Add(id, aThread);
            }
            else
            {
                aThread = clientEmails[id];
            }

            LogWarning("Adding email thread "+ id + " threadNum " + threadNum + " threadSize " + ThreadSize);
            aThread.Add(threadNum, email);
        }

        static bool IsThreadFull(string id, int threadSize)
        {
            Dictionary<int, string> aThread= clientEmails[id];
            return aThread != null && aThread.Count == threadSize;
        }

        static string GetCleanedupServerLogs()
        {
            // minimalize the server logs in favor of the client logs
            // but the client may not be a good source of server timeline

            string aLog = DebugLogManager.Instance.GetAllLogs();
            DebugLogManager.Instance.ClearLogs();
            aLog = System.Text.RegularExpressions.Regex.Replace(aLog, @"{""[Cc]urrentGameState"":""StandingBy.+", string.Empty);
            aLog = System.Text.RegularExpressions.Regex.Replace(aLog, @"{""[Cc]urrentGameState"":""Active.+", string.Empty);
            aLog = System.Text.RegularExpressions.Regex.Replace(aLog, @"Operation: Continue, Maintenance.+", string.Empty);
            aLog = System.Text.RegularExpressions.Regex.Replace(aLog, @"Timer:.+Max:.+", string.Empty);
            aLog = System.Text.RegularExpressions.Regex.Replace(aLog, "\r", "\n");
            aLog = System.Text.RegularExpressions.Regex.Replace(aLog, @"\n{2,}", "\n");
            return aLog;

        }

        static bool SendMail(string host, string aFrom, string aTo, string aSubject, string aBody, string file, string aPassword)
        {
            return false;
        }

        public static void SendLogToserver() 
        {
            // email disabled, posible lack of app authentication, just send a debugLogLocal event to the local server for log scrapping
            // this will just NOT work in browser mode

            if (SendingLogs)
            {
                LogWarning("Already Sending logs");
                return;
            }

            SendingLogs = true;
            LogWarning("Logs being sent to server " + DateTime.Now + " Server IP: " + PersistentData.ServerIP);
            string aLogs = DebugLogManager.Instance.GetAllLogs();

            aLogs = System.Text.RegularExpressions.Regex.Replace(aLogs, @"\r\n", "\n");
            aLogs = System.Text.RegularExpressions.Regex.Replace(aLogs, @"\n{2,}", "\n");

            aLogs = aLogs + "\n\n*** CLIENT LOG END ***\n\n";

            string playerName = "unknown player name";
            if (GameController.instance.PlayerShipID >= 0)
                playerName = GameController.instance.PlayerNames[GameController.instance.PlayerShipID];

            string platform = "** Desktop **";
#if UNITY_EDITOR
            platform = "** Desktop **";
#elif UNITY_WEBGL
            platform = "** Browser **";
#endif


            System.Text.StringBuilder systemInfo = new System.Text.StringBuilder(String.Empty);
            systemInfo.AppendFormat("Operation System:  {0}\n", Environment.OSVersion);
            systemInfo.AppendFormat("Processor Architecture:  {0}\n", Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE"));
            systemInfo.AppendFormat("Processor Model:  {0}\n", Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER"));
            systemInfo.AppendFormat("Processor Level:  {0}\n", Environment.GetEnvironmentVariable("PROCESSOR_LEVEL"));
            systemInfo.AppendFormat("SystemDirectory:  {0}\n", Environment.SystemDirectory);
            systemInfo.AppendFormat("ProcessorCount:  {0}\n", Environment.ProcessorCount);
            systemInfo.AppendFormat("UserDomainName:  {0}\n", Environment.UserDomainName);
            systemInfo.AppendFormat("UserName: {0}\n", Environment.UserName);

            var serverIP = "\nSearch this log for \"Server IP\" for other servers this client was connected to.";
            serverIP = serverIP + "\nCurrent Server IP: " + PersistentData.ServerIP + "\n";

            string LogEmail = serverIP + string.Format("\nLocal timestamp: {0}\nPlayerName: ** {1} **\nPlatform: {2}\nClient Version: {3}\nServer version: {4}\n\n++++++++++++++\n{5}\n{6}\n"
                , DateTime.Now, playerName, platform, GameVersion.sGameVersion, PersistentData.ServerVersion,  systemInfo.ToString(), aLogs);
            LogEmail += "\n--------------------END------------------------------\n\n";
            //  the log is sent in packs of at most 8000 characters
            string bodyBalance = LogEmail;
            int LogSize = LogEmail.Length;
            int numPack = LogSize / 8000 + (LogSize % 8000 == 0 ? 0 : 1);
            int packNum = 0;

            string subject = string.Format("FinalPilot Client Log {0} {1}", PersistentData.ServerIP, DateTime.UtcNow);
            do
            {
                LogEmail = bodyBalance;
                bodyBalance = string.Empty;
                if (LogEmail.Length > 8000)
                {
                    // snip the remainder out that is too big and send that as a new email
                    // and break that in two using the  8000 char rule again
                    bodyBalance = LogEmail.Substring(8000);
                    LogEmail = LogEmail.Substring(0, 8000);
                    LogEmail += "\n...more...\n";
                }
                LogEmail = string.Format("LogSize {0} of {1}\n{2}", LogEmail.Length, LogSize, LogEmail);
                packNum += 1;


                string packSubject = string.Format("{0} ({1} of {2})", subject, packNum, numPack);
                LogHandler.LogWarning("Setting up log email " + packSubject);

                GameController.instance.TransmitString("LOG:"+packSubject+"\n"+LogEmail);
            }
            while (bodyBalance.Length > 0);


            LogWarning("Logs sent to server " + DateTime.Now);
            SendingLogs = false;
            if (GameController.instance != null && GameController.instance.CameraFollowID >= 0)
            {
                var ship = (Ship) GameController.instance.AllSpaceGameObjects[GameController.instance.CameraFollowID];
                if (ship != null)
                {
                    ship.PlayVictorySound();
                }
            }
        }


    }
}
