/*
 * Tests the console writers and the log buffer: per-line stamping and heartbeat filtering, whole
 * lines under concurrent writes, and keeping only the newest lines in order.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using NamedPipeExample;
using telbemex;
using Xunit;

namespace NamedPipeExample.Tests
{
    public class WriterTests
    {
        /// <summary>
        /// A date, a time to the millisecond and "UTC ", which must prefix every written line.
        /// </summary>
        private const string Stamp = @"\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} UTC ";

        [Fact]
        public void TimestampedWriterStampsLinesAndDropsHeartbeats()
        {
            var output = new StringWriter();
            var writer = new TimestampedTextWriter(output);

            writer.WriteLine("node up");
            // Both heartbeat lines, one passed as an object, must be dropped whatever their letter
            // case, leaving only two stamped lines.
            writer.WriteLine("CERTIFICATION SUCCESSFUL. SENDHEARTBEAT");
            writer.WriteLine((object)new StringBuilder("certification successful. sendheartbeat"));
            writer.WriteLine((object)42);

            string[] lines = output.ToString().Split(output.NewLine, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, lines.Length);
            Assert.Matches("^" + Stamp + "node up$", lines[0]);
            Assert.Matches("^" + Stamp + "42$", lines[1]);
        }

        [Fact]
        public void SyncWriterKeepsLinesFromSeveralThreadsWhole()
        {
            var output = new StringWriter();
            var writer = new SyncTextWriter(new TimestampedTextWriter(output), new object());

            var threads = Enumerable.Range(0, 4).Select(thread => new Thread(() =>
            {
                // Four threads write 2000 lines each, 8000 in all; any mixing inside a line would
                // break the count or the per-line pattern.
                for (int i = 0; i < 2000; i++)
                    writer.WriteLine($"thread {thread} line {i}");
            })).ToList();
            threads.ForEach(t => t.Start());
            threads.ForEach(t => t.Join());

            string[] lines = output.ToString().Split(output.NewLine, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(8000, lines.Length);
            Assert.All(lines, line => Assert.Matches("^" + Stamp + @"thread \d line \d+$", line));
        }

        [Fact]
        public void RollingLogBufferKeepsTheNewestLinesInOrder()
        {
            var buffer = new RollingLogBuffer(3);
            foreach (string line in new[] { "a", "b", "c", "d", "e" })
                buffer.AddLine(line);

            // With capacity 3 after five lines, a and b are evicted and c, d, e come back oldest
            // first, each ending in the platform newline.
            Assert.Equal("c\nd\ne\n".Replace("\n", Environment.NewLine), buffer.GetCombined());
            Assert.Throws<ArgumentException>(() => new RollingLogBuffer(0));
        }
    }
}
