/*
 * Keeps the most recent log lines in a fixed-capacity FIFO queue. AddLine and GetCombined each
 * hold a private lock. GetCombined returns the lines oldest first, each ending with a newline.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace telbemex
{
    internal class RollingLogBuffer
    {
        private readonly Queue<string> _lines;
        private readonly int _maxLines;
        private readonly object _lock = new object();

        public RollingLogBuffer(int maxLines)
        {
            // Zero or a negative capacity is rejected.
            if (maxLines <= 0) throw new ArgumentException("maxLines must be > 0");
            _maxLines = maxLines;
            _lines = new Queue<string>(maxLines);
        }

        public void AddLine(string line)
        {
            lock (_lock)
            {
                // With maxLines 3, adding a fourth line removes the first one, so the count stays
                // at 3.
                if (_lines.Count >= _maxLines)
                    _lines.Dequeue(); // remove oldest

                _lines.Enqueue(line);
            }
        }

        public string GetCombined()
        {
            lock (_lock)
            {
                var sb = new StringBuilder();
                foreach (var line in _lines)
                    sb.AppendLine(line);
                return sb.ToString();
            }
        }

        public int Count => _lines.Count;
    }
}
