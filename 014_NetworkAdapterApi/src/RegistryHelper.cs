using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace NetworkAdapterApi
{
    public static class RegistryHelper
    {
        #region RegFlushKey API

        /// <summary>
        /// RegFlushKey returns a Win32 error code, zero on success, and reports failure through
        /// that value rather than through the last-error state.
        /// </summary>
        public static uint RegFlushKey(
           uint hKey
        )
        {
            // Predefined hive handles are sign-extended to pointer size.
            return NativeRegFlushKey(new IntPtr(unchecked((int)hKey)));
        }

        [DllImport("Advapi32.dll", EntryPoint = "RegFlushKey", SetLastError = true)]
        private static extern uint NativeRegFlushKey(
           IntPtr hKey
        );


        /// <summary>
        /// Registry hive
        /// </summary>
        public enum RegistryHive : uint
        {
            /// <summary>
            /// HKEY_CLASSES_ROOT
            /// </summary>
            ClassesRoot = 0x80000000,
            /// <summary>
            /// HKEY_CURRENT_USER
            /// </summary>
            CurrentUser = 0x80000001,
            /// <summary>
            /// HKEY_LOCAL_MACHINE
            /// </summary>
            LocalMachine = 0x80000002,
            /// <summary>
            /// HKEY_USERS
            /// </summary>
            Users = 0x80000003,
        }

        #endregion


        /// <summary>
        /// Flushes HKEY_LOCAL_MACHINE
        /// </summary>
        public static long DoFlushRegistry()
        {
            // The predefined hive handles are fixed values, so the enum constant is passed
            // directly as the key handle.
            long result = RegistryHelper.RegFlushKey((uint)RegistryHelper.RegistryHive.LocalMachine);

            // The unsigned code widens to long unchanged.
            return result;
        }
    }
}
