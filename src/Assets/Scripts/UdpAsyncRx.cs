#if !UNITY_WEBGL

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Assets.Scripts
{
    //On Server/client not WebGL
    //This class uses a thread to start a continuous rx of messages from IP side from client. It does not use the inbuilt async model
    public class UdpAsyncRx
    {
        protected UdpClient ClientUDP;
        public ObjectControlCommand latestPosCmd; //used if a client is WebGL to store the next ack deqeue from non-reliable tx

        public List<String> Messages = new List<string>();

        public bool StopWork { get; set; }

        public UdpAsyncRx(UdpClient clientUDP)
        {
            StopWork = false;
            //recommended by msdn see https://docs.microsoft.com/en-us/dotnet/api/system.threading.threadpool.queueuserworkitem?redirectedfrom=MSDN&view=netframework-4.8#overloads
            ClientUDP = clientUDP;
            ThreadPool.QueueUserWorkItem(new WaitCallback(UdpRxThreadHandler));
        }

        public void UdpRxThreadHandler(Object stateInfo)
        {
            LogHandler.Log($"**** UdpAsyncRx START: ");
            while (StopWork == false)
            {
                try
                {
                    IPEndPoint remoteIP = new IPEndPoint(IPAddress.Any, 0);
                    byte[] bytes = ClientUDP.Receive(ref remoteIP);
                    string returnData = Encoding.ASCII.GetString(bytes);

                    LogHandler.Log("UDP from " + remoteIP.ToString() + " is " + returnData);

                    lock (Messages)
                    {
                        Messages.Add(returnData);
                    }
                }
                catch (System.Exception ex)
                {
                    LogHandler.Log($" **** UdpAsyncRx failed: {ex}");
                    break;
                }
            }
            LogHandler.Log($"**** UdpAsyncRx EXIT: ");
        }
    }
}

#endif
