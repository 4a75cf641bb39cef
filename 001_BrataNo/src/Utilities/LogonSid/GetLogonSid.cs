using System;
using System.Runtime.InteropServices;

namespace Utilities.LogonSid
{
    /// <summary>
    /// The logon SID (the token group flagged SE_GROUP_LOGON_ID, "S-1-5-5-x-y") of the current
    /// process, or of the process owning a thread; string.Empty when it cannot be read.
    /// </summary>
    public class GetLogonSid
    {
        private const uint TOKEN_QUERY = 0x0008;
        private const uint THREAD_QUERY_INFORMATION = 0x0040;
        private const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;
        private const int TokenGroups = 2;
        private const uint SE_GROUP_LOGON_ID = 0xC0000000;

        [StructLayout(LayoutKind.Sequential)]
        private struct SID_AND_ATTRIBUTES
        {
            public IntPtr Sid;
            public uint Attributes;
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenThreadToken(IntPtr threadHandle, uint desiredAccess, bool openAsSelf, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr tokenHandle, int tokenInformationClass, IntPtr tokenInformation, int tokenInformationLength, out int returnLength);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool ConvertSidToStringSid(IntPtr sid, out IntPtr stringSid);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenThread(uint desiredAccess, bool inheritHandle, uint threadId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint GetProcessIdOfThread(IntPtr threadHandle);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(uint desiredAccess, bool inheritHandle, uint processId);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("kernel32.dll")]
        private static extern IntPtr LocalFree(IntPtr memory);

        public static string getLogonSid()
        {
            try
            {
                IntPtr token;
                return OpenProcessToken(GetCurrentProcess(), TOKEN_QUERY, out token) ? ReadLogonSid(token) : string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The thread's own token when it impersonates, else the token of the process it runs in.
        /// </summary>
        public static string getLogonSid(int threadId)
        {
            IntPtr thread = IntPtr.Zero;
            IntPtr process = IntPtr.Zero;
            try
            {
                thread = OpenThread(THREAD_QUERY_INFORMATION, false, (uint)threadId);
                if (thread == IntPtr.Zero)
                {
                    return string.Empty;
                }
                IntPtr token;
                if (OpenThreadToken(thread, TOKEN_QUERY, true, out token))
                {
                    return ReadLogonSid(token);
                }
                process = OpenProcess(PROCESS_QUERY_LIMITED_INFORMATION, false, GetProcessIdOfThread(thread));
                return process != IntPtr.Zero && OpenProcessToken(process, TOKEN_QUERY, out token) ? ReadLogonSid(token) : string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
            finally
            {
                if (thread != IntPtr.Zero)
                {
                    CloseHandle(thread);
                }
                if (process != IntPtr.Zero)
                {
                    CloseHandle(process);
                }
            }
        }

        /// <summary>
        /// Reads TOKEN_GROUPS (a group count followed by SID_AND_ATTRIBUTES entries) and closes the token.
        /// </summary>
        private static string ReadLogonSid(IntPtr token)
        {
            IntPtr groups = IntPtr.Zero;
            try
            {
                int length;
                GetTokenInformation(token, TokenGroups, IntPtr.Zero, 0, out length);
                groups = Marshal.AllocHGlobal(length);
                if (!GetTokenInformation(token, TokenGroups, groups, length, out length))
                {
                    return string.Empty;
                }
                int count = Marshal.ReadInt32(groups);
                int entrySize = Marshal.SizeOf(typeof(SID_AND_ATTRIBUTES));
                IntPtr entry = IntPtr.Add(groups, IntPtr.Size);
                for (int i = 0; i < count; i++, entry = IntPtr.Add(entry, entrySize))
                {
                    var group = (SID_AND_ATTRIBUTES)Marshal.PtrToStructure(entry, typeof(SID_AND_ATTRIBUTES));
                    IntPtr text;
                    if ((group.Attributes & SE_GROUP_LOGON_ID) == SE_GROUP_LOGON_ID && ConvertSidToStringSid(group.Sid, out text))
                    {
                        string sid = Marshal.PtrToStringUni(text);
                        LocalFree(text);
                        return sid;
                    }
                }
                return string.Empty;
            }
            finally
            {
                if (groups != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(groups);
                }
                CloseHandle(token);
            }
        }
    }
}
