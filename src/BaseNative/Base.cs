/*
 * Declares P/Invoke bindings to a native library loaded under the name "base", with every import
 * and callback using the Cdecl convention. Clients are opaque IntPtr handles created by
 * base_client_new, passed as the first argument to the other base_client_ functions, and released
 * with base_client_free. Managed strings go out as null-terminated ANSI text (LPStr). Sequential
 * structs receive statistics through out parameters. LastError turns the native error-message
 * pointer into a managed string.
 */
using System;
using System.Runtime.InteropServices;

namespace BaseNative
{
    internal static class Base
    {
        /// <summary>
        /// The runtime resolves this bare name through its normal native library probing, adding
        /// the platform's prefix and extension.
        /// </summary>
        private const string LibName = "base";

        #region Structs

        /// <summary>
        /// Sequential layout keeps the field order so it matches the native struct; each long is a
        /// 64-bit field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct BaseClientStatistics
        {
            public long inbound_traffic;
            public long outgoing_traffic;
            public long requests_count;
        }

        /// <summary>
        /// Both fields are 8-byte doubles, copied back as-is through the out parameter.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct BaseBallanceStatistics
        {
            public double ballance;
            public double earn_last_30_days;
        }

        /// <summary>
        /// Both fields are 32-bit ints.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct BaseContentDeliveryStatistics
        {
            public int billing_hours;
            public int billing_minutes;
        }

        #endregion

        #region Callback delegates

        /// <summary>
        /// message arrives as a raw pointer, not a string, so a handler must convert it itself, for
        /// example with Marshal.PtrToStringAnsi.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void LogCallback(IntPtr userData, IntPtr message);

        /// <summary>
        /// bindIp is also a raw pointer and must be converted by the handler.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void StatusCallback(IntPtr userData, int status, IntPtr bindIp);

        #endregion

        #region Core API

        /// <summary>
        /// LastError reads the returned pointer without freeing it.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr base_last_error_message();

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void base_init();

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr base_client_new(
            [MarshalAs(UnmanagedType.LPStr)] string token,
            [MarshalAs(UnmanagedType.LPStr)] string deviceId);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void base_client_free(IntPtr handle);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int base_client_set_name(
            IntPtr handle,
            [MarshalAs(UnmanagedType.LPStr)] string name);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int base_client_set_bind_ip(
            IntPtr handle,
            [MarshalAs(UnmanagedType.LPStr)] string ip);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int base_client_set_device_id_for_bind_ip(
            IntPtr handle,
            [MarshalAs(UnmanagedType.LPStr)] string bindIp,
            [MarshalAs(UnmanagedType.LPStr)] string deviceId);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int base_client_start(IntPtr handle);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int base_client_stop(IntPtr handle);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int base_client_start_accept(IntPtr handle);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int base_client_end_accept(IntPtr handle);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int base_client_start_accept_content_delivery(IntPtr handle);

        /// <summary>
        /// The marshaller copies the struct the native side fills back into the caller's variable.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int base_client_get_statistics(
            IntPtr handle,
            out BaseClientStatistics stats);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int base_client_get_ballance(
            IntPtr handle,
            out BaseBallanceStatistics stats);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int base_client_get_content_delivery_statistics(
            IntPtr handle,
            out BaseContentDeliveryStatistics stats);

        /// <summary>
        /// I1 sends the bool as a single byte; without it, bool would be marshalled as a 4-byte
        /// value.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void base_set_logging_enabled([MarshalAs(UnmanagedType.I1)] bool enabled);

        /// <summary>
        /// The runtime turns the delegate into a function pointer but does not keep the delegate
        /// alive after this call returns, so callers must hold a reference for as long as native
        /// code may invoke it.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void base_set_log_callback(LogCallback callback, IntPtr userData);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void base_set_status_callback(StatusCallback callback, IntPtr userData);

        #endregion

        #region Helpers

        /// <summary>
        /// An IntPtr.Zero pointer gives an empty string, and the ?? also maps a null result from
        /// PtrToStringAnsi to empty, so callers never receive null.
        /// </summary>
        public static string LastError()
        {
            var ptr = base_last_error_message();
            return ptr == IntPtr.Zero
                ? string.Empty
                : (Marshal.PtrToStringAnsi(ptr) ?? string.Empty);
        }

        #endregion
    }


}
