/*
 * The constructor opens the service control manager and one named service with full access. The
 * methods then change that service's description, start type or failure actions, and each failed
 * call becomes a Win32Exception carrying the system error code. Both handles live until Dispose,
 * so the object must be disposed once its changes are done; a failure in the constructor closes
 * what it opened before throwing.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace RallaLix.Model.utils
{
    // Sets a service's configuration on Windows' service control manager (advapi32).
    public class ServiceControlManager : IDisposable
    {
        private const uint SC_MANAGER_ALL_ACCESS = 0xF003F;
        private const uint SERVICE_ALL_ACCESS = 0xF01FF;
        /// <summary>
        /// Passed for each setting that ChangeServiceConfig should leave as it is.
        /// </summary>
        private const uint SERVICE_NO_CHANGE = 0xFFFFFFFF;
        private const int SERVICE_CONFIG_DESCRIPTION = 1;
        private const int SERVICE_CONFIG_FAILURE_ACTIONS = 2;
        private const int SC_ACTION_RESTART = 1;
        private IntPtr scManager;
        private IntPtr service;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SERVICE_DESCRIPTION
        {
            public string lpDescription;
        }

        /// <summary>
        /// Matches SERVICE_FAILURE_ACTIONS field for field; lpsaActions points at unmanaged memory
        /// holding cActions SC_ACTION pairs.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SERVICE_FAILURE_ACTIONS
        {
            public int dwResetPeriod;
            public string lpRebootMsg;
            public string lpCommand;
            public int cActions;
            public IntPtr lpsaActions;
        }

        /// <summary>
        /// SetLastError lets each Win32Exception() below read the error code of the call that just
        /// failed.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr OpenSCManager(string machineName, string databaseName, uint access);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr OpenService(IntPtr scManager, string serviceName, uint access);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool ChangeServiceConfig(IntPtr service, uint serviceType, uint startType, uint errorControl, string binaryPathName,
            string loadOrderGroup, IntPtr tagId, string dependencies, string serviceStartName, string password, string displayName);

        /// <summary>
        /// There is one overload for each structure, and the info level passed must match the
        /// structure given.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool ChangeServiceConfig2(IntPtr service, int infoLevel, ref SERVICE_DESCRIPTION info);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool ChangeServiceConfig2(IntPtr service, int infoLevel, ref SERVICE_FAILURE_ACTIONS info);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CloseServiceHandle(IntPtr handle);

        public ServiceControlManager(string serviceName)
        {
            scManager = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
            if (scManager == IntPtr.Zero)
                throw new Win32Exception();
            service = OpenService(scManager, serviceName, SERVICE_ALL_ACCESS);
            if (service == IntPtr.Zero)
            {
                // The exception is built before Dispose because CloseServiceHandle can change the
                // last error, which would otherwise replace the code from the failed OpenService.
                Win32Exception e = new Win32Exception();
                Dispose();
                throw e;
            }
        }

        public void SetDescription(string description)
        {
            SERVICE_DESCRIPTION info = new SERVICE_DESCRIPTION { lpDescription = description };
            if (!ChangeServiceConfig2(service, SERVICE_CONFIG_DESCRIPTION, ref info))
                throw new Win32Exception();
        }

        public void ChangeStartType(ServiceStartMode startMode)
        {
            // ServiceStartMode's values equal the Windows start types (Automatic is 2, Disabled is
            // 4), so the cast passes them straight on; every other setting is left unchanged.
            if (!ChangeServiceConfig(service, SERVICE_NO_CHANGE, (uint)startMode, SERVICE_NO_CHANGE, null, null, IntPtr.Zero, null, null, null, null))
                throw new Win32Exception();
        }

        public void SetRestartOnFailure()
        {
            // three SC_ACTIONs {type, delay in ms}: restart after a minute each time; the count of failures resets after a day
            int[] actions = { SC_ACTION_RESTART, 60000, SC_ACTION_RESTART, 60000, SC_ACTION_RESTART, 60000 };
            // Each SC_ACTION is two 4-byte fields, so the six ints fill 6 × 4 = 24 bytes and make
            // 6 / 2 = 3 actions.
            IntPtr buffer = Marshal.AllocHGlobal(actions.Length * sizeof(int));
            // The buffer is freed whether the call succeeds or throws; the call stores the
            // settings itself, so the memory is not needed afterwards.
            try
            {
                Marshal.Copy(actions, 0, buffer, actions.Length);
                SERVICE_FAILURE_ACTIONS info = new SERVICE_FAILURE_ACTIONS { dwResetPeriod = 86400, cActions = actions.Length / 2, lpsaActions = buffer };
                if (!ChangeServiceConfig2(service, SERVICE_CONFIG_FAILURE_ACTIONS, ref info))
                    throw new Win32Exception();
            }
            finally
            { Marshal.FreeHGlobal(buffer); }
        }

        public void Dispose()
        {
            if (service != IntPtr.Zero)
                CloseServiceHandle(service);
            if (scManager != IntPtr.Zero)
                CloseServiceHandle(scManager);
            // Zeroing both handles makes a second Dispose do nothing.
            service = scManager = IntPtr.Zero;
        }
    }
}
