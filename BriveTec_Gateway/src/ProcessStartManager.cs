using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace BriveTec
{
    /// <summary>
    /// ProcessStartManager class
    /// </summary>
    static internal class ProcessStartManager
    {
        #region Defines

        private const string SERVICENAME = "SM2 Gateway";

        private const int FORMAT_MESSAGE_ALLOCATE_BUFFER = 0x00000100;
        private const int FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200;
        private const int FORMAT_MESSAGE_FROM_STRING = 0x00000400;
        private const int FORMAT_MESSAGE_FROM_HMODULE = 0x00000800;
        private const int FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;
        private const int FORMAT_MESSAGE_ARGUMENT_ARRAY = 0x00002000;
        private const int FORMAT_MESSAGE_MAX_WIDTH_MASK = 0x000000FF;

        // MSDN: Generic access rights apply to all objects.
        // Object-specific access rights start at 0x00FF.
        private const int GENERIC_ALL = 0x10000000;

        // MSDN: Primarily used by access tokens.
        // READ_CONTROL = Enables the caller or client to read the object's security descriptor, 
        //                but not to modify the security descriptor.
        private const int READ_CONTROL = 0x00020000;

        // MSDN: Primarily used by access tokens.
        // STANDARD_RIGHTS_REQUIRED = Combines DELETE, READ_CONTROL, WRITE_DAC, and WRITE_OWNER access.
        private const int STANDARD_RIGHTS_REQUIRED = 0x000F0000;

        // MSDN: Primarily used by access tokens.
        // STANDARD_RIGHTS_READ = Currently defined to equal READ_CONTROL.
        private const int STANDARD_RIGHTS_READ = READ_CONTROL;

        // MSDN: Primarily used by access tokens.
        // STANDARD_RIGHTS_WRITE = Currently defined to equal READ_CONTROL.
        private const int STANDARD_RIGHTS_WRITE = READ_CONTROL;

        // MSDN: Primarily used by access tokens.
        // STANDARD_RIGHTS_EXECUTE = Currently defined to equal READ_CONTROL.
        private const int STANDARD_RIGHTS_EXECUTE = READ_CONTROL;

        // MSDN: Primarily used by access tokens.
        // STANDARD_RIGHTS_ALL = Combines DELETE, READ_CONTROL, WRITE_DAC, WRITE_OWNER, and SYNCHRONIZE access.
        private const int STANDARD_RIGHTS_ALL = 0x001F0000;

        // MSDN: Primarily used by access tokens.
        // SPECIFIC_RIGHTS_ALL = Combines all object-specific access.
        private const int SPECIFIC_RIGHTS_ALL = 0x0000FFFF;

        // MSDN: Required to attach a primary token to a process. 
        //       The SE_ASSIGNPRIMARYTOKEN_NAME privilege is also required to accomplish this task.
        private const int TOKEN_ASSIGN_PRIMARY = 0x00000001;

        // MSDN: Required to duplicate an access token.
        private const int TOKEN_DUPLICATE = 0x00000002;

        // MSDN: Required to attach an impersonation access token to a process.
        private const int TOKEN_IMPERSONATE = 0x00000004;

        // MSDN: Required to query an access token.
        private const int TOKEN_QUERY = 0x00000008;

        // MSDN: Required to query the source of an access token.
        private const int TOKEN_QUERY_SOURCE = 0x00000010;

        // MSDN: Required to enable or disable the privileges in an access token.
        private const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;

        // MSDN: Required to adjust the attributes of the groups in an access token.
        private const int TOKEN_ADJUST_GROUPS = 0x00000040;

        // MSDN: Required to change the default owner, primary group, or DACL of an access token.
        private const int TOKEN_ADJUST_DEFAULT = 0x00000080;

        // MSDN: Required to adjust the session ID of an access token.
        // The SE_TCB_NAME privilege is required.
        private const int TOKEN_ADJUST_SESSIONID = 0x00000100;

        // MSDN: Combines all possible access rights for a token.
        private const int TOKEN_ALL_ACCESS_P = STANDARD_RIGHTS_REQUIRED | TOKEN_ASSIGN_PRIMARY |
                                               TOKEN_DUPLICATE | TOKEN_IMPERSONATE | TOKEN_QUERY |
                                               TOKEN_QUERY_SOURCE | TOKEN_ADJUST_PRIVILEGES | TOKEN_ADJUST_GROUPS |
                                               TOKEN_ADJUST_DEFAULT;

        private const int TOKEN_ALL_ACCESS = TOKEN_ALL_ACCESS_P | TOKEN_ADJUST_SESSIONID;

        private const int TOKEN_READ = STANDARD_RIGHTS_READ | TOKEN_QUERY;

        // MSDN: Combines STANDARD_RIGHTS_WRITE, TOKEN_ADJUST_PRIVILEGES, TOKEN_ADJUST_GROUPS, and TOKEN_ADJUST_DEFAULT.
        private const int TOKEN_WRITE = STANDARD_RIGHTS_WRITE | TOKEN_ADJUST_PRIVILEGES | TOKEN_ADJUST_GROUPS |
                                        TOKEN_ADJUST_DEFAULT;

        // Equals STANDARD_RIGHTS_EXECUTE.
        private const int TOKEN_EXECUTE = STANDARD_RIGHTS_EXECUTE;

        #endregion

        #region Structs

        /// <summary>
        /// A structure that controls the process and thread objects.
        /// </summary>
        struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public uint dwProcessId;
            public uint dwThreadId;
        }

        /// <summary>
        /// A structure that contains the security information.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SECURITY_ATTRIBUTES
        {
            public uint nLength;
            public IntPtr lpSecurityDescriptor;
            public int bInheritHandle;
        }

        /// <summary>
        /// A structure that specifies the window station, desktop, standard handles, 
        /// and appearance of the main window for a process at creation time.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public Int32 cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public Int32 dwX;
            public Int32 dwY;
            public Int32 dwXSize;
            public Int32 dwYSize;
            public Int32 dwXCountChars;
            public Int32 dwYCountChars;
            public Int32 dwFillAttribute;
            public Int32 dwFlags;
            public Int16 wShowWindow;
            public Int16 cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct WTS_SESSION_INFO
        {
            public Int32 SessionId;

            [MarshalAs(UnmanagedType.LPTStr)]
            public String pWinStationName;

            public WTS_CONNECTSTATE_CLASS State;
        }

        #endregion

        #region Enumerators

        private enum SECURITY_IMPERSONATION_LEVEL
        {
            SecurityAnonymous = 0,
            SecurityIdentification = 1,
            SecurityImpersonation = 2,
            SecurityDelegation = 3
        } ;

        private enum TOKEN_TYPE
        {
            TokenPrimary = 1,
            TokenImpersonation
        } ;

        [Flags]
        private enum CreationFlags : uint
        {
            NONE = 0,
            DEBUG_PROCESS = 0x00000001,
            DEBUG_ONLY_THIS_PROCESS = 0x00000002,
            CREATE_SUSPENDED = 0x00000004,
            DETACHED_PROCESS = 0x00000008,
            CREATE_NEW_CONSOLE = 0x00000010,
            CREATE_NEW_PROCESS_GROUP = 0x00000200,
            CREATE_UNICODE_ENVIRONMENT = 0x00000400,
            CREATE_SEPARATE_WOW_VDM = 0x00000800,
            CREATE_SHARED_WOW_VDM = 0x00001000,
            CREATE_PROTECTED_PROCESS = 0x00040000,
            EXTENDED_STARTUPINFO_PRESENT = 0x00080000,
            CREATE_BREAKAWAY_FROM_JOB = 0x01000000,
            CREATE_PRESERVE_CODE_AUTHZ_LEVEL = 0x02000000,
            CREATE_DEFAULT_ERROR_MODE = 0x04000000,
            CREATE_NO_WINDOW = 0x08000000,
            NORMAL_PRIORITY_CLASS = 0x00000020,
        }

        private enum STARTFLAGS
        {
            STARTF_FORCEONFEEDBACK = 0x00000040,
            STARTF_FORCEOFFFEEDBACK = 0x00000080,
            STARTF_PREVENTPINNING = 0x00002000,
            STARTF_RUNFULLSCREEN = 0x00000020,
            STARTF_TITLEISAPPID = 0x00001000,
            STARTF_TITLEISLINKNAME = 0x00002000,
            STARTF_USECOUNTCHARS = 0x00000008,
            STARTF_USEFILLATTRIBUTE = 0x00000010,
            STARTF_USEPOSITION = 0x00000004,
            STARTF_USESHOWWINDOW = 0x00000001,
            STARTF_USESIZE = 0x00000002,
            STARTF_USESTDHANDLES = 0x00000100
        }

        private enum WINDOWSHOWSTYLE : short
        {
            SW_HIDE = 0,
            SW_SHOWNORMAL = 1,
            SW_NORMAL = 1,
            SW_SHOWMINIMIZED = 2,
            SW_SHOWMAXIMIZED = 3,
            SW_MAXIMIZE = 3,
            SW_SHOWNOACTIVATE = 4,
            SW_SHOW = 5,
            SW_MINIMIZE = 6,
            SW_SHOWMINNOACTIVE = 7,
            SW_SHOWNA = 8,
            SW_RESTORE = 9,
            SW_SHOWDEFAULT = 10,
            SW_FORCEMINIMIZE = 11,
            SW_MAX = 11
        };

        private enum WTS_CONNECTSTATE_CLASS
        {
            WTSActive,
            WTSConnected,
            WTSConnectQuery,
            WTSShadow,
            WTSDisconnected,
            WTSIdle,
            WTSListen,
            WTSReset,
            WTSDown,
            WTSInit
        }

        #endregion

        #region Imports

        [DllImport("advapi32.dll", EntryPoint = "RevertToSelf", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool RevertToSelf();

        [DllImport("wtsapi32.dll", EntryPoint = "WTSFreeMemory", SetLastError = true)]
        private static extern void WTSFreeMemory(IntPtr pMemory);

        [DllImport("advapi32.dll", EntryPoint = "ImpersonateLoggedOnUser", SetLastError = true)]
        private static extern bool ImpersonateLoggedOnUser(IntPtr hToken);

        [DllImport("userenv.dll", EntryPoint = "CreateEnvironmentBlock", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(out IntPtr lpEnvironment, IntPtr hToken, uint bInherit);

        [DllImport("userenv.dll", EntryPoint = "DestroyEnvironmentBlock", SetLastError = true)]
        private static extern bool DestroyEnvironmentBlock(IntPtr lpEnvironment);

        [DllImport("wtsapi32.dll", EntryPoint = "WTSQueryUserToken", SetLastError = true)]
        private static extern bool WTSQueryUserToken(int sessionId, out IntPtr Token);

        [DllImport("advapi32.dll", EntryPoint = "DuplicateTokenEx", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool DuplicateTokenEx(
            IntPtr hExistingToken,
            Int32 dwDesiredAccess,
            ref SECURITY_ATTRIBUTES lpTokenAttributes,
            SECURITY_IMPERSONATION_LEVEL ImpersonationLevel,
            TOKEN_TYPE TokenType,
            out IntPtr phNewToken
            );

        [DllImport("kernel32.dll", EntryPoint = "GetStartupInfoW")]
        private static extern void GetStartupInfo(out STARTUPINFO lpStartupInfo);

        [DllImport("advapi32.dll", EntryPoint = "CreateProcessAsUser", CharSet = CharSet.Unicode, SetLastError = true,
            CallingConvention = CallingConvention.StdCall)]
        private static extern bool CreateProcessAsUser(
            IntPtr hToken,
            string lpApplicationName,
            string lpCommandLine,
            ref SECURITY_ATTRIBUTES lpProcessAttributes,
            ref SECURITY_ATTRIBUTES lpThreadAttributes,
            bool bInheritHandles,
            uint dwCreationFlags,
            IntPtr lpEnvironment,
            string lpCurrentDirectory,
            ref STARTUPINFO lpStartupInfo,
            out PROCESS_INFORMATION lpProcessInformation
            );

        [DllImport("kernel32", EntryPoint = "CloseHandle", SetLastError = true,
            CallingConvention = CallingConvention.StdCall)]
        private static extern bool CloseHandle(IntPtr hObject);

        [DllImport("wtsapi32.dll", EntryPoint = "WTSEnumerateSessions", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern Boolean WTSEnumerateSessions(
            IntPtr hServer,
            [MarshalAs(UnmanagedType.U4)] Int32 Reserved,
            [MarshalAs(UnmanagedType.U4)] Int32 Version,
            ref IntPtr ppSessionInfo,
            [MarshalAs(UnmanagedType.U4)] ref Int32 pCount);

        [DllImport("kernel32.dll", EntryPoint = "FormatMessage")]
        private static extern int FormatMessage(int dwFlags, IntPtr lpSource, int dwMessageId, int dwLanguageId,
                                                out IntPtr lpBuffer, int nSize, IntPtr va_list);

        [DllImport("kernel32.dll", EntryPoint = "LocalFree")]
        private static extern IntPtr LocalFree(IntPtr hMem);
        #endregion

        /// <summary>
        /// Method for use when there's a worker process running and you want to start an external program from there
        /// that belongs to the same (logged on) user as the service owner.  The basePath parameter satisfies both
        /// the need to get the .dll to start the external program as well as the working directory to use for the
        /// external program (so it can resolve any file references, etc.).
        /// Adapted from a CodeProject article that I can't seem to find at the moment: 
        /// http://www.codeproject.com/KB/cpp/StartProcessAsCurrentUser.aspx
        /// </summary>
        /// <param name="basePath">The path where the .dll will reside and also serve as the working directory for any 
        /// refernced files.</param>
        /// <param name="appName">The name of the .dll</param>
        /// <param name="param">The param that will be passed to the external program</param> 
        public static void StartAppAsCurrentUser(string basePath, string appName, string param)
        {
            try
            {
                string appPath = Path.Combine(basePath, appName);
                var psi = new ProcessStartInfo(appPath, param) { WorkingDirectory = basePath, UseShellExecute = false};
                Process.Start(psi)?.Dispose();
            }
            catch (Exception ex)
            {
                EventLogger.WriteException(SERVICENAME, ex);
            }
        }

        /// <summary>
        /// Method for use when there's a worker process running and you want to start an external program for all users
        /// that will be affected.  This means that even if multiple users are logged on, it will start the external
        /// program in every user's context.
        /// Adapted from this MSDN article: http://msdn.microsoft.com/en-us/library/aa381558(VS.85).aspx
        /// </summary>
        /// <param name="basePath">The path where the .dll will reside and also serve as the working directory for any 
        /// refernced files.</param>
        /// <param name="appName">The name of the .dll</param>
        /// <param name="param">The param that will be passed to the external program</param>
        public static void StartAppAsActiveUser(string basePath, string appName, string param)
        {
            List<WTS_SESSION_INFO> sessions = GetLoggedOnSessions();

            if (sessions != null && sessions.Count > 0)
            {
                LoopActiveSessionsAndStartApp(basePath, appName, param, sessions);
            }
        }

        /// <summary>
        /// Returns a list of the active sessions, each in a WTS_SESSION_INFO data structure instance.
        /// Adapted from this MSDN article: http://msdn.microsoft.com/en-us/library/aa381558(VS.85).aspx
        /// </summary>
        /// <returns>The list of sessions as WTS_SESSION_INFO data structures.</returns>
        private static List<WTS_SESSION_INFO> GetLoggedOnSessions()
        {
            IntPtr server = IntPtr.Zero;
            IntPtr ppSessionInfo = IntPtr.Zero;
            Int32 count = 0;

            try
            {
                if (WTSEnumerateSessions(server, 0, 1, ref ppSessionInfo, ref count))
                {
                    var sessionInfoList = new List<WTS_SESSION_INFO>(count);

                    Int64 sessionInfoAddress = ppSessionInfo.ToInt64();

                    for (int i = 0; i < count; i++)
                    {
                        var sessionInfo = (WTS_SESSION_INFO)Marshal.PtrToStructure(
                            new System.IntPtr(sessionInfoAddress), typeof(WTS_SESSION_INFO));

                        sessionInfoList.Add(sessionInfo);

                        sessionInfoAddress += Marshal.SizeOf(typeof(WTS_SESSION_INFO));
                    }

                    return sessionInfoList;
                }
                else
                {
                    EventLogger.WriteEntry(SERVICENAME, GetMessageString(GetLastError()), EventLogEntryType.Error);

                    return new List<WTS_SESSION_INFO>();
                }
            }
            finally
            {
                if (!IntPtr.Zero.Equals(ppSessionInfo))
                {
                    WTSFreeMemory(ppSessionInfo);
                }
            }
        }

        /// <summary>
        /// Iterate thru the sessions list and start the provided exe under the user account tied to that user session,
        /// but only if the session is a valid, active session.
        /// Adapted from this MSDN article: http://msdn.microsoft.com/en-us/library/aa381558(VS.85).aspx
        /// </summary>
        /// <param name="basePath">The path where the .dll will reside and also serve as the working directory for any 
        /// refernced files.</param>
        /// <param name="appName">The name of the .dll</param>
        /// <param name="param">The param that will be passed to the external program</param>
        /// <param name="sessions">list of current WTS_SESSION_INFO structures for the current machine.</param>
        private static void LoopActiveSessionsAndStartApp(string basePath, string appName, string param, List<WTS_SESSION_INFO> sessions)
        {
            foreach (var si in sessions)
            {
                IntPtr hImpersonationToken = IntPtr.Zero;
                IntPtr hUserToken = IntPtr.Zero;
                var securityAttributes = new SECURITY_ATTRIBUTES();

                if (CanExecuteApplication(si.SessionId, si.State))
                {
                    if (WTSQueryUserToken(si.SessionId, out hImpersonationToken))
                    {
                        if (DuplicateTokenEx(hImpersonationToken,
                            TOKEN_ALL_ACCESS,
                            ref securityAttributes,
                            SECURITY_IMPERSONATION_LEVEL.SecurityImpersonation,
                            TOKEN_TYPE.TokenPrimary,
                            out hUserToken))
                        {
                            RunProgramWithUserToken(basePath, appName, param, hUserToken);
                            CloseHandle(hUserToken);
                        }
                        else
                        {
                            EventLogger.WriteEntry(
                                SERVICENAME,
                                GetMessageString(GetLastError()),
                                EventLogEntryType.Error
                            );
                        }

                        CloseHandle(hImpersonationToken);
                    }
                    else
                    {
                        EventLogger.WriteEntry(
    SERVICENAME,
    GetMessageString(GetLastError()),
    EventLogEntryType.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Method to test if the session is valid for starting up the app.  Satisfies the needs of both Vista as well as
        /// other Windows' operating systems (Windows2000, XP, etc.).
        /// </summary>
        /// <param name="sessionID">the session ID that is to be tested</param>
        /// <param name="sessionState">the session state that will be applied to the test if the OS if not Vista.</param>
        /// <returns>If the sessionID is greater than 0 and the OS is Vista then the app should be started (True). 
        /// O/w if the session state is WTSActive then it's ok to start the app.</returns>
        private static bool CanExecuteApplication(int sessionID, WTS_CONNECTSTATE_CLASS sessionState)
        {
            if (System.Environment.OSVersion.Version.Major >= 6)
            {
                if (sessionID != 0)
                {
                    return true;
                }
            }
            else if (WTS_CONNECTSTATE_CLASS.WTSActive == sessionState)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the Win32 API to run the exe with the user account tied to the active cutomer session.
        /// Adapted from this MSDN article: http://msdn.microsoft.com/en-us/library/aa379608(VS.85).aspx
        /// </summary>
        /// <param name="basePath">The path where the .dll will reside and also serve as the working directory for any 
        /// refernced files.</param>
        /// <param name="appName">The name of the .dll</param>
        /// <param name="param">The param that will be passed to the external program</param>
        /// <param name="primaryToken">The user account that the exe will be run with.</param>
        private static void RunProgramWithUserToken(string basePath, string appName, string param, IntPtr primaryToken)
        {
            STARTUPINFO startInfo = new STARTUPINFO();

            startInfo.cb = Marshal.SizeOf(startInfo);
            startInfo.lpDesktop = @"winsta0\default";

            PROCESS_INFORMATION procInfo = new PROCESS_INFORMATION();
            SECURITY_ATTRIBUTES processAttributes = new SECURITY_ATTRIBUTES();
            SECURITY_ATTRIBUTES threadAttributes = new SECURITY_ATTRIBUTES();

            string commandLine = "\"" + Path.Combine(basePath, appName) + "\"";

            if (param != null)
            {
                commandLine += " " + param;
            }

            IntPtr envBlock = IntPtr.Zero;
            if (!CreateEnvironmentBlock(out envBlock, primaryToken, 0))
            {
                EventLogger.WriteEntry(
SERVICENAME,
GetMessageString(GetLastError()),
EventLogEntryType.Error);
            }

            if (ImpersonateLoggedOnUser(primaryToken))
            {
                uint dwCreationFlags = (uint)(CreationFlags.CREATE_UNICODE_ENVIRONMENT | CreationFlags.NORMAL_PRIORITY_CLASS);

                bool result = CreateProcessAsUser(
                    primaryToken,
                    null,
                    commandLine,
                    ref processAttributes,
                    ref threadAttributes,
                    false,
                    dwCreationFlags,
                    envBlock,
                    null,
                    ref startInfo,
                    out procInfo
                );

                if (!result)
                {
                    EventLogger.WriteEntry(
    SERVICENAME,
    GetMessageString(GetLastError()),
    EventLogEntryType.Error);
                }

                CloseHandle(procInfo.hThread);
                CloseHandle(procInfo.hProcess);

                if (!DestroyEnvironmentBlock(envBlock))
                {
                    EventLogger.WriteEntry(
                        SERVICENAME,
                        GetMessageString(GetLastError()),
                        EventLogEntryType.Error);
                }

                if (!RevertToSelf())
                {
                    EventLogger.WriteEntry(
SERVICENAME,
GetMessageString(GetLastError()),
EventLogEntryType.Error);
                }
            }
            else
            {
                EventLogger.WriteEntry(
    SERVICENAME,
    GetMessageString(GetLastError()),
    EventLogEntryType.Error);
                DestroyEnvironmentBlock(envBlock);
            }
        }


        /// <summary>
        /// Method to retrieve the system's message text for a particular Win32 API error code.
        /// Copied from this MSDN article: http://msdn.microsoft.com/en-us/library/ms679351(VS.85).aspx
        /// </summary>
        /// <param name="errorCode">The error code for which to return the error message.</param>
        /// <returns>The error message for the error code provided.</returns>
        private static string GetMessageString(int errorCode)
        {
            IntPtr lpMsgBuf;

            FormatMessage(FORMAT_MESSAGE_ALLOCATE_BUFFER |
                         FORMAT_MESSAGE_FROM_SYSTEM |
                         FORMAT_MESSAGE_IGNORE_INSERTS,
                         IntPtr.Zero,
                         errorCode,
                         0, // Default language
                         out lpMsgBuf,
                         0,
                         IntPtr.Zero);

            string message = Marshal.PtrToStringAnsi(lpMsgBuf);
            LocalFree(lpMsgBuf);
            return message;
        }

        /// <summary>
        /// Method to call the Win32 API's Getlast error method and return it's result.
        /// </summary>
        /// <returns>The result of the GetLastError.</returns>
        private static int GetLastError()
        {
            return Marshal.GetLastWin32Error();
        }
    }
}
