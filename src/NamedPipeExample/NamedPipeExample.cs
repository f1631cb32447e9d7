/*
 * Provides two TextWriter decorators and two enums. SyncTextWriter forwards the overridden Write
 * and WriteLine calls to an inner writer while holding a caller-supplied lock.
 * TimestampedTextWriter adds a UTC timestamp and a space in front of each WriteLine and drops
 * lines that contain a fixed phrase.
 */
using System;
using System.IO;
using System.Text;

namespace NamedPipeExample
{
    sealed class SyncTextWriter : TextWriter
{
    private readonly TextWriter _inner;
    /// <summary>
    /// The caller supplies this lock, so only writers built with the same object exclude one
    /// another.
    /// </summary>
    private readonly object _lock;

    public override Encoding Encoding => _inner.Encoding;

    public SyncTextWriter(TextWriter inner, object lockObj)
    {
        _inner = inner;
        _lock = lockObj;
    }

    public override void Write(char value)
    {
        lock (_lock) _inner.Write(value);
    }

    public override void Write(string value)
    {
        lock (_lock) _inner.Write(value);
    }

    public override void WriteLine()
    {
        lock (_lock) _inner.WriteLine();
    }

    public override void WriteLine(string value)
    {
        lock (_lock) _inner.WriteLine(value);
    }

    public override void WriteLine(object value)
    {
        lock (_lock) _inner.WriteLine(value);
    }
}


    /// <summary>
    /// Write calls pass through without a prefix, so Write("a") followed by WriteLine("b") produces
    /// "a" + timestamp + " b" on one line.
    /// </summary>
    sealed class TimestampedTextWriter : TextWriter
    {
        private readonly TextWriter _inner;

        public override Encoding Encoding => _inner.Encoding;

        public TimestampedTextWriter(TextWriter inner)
        {
            _inner = inner;
        }

        /// <summary>
        /// The format has millisecond precision and always uses UTC, not local time.
        /// </summary>
        static string Timestamp() =>
            DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff 'UTC'");

        /// <summary>
        /// Null and whitespace-only lines are never suppressed, so they still receive a timestamp.
        /// </summary>
        static bool IsSuppressedLine(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return false;

            // case-insensitive contains
            if (value.IndexOf("Certification successful. sendHeartBeat", StringComparison.OrdinalIgnoreCase) >= 0)
                return true;

            return false;
        }

        public override void Write(char value)
        {
            _inner.Write(value);
        }

        public override void Write(string value)
        {
            _inner.Write(value);
        }

        /// <summary>
        /// A bare WriteLine still writes a timestamp and a trailing space.
        /// </summary>
        public override void WriteLine()
        {
            _inner.Write(Timestamp()); _inner.Write(' '); _inner.WriteLine();
        }

        public override void WriteLine(string value)
        {
            // Suppression applies only to WriteLine; the same text sent through Write is passed
            // on.
            if (IsSuppressedLine(value))
                return; // suppress entire line
            _inner.Write(Timestamp());
            _inner.Write(' ');
            _inner.WriteLine(value);
        }

        public override void WriteLine(object value)
        {
            // A null object yields null here, so it is not suppressed.
            if (IsSuppressedLine(value?.ToString()))
                return;
            _inner.Write(Timestamp());
            _inner.Write(' ');
            _inner.WriteLine(value);
        }

    }

    enum Transport { None, OpenVpn, WireGuard }
    enum WintunState { Idle, Installing, Success, Failed }
    
}
