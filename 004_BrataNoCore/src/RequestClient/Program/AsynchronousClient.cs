using BrataNo.Core.Common.RegistryAccess;
using BrataNo.Core.RequestClient.Program.Common;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Principal;
using System.Text;
using System.Threading;

namespace BrataNo.Core.RequestClient.Program
{
    /// <summary>
    /// Sends requests to the client on the loopback interface; every payload ends with the current
    /// logon SID and an "&lt;EOF&gt;" marker.
    /// </summary>
    public class AsynchronousClient
    {
        // ManualResetEvent instances signal completion.  
        private static ManualResetEvent connectDone =
            new ManualResetEvent(false);
        private static ManualResetEvent sendDone =
            new ManualResetEvent(false);
        private static ManualResetEvent receiveDone =
            new ManualResetEvent(false);

        // The response from the remote device.  
        private static string response = string.Empty;

        static string Prefix { get { return "elmerixhub://"; } }

        /// <summary>
        /// Read from app settings on each access; a missing or non-numeric PORT value throws.
        /// </summary>
        static int Port { get { return int.Parse(ConfigurationManager.AppSettings["PORT"]); } }

        public static int GetPort()
        {
            return Port;
        }

        /// <summary>
        /// Used for the start-up path. It strips the prefix and trims the same way as SendData,
        /// then appends "username:&lt;sid&gt;&lt;EOF&gt;". A null argument throws.
        /// </summary>
        public static string PrepareData(string data)
        {
            // Check if data is preceded by protocol, if yes then remove it
            if (data.StartsWith(Prefix))
            {
                data = data.Substring(Prefix.Length);

                int length = data.Length;

                // Strings of a length not evenly divisible by 4 but with a remainder of 1 have AA have an invalid Base64 Redirect
                // strings of length 1+X*4 have incorrect arguments for some reason
                // This code strips off the 1 character extra from the Base64 string to fix that problem
                if (length % 4 == 1)
                {
                    data = data.Remove(length - 1);
                }
            }

            // Append logon sid to end of request
            string logonSid = Utilities.LogonSid.GetLogonSid.getLogonSid();

            return data + "username:" + logonSid + "<EOF>";
        }

        /// <summary>
        /// Failures are logged, never thrown. The logon-SID suffix is added by Send(UdpClient,
        /// ...), so data here must not already carry it.
        /// </summary>
        public static void SendData(string data, int port, bool startInProgress)
        {
            try
            {
                // Check if data is preceded by protocol, if yes then remove it
                if (data.StartsWith(Prefix))
                {
                    data = data.Substring(Prefix.Length);

                    int length = data.Length;

                    // Strings of a length not evenly divisible by 4 but with a remainder of 1 have AA have an invalid Base64 Redirect
                    // strings of length 1+X*4 have incorrect arguments for some reason
                    // This code strips off the 1 character extra from the Base64 string to fix that problem
                    if (length % 4 == 1)
                    {
                        data = data.Remove(length-1);
                    }
                }

                // Create a UDP client.  
                using UdpClient client = new UdpClient();

                EventLog.WriteEntry(EventLoggerCommons.S2REQUESTCLIENT_LOG_SOURCE, "Port number: " + port.ToString(), EventLogEntryType.Information);

                // Connect to the local host  
                var endPoint = new IPEndPoint(IPAddress.Loopback, port);
                
                // Connect the client to ensure messages are sent to the correct port
                client.Connect(endPoint);

                try 
                {
                    // Send an empty packet.
                    // We have to send at least one packet to the server to ensure the server knows the client's port number so that it can send back responses to real calls
                    // Without sending this dummy packet we would never receive responses from 'real' calls that are using random ports, after this packet is sent the server knows
                    // We then wait a little while to ensure the packet has time to send
                    // Also ARP clears its shared queues after a set timeout, so this first packet also kicks off that timer countdown before we begin sharing resources
                    string enableARPDelay = RegistryReader.ReadFromRegistry(RegistryConstants.ElmerixRegistryRoot, RegistryConstants.UseARPDelay);

                    // The empty packet is sent only when the UseARPDelay registry value is exactly
                    // "1". A failure in this step is only a warning, and the real request is still
                    // sent.
                    if (!string.IsNullOrEmpty(enableARPDelay))
                    {
                        enableARPDelay = enableARPDelay.ToLower();
                        
                        if (enableARPDelay.Equals("1"))
                        {
                            EventLog.WriteEntry(EventLoggerCommons.S2REQUESTCLIENT_LOG_SOURCE, "Sending empty UDP message to the client. Making ARP to queues it.", EventLogEntryType.Information);

                            // Send dummy part one message to the client
                            Send(client, "");

                            // wait 300 ms
                            Thread.Sleep(300);
                        }
                    }
                }
                catch (Exception x)
                {
                    EventLog.WriteEntry(EventLoggerCommons.S2REQUESTCLIENT_LOG_SOURCE, "Error reading registry / Sending empty UDP message. Exception message: " + x.Message, EventLogEntryType.Warning);
                }

                // Send the data through the socket.  
                Send(client, data);

                // Release the socket.  
                client.Close();

           }
            catch (Exception e)
            {
                EventLog.WriteEntry(EventLoggerCommons.S2REQUESTCLIENT_LOG_SOURCE, e.ToString(), EventLogEntryType.Error);
            }

        }

