// Stand-in for the maker's shared abstractions library (clock, ids, timers, logging, extensions,
// binary reading): only the members the adapter and the NTCIP 1206 library call.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Braroro.Elvovia.TC.Libs.Abstractions
{
    public static class Clock
    {
        public static DateTime Now => DateTime.UtcNow;
    }

    public static class UidGenerator
    {
        public static string New => Guid.NewGuid().ToString();
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Util
{
    /// <summary>Timer settings in seconds: the first tick after DueTime, then one every Period.</summary>
    public class TimerOptions
    {
        public int DueTime { get; set; }
        public int Period { get; set; }
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Logging
{
    public static class Logger
    {
        public static void Trace(string message, Exception e = null) => Write("TRACE", message, e);
        public static void Debug(string message, Exception e = null) => Write("DEBUG", message, e);
        public static void Info(string message, Exception e = null) => Write("INFO", message, e);
        public static void Warn(string message, Exception e = null) => Write("WARN", message, e);
        public static void Error(string message, Exception e = null) => Write("ERROR", message, e);

        private static void Write(string level, string message, Exception e)
            => Console.WriteLine($"{DateTime.UtcNow:O} {level} {message}{(e == null ? "" : " | " + e)}");
    }

    public static class LogHelper
    {
        public static string ToStringLog(this object value) => JsonConvert.SerializeObject(value);
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Extensions
{
    public static class Extensions
    {
        /// <summary>Runs the action on every item at once and returns the items.</summary>
        public static IEnumerable<T> ForEachItem<T>(this IEnumerable<T> items, Action<T> action)
        {
            var list = items.ToList();
            list.ForEach(action);
            return list;
        }

        /// <summary>Rounds down to a multiple of the period in seconds, keeping the Kind.</summary>
        public static DateTime RoundToPeriod(this DateTime time, int seconds)
            => new DateTime(time.Ticks - time.Ticks % TimeSpan.FromSeconds(seconds).Ticks, time.Kind);

        public static DateTime SubtractDays(this DateTime time, int days) => time.AddDays(-days);

        /// <summary>UTC whatever the Kind: an unspecified time is taken as UTC already.</summary>
        public static DateTime ToStableUniversalTime(this DateTime time)
            => time.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(time, DateTimeKind.Utc) : time.ToUniversalTime();

        public static IEnumerable<(T item, int index)> LoopIndex<T>(this IEnumerable<T> items) => items.Select((item, index) => (item, index));

        public static string ToByteHexString(this byte[] bytes) => Convert.ToHexString(bytes);
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.BinaryConversion
{
    /// <summary>Reads big-endian values one after the other from a byte array.</summary>
    public class BinaryHelper
    {
        private readonly byte[] data;
        private int position;

        public BinaryHelper(byte[] data) => this.data = data ?? throw new ArgumentNullException(nameof(data));

        public byte ReadByte() => ReadBytes(1)[0];

        public short ReadShort() => (short)((ReadByte() << 8) | ReadByte());

        public int ReadInt() => (ReadShort() << 16) | (ushort)ReadShort();

        public byte[] ReadBytes(int count)
        {
            if (position + count > data.Length)
            {
                throw new IndexOutOfRangeException($"Cannot read {count} bytes at {position} of {data.Length}");
            }
            var bytes = data.AsSpan(position, count).ToArray();
            position += count;
            return bytes;
        }

        public DateTime ReadUnixDateTime() => DateTime.UnixEpoch.AddSeconds((uint)ReadInt());
    }
}
