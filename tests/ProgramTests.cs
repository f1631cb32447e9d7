/*
 * Runs Program.Main end to end with scripted console input and captured output, checking a full
 * node session and both failure exit codes.
 */
using System;
using System.IO;
using TelbeMex;
using Xunit;

namespace NamedPipeExample.Tests
{
    // Every test here redirects the console, so they stay in one class and never run in parallel.
    public class ProgramTests
    {
        /// <summary>
        /// Standard output and error share one StringWriter and the input string becomes stdin; the
        /// finally block restores all three console streams even if Main throws.
        /// </summary>
        private static (int Code, string Output) Run(string input, params string[] args)
        {
            TextWriter oldOut = Console.Out, oldError = Console.Error;
            TextReader oldIn = Console.In;
            var output = new StringWriter();
            Console.SetOut(output);
            Console.SetError(output);
            Console.SetIn(new StringReader(input));
            try
            {
                int code = Program.Main(args);
                return (code, output.ToString());
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetError(oldError);
                Console.SetIn(oldIn);
            }
        }

        [Fact]
        public void RunsANodeUntilQuit()
        {
            var (code, output) = Run("stats\nlogs\nquit\n", "token", "device-1", "node-1", "127.0.0.1");

            Assert.Equal(0, code);
            // The "UTC" prefix comes from the timestamping writer that Main installs over the
            // captured output.
            Assert.Contains("UTC Status 1, bind IP 127.0.0.1", output);
            Assert.Contains("UTC Traffic: inbound 0, outgoing 0, requests 0", output);
            Assert.Contains("UTC Content delivery: 0 h 0 min", output);
            // the console drops the heartbeat line; the log buffer keeps it for "logs"
            Assert.Single(output.Split('\n'), line => line.Contains("Certification successful. sendHeartBeat"));
            Assert.Contains("UTC Status 0, bind IP 127.0.0.1", output);
        }

        [Fact]
        public void FailsOnMissingArgumentsAndOnAnEmptyToken()
        {
            // One argument is fewer than the two required, so Main returns 2 before any native
            // call.
            Assert.Equal(2, Run("", "token").Code);

            // An empty token makes base_client_new return a zero handle, so Main prints the
            // library's error and returns 1.
            var (code, output) = Run("", "", "device-1");
            Assert.Equal(1, code);
            Assert.Contains("base_client_new failed: token and device id must not be empty", output);
        }
    }
}
