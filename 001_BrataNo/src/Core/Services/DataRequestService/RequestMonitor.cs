/*
 * Listens on a loopback UDP port for text requests addressed to the current logon SID and raises
 * SocketRequestReceived with the request part. StartMonitor runs MonitorRequests on a new thread.
 * That thread gets a port from the Windows service, binds the socket, holds a lock file open,
 * posts the first receive and then waits on m_resetEvent. ReceiveCallback parses each datagram and
 * posts the next receive itself. StopMonitor clears the flag, signals the event and joins the
 * thread, whose finally block deletes the lock file.
 */
using BrataNo.Core.Common.CommonTypes.Generic;
using DataRequestService.Monitor.Data;
using BrataNo.Core.Configuration;
using BrataNo.Core.Configuration.Product;
using BrataNo.Core.Logger;
using Utilities.LogonSid;
using BrataNo.Core.WinService;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BrataNo.Core.Services.DataRequestService
{
    public class RequestMonitor
    {
        public EventHandler<GenericEventArgs<string>> SocketRequestReceived;
        public EventHandler PortAssignmentFailed;
        private Thread m_monitorThread;
        private volatile bool m_monitorRunning;
        private static string S2_PROCESS { get { return "JallaTia.exe"; } }
        /// <summary>
        /// Starts unsignalled; in this class only StopMonitor sets it, which is what wakes the
        /// monitor thread from WaitOne.
        /// </summary>
        private ManualResetEvent m_resetEvent = new ManualResetEvent(false);

        private ConfigurationBuilder Configuration { get; set; }

        private ILogger Logger { get; set; }

        private static string Username { get { return "username:"; } }

        public RequestMonitor(ConfigurationBuilder configuration, ILogger logger)
        {
            Configuration = configuration;
            Logger = logger;
        }

        public void StartMonitor()
        {
            if (m_monitorRunning)
            {
                return;
            }

            Logger.LogInformation(this, "Starting socket request monitor ...");

            m_monitorRunning = true;

            m_monitorThread = new Thread(MonitorRequests);
            m_monitorThread.Start();
        }

        public void StopMonitor()
        {
            Logger.LogInformation(this, "Stopping socket request monitor ...");
            // Nothing happens when the thread has already ended, for example after the SID or port
            // lookup failed and MonitorRequests returned early.
            if (m_monitorRunning && m_monitorThread.IsAlive)
            {
                // The flag must be cleared before Set, so that the loop, once woken, sees false
                // and leaves instead of posting another receive.
                m_monitorRunning = false;

                m_resetEvent.Set();

                m_monitorThread.Join();
                Logger.LogInformation(this, "Socket request monitor stopped");
            }
        }

        private void MonitorRequests()
        {
            Logger.LogInformation(this, "Started socket request monitor");

            // Get current user SID
            string userSid = GetLogonSid.getLogonSid();
            if (string.IsNullOrEmpty(userSid))
            {
                Logger.LogError(this, "Unable to retrieve user SID!");
                return;
            }

            int port = -1;
            int retryCount = 0;
            // Each pass waits 100 ms and then asks the service for a port, passing the SID and the
            // configured port; exceptions are logged and the pass is repeated. The counter passes
            // 100 on the 101st attempt, which logs, raises PortAssignmentFailed and leaves the
            // loop, so retries last at least about ten seconds.
            while (port == -1)
            {
                Thread.Sleep(100);
                try
                {
                    using (AAWinService client = new AAWinService())
                    {
                        port = client.GenerateAndSavePort(userSid,
                            Configuration.ApplicationConfiguration.RequestSocketConfiguration.Port.Value);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(this, ex.Message + "; InnerException: " + ex.InnerException?.Message);
                }

                retryCount++;
                if (retryCount > 100)
                {
                    Logger.LogError(this, "Unable to read port storage file");
                    AlertPortAssignmentFailed();
                    break;
                }
            }
            Logger.LogInformation(this, "UDP Port: " + port.ToString());

            if (port == -1)
            {
                return;
            }


            IPEndPoint ep = new IPEndPoint(IPAddress.Loopback, port);
            UdpClient newsock = new UdpClient();
            // ReuseAddress only takes effect when set before Bind; it lets another socket bind the
            // same loopback port.
            newsock.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            newsock.Client.Bind(ep);

            UdpState state = new UdpState();
            state.Client = newsock;
            state.EndPoint = ep;

            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Example: port 5000 gives a name starting "s2aa5000_", followed by the SID and
            // ".lck", inside the company folder under local application data.
            string lckFile = Path.Combine(localAppData, ProductInformation.CompanyName) + "\\" + "s2aa" + port.ToString() + "_" + GetLogonSid.getLogonSid() + ".lck";

            FileStream fs = null;

            try
            {
                // Within the shown code only StopMonitor signals m_resetEvent, so the body
                // normally runs once: it opens the lock file, posts one receive and blocks. Later
                // datagrams are handled by ReceiveCallback re-posting itself.
                while (m_monitorRunning)
                {
                    if (!File.Exists(lckFile))
                    {
                        fs = File.Create(lckFile);
                    }
                    else
                    {
                        fs = new FileStream(lckFile, FileMode.Open);
                    }
                    m_resetEvent.Reset();
                    newsock.BeginReceive(ReceiveCallback, state);
                    m_resetEvent.WaitOne();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(this, ex);
            }
            finally
            {
                if (File.Exists(lckFile))
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                    File.Delete(lckFile);
                }
            }
        }

        public void ReceiveCallback(IAsyncResult ar)
        {
            Logger.LogInformation(this, "Started receiving data from socket");
            UdpState state = (UdpState)ar.AsyncState;
            UdpClient client = state.Client;
            IPEndPoint endPoint = state.EndPoint;

            // EndReceive writes the sender's address into the local endPoint only; state.EndPoint
            // keeps the bound endpoint for the next receive.
            Byte[] bytesReceived = client.EndReceive(ar, ref endPoint);
            if (bytesReceived.Length != 0)
            {
                string receivedText = Encoding.UTF8.GetString(bytesReceived);
                ProcessIncomingMessage(receivedText);
            }
            client.BeginReceive(ReceiveCallback, state);
        }

        /// <summary>
        /// Expects "&lt;request&gt;username:&lt;sid&gt;&lt;EOF&gt;", using the first occurrence of
        /// each marker and ignoring anything after &lt;EOF&gt;. Example:
        /// "openusername:XYZ&lt;EOF&gt;" gives pos 4 and eofPos 16, so the SID is
        /// Remove(16).Substring(13) = "XYZ" and the request is Remove(4) = "open". Messages lacking
        /// either marker, with the markers in the wrong order, or addressed to another SID raise
        /// nothing.
        /// </summary>
        public void ProcessIncomingMessage(string message)
        {
            int eofPos = message.IndexOf("<EOF>");
            int pos = message.IndexOf(Username);
            // The user marker has to stand before the end marker.
            if (eofPos > -1 && pos > -1 && pos < eofPos)
            {
                // Check the current user SID
                string userSid = GetLogonSid.getLogonSid();

                string destUserId = message.Remove(eofPos).Substring(pos + Username.Length);
                Logger.LogInformation(this, "Message received for user : " + destUserId + " with user session ID : " + userSid);
                if (destUserId.Equals(userSid))
                {
                    string request = message.Remove(pos);
                    // A message that begins directly with the user marker has an empty request and
                    // is only logged.
                    if (request.Equals(""))
                    {
                        Logger.LogInformation(this, "Read " + message.Length.ToString() + " bytes from socket. \n Empty UDP message has been received. Making ARP to queues it.  : " + message);
                        return;
                    }
                    Logger.LogInformation(this, "Read " + message.Length.ToString() + " bytes from socket. \n Data : " + message);
                    AlertSocketRequestReceived(request);
                }
            }
        }

        #region Events

        /// <summary>
        /// Runs on the thread-pool thread that executes ReceiveCallback, so handlers cannot assume
        /// they are on the monitor thread or the UI thread.
        /// </summary>
        public void AlertSocketRequestReceived(string message)
        {
            if (SocketRequestReceived != null)
            {
                SocketRequestReceived(this, new GenericEventArgs<string>(message));
            }
        }

        public void AlertPortAssignmentFailed()
        {
            PortAssignmentFailed?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
