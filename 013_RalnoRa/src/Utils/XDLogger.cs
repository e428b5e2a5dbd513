using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Wraps an NLog logger so that logging never throws, and so that complex arguments are written
    /// as JSON with SensitiveField-marked members left out.
    /// </summary>
    public class XDLogger
    {
        /// <summary>
        /// Fatal is pinned to 5 and Warn is 3, so no member has the value 4; any value without a
        /// case in LogInternal throws and is then suppressed.
        /// </summary>
        private enum XDLogLevel
        {
            Trace = 0,
            Debug,
            Info,
            Warn,
            Fatal = 5
        }

        private readonly NLog.Logger _logger;

        public XDLogger(NLog.Logger logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger", "Logger cannot be null");
            }

            _logger = logger;
        }

        public void Debug(string format, params object[] args)
        {
            LogInternal(XDLogLevel.Debug, format, args);
        }

        /// <summary>
        /// Handling errors in the catch block of the calling method should be avoided, as it requires boilerplate code
        /// After the boilerplate code, all errors are consistently handled and can be modified later on with less
        /// effort if it is ever needed.
        /// We can suppress exceptions in this except handler since a crash in the error handling logic should
        /// not crash the application.
        /// </summary>
        /// <param name="ex">The error to be logged.</param>
        /// <param name="method">The name of the method where the exception was thrown.</param>
        public void Error(Exception ex, [CallerMemberName] string method = null)
        {
            try
            {
                // Each inner exception of an AggregateException is logged as its own entry under
                // the same method name, so a nested failure is not hidden inside one wrapper
                // entry.
                if (ex is AggregateException aggregateEx)
                {
                    foreach (var innerEx in aggregateEx.InnerExceptions)
                    {
                        _logger.Error(innerEx, "Method={0} Error={1}", method, innerEx);
                    }
                }
                else
                {
                    _logger.Error(ex, "Method={0} Error={1}", method, ex);
                }
            }
            catch
            {
                // Supress
            }
        }

        public void Fatal(string format, params object[] args)
        {
            LogInternal(XDLogLevel.Fatal, format, args);
        }

        public void Info(string format, params object[] args)
        {
            LogInternal(XDLogLevel.Info, format, args);
        }

        /// <summary>
        /// The message is passed as a format argument rather than as the format, so braces in it
        /// are not parsed as placeholders.
        /// </summary>
        public void InfoSolo(string message, [CallerMemberName] string method = null)
        {
            try
            {
                _logger.Info("Method={0} Message={1}", method, message);
            }
            catch
            {
                // Supress
            }
        }

        public void Trace(string format, params object[] args)
        {
            LogInternal(XDLogLevel.Trace, format, args);
        }

        public void Warn(string format, params object[] args)
        {
            LogInternal(XDLogLevel.Warn, format, args);
        }

        private void LogInternal(XDLogLevel level, string format, params object[] args)
        {
            try
            {
                // A null args array skips serialization and goes straight to NLog.
                if (args != null)
                {
                    var settings = new JsonSerializerSettings { ContractResolver = new SkipAttributedFieldsContractResolver<SensitiveField>() };
                    args = args.Select(arg =>
                    {
                        // Strings and primitives pass through as they are. Any other object,
                        // including enums, decimals and DateTime, is replaced by its JSON form.
                        // For example, an entity with Name "A" and a SensitiveField-marked
                        // Password is written as {"Name":"A"}.
                        if (arg != null && !(arg is string) && !arg.GetType().IsPrimitive)
                        {
                            return JsonConvert.SerializeObject(arg, settings);
                        }

                        return arg;
                    }).ToArray();
                }

                // The serializing step and the NLog call share one try, so a serialization failure
                // drops the whole entry silently.
                switch (level)
                {
                    case XDLogLevel.Trace:
                        _logger.Trace(format, args);
                        break;
                    case XDLogLevel.Debug:
                        _logger.Debug(format, args);
                        break;
                    case XDLogLevel.Info:
                        _logger.Info(format, args);
                        break;
                    case XDLogLevel.Warn:
                        _logger.Warn(format, args);
                        break;
                    case XDLogLevel.Fatal:
                        _logger.Fatal(format, args);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("level", level, null);
                }
            }
            catch
            {
                // Supress
            }
        }
    }
}
