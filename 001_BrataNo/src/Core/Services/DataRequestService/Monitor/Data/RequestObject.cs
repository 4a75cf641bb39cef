/*
 * Groups a Socket, a byte buffer and a StringBuilder into one object so the three can be passed
 * around together; each instance gets its own buffer and builder.
 */
using System.Net.Sockets;
using System.Text;

namespace BrataNo.Core.Services.DataRequestService.Monitor.Data
{
    public class RequestObject
    {
        /// <summary>
        /// Sized from the static BufferSize when the instance is created (1024 by default), so a
        /// later change to BufferSize affects only objects created afterwards.
        /// </summary>
        private byte[] m_buffer = new byte[BufferSize];
        private StringBuilder m_stringBuilder = new StringBuilder();

        public Socket WorkSocket
        {
            get;
            set;
        }

        public static int BufferSize = 1024;

        public byte[] Buffer
        {
            get { return m_buffer; }
            set { m_buffer = value; }
        }

        public StringBuilder StringBuilder
        {
            get { return m_stringBuilder; }
            set { m_stringBuilder = value; }
        }
    }
}