        /// <summary>
        /// Signals connectDone on failure as well, so a waiter is never left blocked.
        /// </summary>
        private static void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object.  
                Socket client = (Socket)ar.AsyncState;

                // Complete the connection.  
                client.EndConnect(ar);

                EventLog.WriteEntry(EventLoggerCommons.S2REQUESTCLIENT_LOG_SOURCE, "Socket connected to " + client.RemoteEndPoint.ToString(), EventLogEntryType.Information);

                // Signal that the connection has been made.  
                connectDone.Set();
            }
            catch (Exception e)
            {
                EventLog.WriteEntry(EventLoggerCommons.S2REQUESTCLIENT_LOG_SOURCE, e.ToString(), EventLogEntryType.Error);
                connectDone.Set();
            }
        }

        private static void Send(TcpClient client, string data)
        {
            // Convert the string data to byte data using UTF8 encoding.  
            byte[] byteData = Encoding.UTF8.GetBytes(data);

            // Send the data to the remote device.  
            client.GetStream().Write(byteData, 0, byteData.Length);
        }

        private static void Send(Socket client, string data)
        {
            // Convert the string data to byte data using UTF8 encoding.  
            byte[] byteData = Encoding.UTF8.GetBytes(data);

            // Begin sending the data to the remote device.  
            client.BeginSend(byteData, 0, byteData.Length, SocketFlags.None,
                new AsyncCallback(SendCallback), client);
        }

        /// <summary>
        /// Every UDP payload ends in "username:&lt;sid&gt;&lt;EOF&gt;"; the receiver depends on
        /// this marker. The identity name is used only for the log line.
        /// </summary>
        private static void Send(UdpClient client, string data)
        {
            string name = WindowsIdentity.GetCurrent().Name;
            string logonSid = Utilities.LogonSid.GetLogonSid.getLogonSid();
            byte[] byteData = Encoding.UTF8.GetBytes(data + "username:" + logonSid + "<EOF>");

            EventLog.WriteEntry(EventLoggerCommons.S2REQUESTCLIENT_LOG_SOURCE, "Sending request to user : " + name + " with user session ID : " + logonSid, EventLogEntryType.Information);

            // Send the data to the remote device.  
            client.Send(byteData, byteData.Length);
        }

        /// <summary>
        /// On failure, sendDone is not signalled; the error is only logged.
        /// </summary>
        private static void SendCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object.  
                Socket client = (Socket)ar.AsyncState;

                // Complete sending the data to the remote device.  
                int bytesSent = client.EndSend(ar);
                EventLog.WriteEntry(EventLoggerCommons.S2REQUESTCLIENT_LOG_SOURCE, "Sent " + bytesSent + " bytes to server.", EventLogEntryType.Information);

                // Signal that all bytes have been sent.  
                sendDone.Set();
            }
            catch (Exception e)
            {
                EventLog.WriteEntry(EventLoggerCommons.S2REQUESTCLIENT_LOG_SOURCE, e.ToString(), EventLogEntryType.Error);
            }
        }
    }
}
