/*
 * Two logging paths sit side by side. Instance Log calls forward a message or an exception, tagged
 * with the caller's member name and line, to a weakly held IRuntimeLogger, but only when one is
 * held and reports ready. A lazily created shared SynelixLoggerR keeps a bounded in-memory queue
 * of timestamped, hex-tagged messages. That queue must be activated before anything is kept, and
 * GetCurrentMessages drains it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace QualeVel.Internals
{
    public abstract class SynelixLoggerBase
    {
        private static SynelixLoggerR? LOG_R = null;

        /// <summary>
        /// Held weakly, so the sink can be collected while referenced only here; RuntimeLogger then
        /// yields null and logging is skipped.
        /// </summary>
        private static WeakReference<IRuntimeLogger?> _runtimeLogger = new(null);
        public static SynelixLoggerR R
        {
            get
            {
                if (LOG_R == null)
                {
                    // CompareExchange stores a new instance only if none is set yet, so threads
                    // that race here all return the same stored instance; a losing thread's
                    // instance is discarded.
                    Interlocked.CompareExchange(ref LOG_R, new SynelixLoggerR(), null);
                }
                return LOG_R;
            }
        }
        private static IRuntimeLogger? RuntimeLogger
        {
            get
            {
                if (!_runtimeLogger.TryGetTarget(out var logger))
                {
                    return null;
                }
                return logger;
            }
        }
        private readonly string _typeName;

        private readonly string _border = "-----------------------------------------------------";

        protected SynelixLoggerBase(Type usingInstanceType)
        {
            _typeName = "";
        }

        public void LogEnumerable<T>(string nameOfEnumerable, IEnumerable<T>? enumerable, [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = -1)
        {
        }
        public void LogVar<T>(string nameOfVar, T? value, [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = -1)
        {
        }

        public void Log(string msg, [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = -1)
        {
            // Messages are dropped silently when no sink is held or it is not ready.
            if (RuntimeLogger is { IsReady: true } logger)
            {
                logger.Log(msg, memberName, lineNumber);
            }
        }

        public void Log(Exception ex, [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0)
        {
            if (RuntimeLogger is { IsReady: true } logger)
            {
                logger.LogError(ex, memberName, lineNumber);
            }
        }

        /// <summary>
        /// Activates the shared queue with the given capacity, discarding any messages it already
        /// holds.
        /// </summary>
        public static void ActivateLogR(int logSize)
        {
            R.ActivateLogR(logSize);
        }
    }

    /// <summary>
    /// Keeps only the most recent messages up to the configured size; _lockObject guards
    /// replacement of the queue and each enqueue-and-trim step.
    /// </summary>
    public class SynelixLoggerR
    {
        private int _logSize;
        private readonly object _lockObject = new();
        private bool _activated = false;
        public bool Activated => _activated;
        private ConcurrentQueue<string>? _messages;

        internal SynelixLoggerR() { }

        public void ActivateLogR(int logRSize)
        {
            lock (_lockObject)
            {
                _logSize = logRSize;
                // A fresh queue is created on every call, so reactivating clears earlier messages.
                _messages = new ConcurrentQueue<string>();
                _activated = true;
            }
        }

        public void DeactivateLogR()
        {
            lock (_lockObject)
            {
                _messages = new ConcurrentQueue<string>();
                _activated = false;
            }
        }

        /// <summary>
        /// Fire-and-forget: the call returns before the message is stored, and separate calls run
        /// on pool threads, so stored order can differ from call order.
        /// </summary>
        public async void LogR(uint identifier, string message = "<empty>")
        {
            if (CanLog())
            {
                await Task.Run(() =>
                {
                    AddMessage(identifier, message);
                });
            }
        }

        public void LogR(uint identifier, params object[] messageParts)
        {
            if (CanLog())
            {
                // Routes to the enumerable overload, so the parts are stored comma-joined in
                // brackets, e.g. parts 1 and "a" become [1,a].
                LogR(identifier, new List<object>(messageParts));
            }
        }

        public async void LogR<T>(uint identifier, IEnumerable<T> enumerable)
        {
            if (CanLog())
            {
                await Task.Run(() =>
                {
                    string message = enumerable != null ? $"[{String.Join(",", enumerable)}]" : "<null>";
                    AddMessage(identifier, message);
                });
            }
        }

        private void AddMessage(uint identifier, string message)
        {
            lock (_lockObject)
            {
                try
                {
                    DateTime now = DateTime.Now;
                    // X4 pads to at least four uppercase hex digits: 255 becomes 0x00FF, 70000
                    // becomes 0x11170.
                    string hexaString = "0x" + identifier.ToString("X4");
                    _messages!.Enqueue(now.ToString() + " : " + hexaString + " : " + message);
                    // Trims one oldest entry per add, so the count stays at _logSize: with size 3,
                    // a fourth message drops the first; with size 0, each message is removed right
                    // after it is added.
                    if (_messages!.Count > _logSize)
                    {
                        _messages!.TryDequeue(out _);
                    }
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        public string GetCurrentMessages()
        {
            lock (_lockObject)
            {
                if (!CanLog())
                {
                    return "00:DISABLED";
                }
                if (_messages == null || _messages.Count == 0)
                {
                    return "00:EMPTY";
                }
                try
                {
                    // Joining and then swapping in a new queue drains it, so each message is
                    // returned by only one call.
                    string message = String.Join("\n", _messages!);
                    _messages = new ConcurrentQueue<string>();
                    return message;
                }
                catch (Exception)
                {
                }
            }
            // Reached only when joining the messages throws.
            return "00:FAILED";
        }

        private bool CanLog()
        {
            // Both checks are needed because the LogR overloads call this without the lock before
            // scheduling work on the queue.
            return _activated && _messages!= null;
        }
    }
}
