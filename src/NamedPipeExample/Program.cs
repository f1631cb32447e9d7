/*
 * Runs one native client node from the command line. It registers the library's log and status
 * callbacks, creates a client from the token and device id, applies the optional name and bind IP,
 * and starts it. It then reads console commands until "quit" or end of input, and finally ends
 * accepting and stops the client. The client calls in setup and shutdown are checked through
 * Succeeded, which frees the handle on failure, so Main returns 1 at once after any failed call.
 */
using System;
using System.Runtime.InteropServices;
using BaseNative;
using NamedPipeExample;
using telbemex;

namespace TelbeMex
{
    internal static class Program
    {
        /// <summary>
        /// Keeps the newest 100 log lines for the "logs" command; older lines fall out in order, as
        /// the buffer test shows.
        /// </summary>
        private static readonly RollingLogBuffer _logBuffer = new RollingLogBuffer(100);

        // Held in static fields so the GC can't collect them while the native library holds them.
        private static readonly Base.LogCallback _logCallback = OnLog;
        private static readonly Base.StatusCallback _statusCallback = OnStatus;

        internal static int Main(string[] args)
        {
            // All later console lines, including the callbacks' output, pass through this pair,
            // which the writer tests show stamps each line and keeps lines from several threads
            // whole.
            Console.SetOut(new SyncTextWriter(new TimestampedTextWriter(Console.Out), new object()));
            // Exit code 2 marks a usage error found before any native call, while 1 marks a failed
            // native call.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: NamedPipeExample <token> <deviceId> [name] [bindIp]");
                return 2;
            }

            Base.base_set_log_callback(_logCallback, IntPtr.Zero);
            Base.base_set_status_callback(_statusCallback, IntPtr.Zero);
            Base.base_set_logging_enabled(true);
            Base.base_init();
            IntPtr handle = Base.base_client_new(args[0], args[1]);
            if (handle == IntPtr.Zero)
            {
                Console.Error.WriteLine($"base_client_new failed: {Base.LastError()}");
                return 1;
            }

            // On failure Succeeded has already freed the handle, so returning without another free
            // is required.
            if (args.Length > 2 && !Succeeded(handle, "base_client_set_name", Base.base_client_set_name(handle, args[2])))
                return 1;
            // The || short-circuits, so after a failed set_bind_ip the device-id call is never
            // made on the freed handle.
            if (args.Length > 3
                && (!Succeeded(handle, "base_client_set_bind_ip", Base.base_client_set_bind_ip(handle, args[3]))
                    || !Succeeded(handle, "base_client_set_device_id_for_bind_ip", Base.base_client_set_device_id_for_bind_ip(handle, args[3], args[1]))))
                return 1;
            if (!Succeeded(handle, "base_client_start", Base.base_client_start(handle))
                || !Succeeded(handle, "base_client_start_accept", Base.base_client_start_accept(handle))
                || !Succeeded(handle, "base_client_start_accept_content_delivery", Base.base_client_start_accept_content_delivery(handle)))
                return 1;

            string command;
            // ReadLine returns null at end of input, which ends the loop just like "quit"; Trim
            // lets padded commands match.
            while ((command = Console.ReadLine()?.Trim()) != null && command != "quit")
            {
                switch (command)
                {
                    case "stats":
                        PrintStatistics(handle);
                        break;
                    case "logs":
                        Console.Write(_logBuffer.GetCombined());
                        break;
                    default:
                        Console.WriteLine("Commands: stats, logs, quit");
                        break;
                }
            }

            if (!Succeeded(handle, "base_client_end_accept", Base.base_client_end_accept(handle))
                || !Succeeded(handle, "base_client_stop", Base.base_client_stop(handle)))
                return 1;
            Base.base_client_free(handle);
            return 0;
        }

        /// <summary>
        /// A zero result means success; any other prints the call's name with the last error and
        /// frees the handle, so the caller must stop using it.
        /// </summary>
        private static bool Succeeded(IntPtr handle, string call, int result)
        {
            if (result == 0)
                return true;
            Console.Error.WriteLine($"{call} failed: {Base.LastError()}");
            Base.base_client_free(handle);
            return false;
        }

        private static void PrintStatistics(IntPtr handle)
        {
            Base.base_client_get_statistics(handle, out var traffic);
            Console.WriteLine($"Traffic: inbound {traffic.inbound_traffic}, outgoing {traffic.outgoing_traffic}, requests {traffic.requests_count}");
            Base.base_client_get_ballance(handle, out var balance);
            Console.WriteLine($"Balance: {balance.ballance}, earned in the last 30 days {balance.earn_last_30_days}");
            Base.base_client_get_content_delivery_statistics(handle, out var delivery);
            Console.WriteLine($"Content delivery: {delivery.billing_hours} h {delivery.billing_minutes} min");
        }

        /// <summary>
        /// The line is stored before it is printed, so heartbeat lines the console drops can still
        /// be shown by "logs".
        /// </summary>
        private static void OnLog(IntPtr userData, IntPtr message)
        {
            string line = Marshal.PtrToStringAnsi(message);
            _logBuffer.AddLine(line);
            Console.WriteLine(line);
        }

        private static void OnStatus(IntPtr userData, int status, IntPtr bindIp)
        {
            Console.WriteLine($"Status {status}, bind IP {Marshal.PtrToStringAnsi(bindIp)}");
        }
    }
}
