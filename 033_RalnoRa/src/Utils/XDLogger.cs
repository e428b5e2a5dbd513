/*
 * Routes application logging to the NLog Logger assigned to the static Logger property. The level
 * methods taking a format and arguments go through LogInternal, which turns complex arguments into
 * JSON and leaves out properties marked SensitiveField. The Solo methods and Error(Exception) log
 * a fixed template holding the calling member's name, which the compiler fills in. Every method
 * catches all exceptions, so logging failures, including a Logger that was never assigned, do not
 * reach the caller.
 */
using Newtonsoft.Json;
using NLog;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using RalnoRa.Entities;

namespace RalnoRa.Utils {
    internal static class XDLogger {
        /// <summary>
        /// Must be assigned before logging; until then each call fails inside its try block and the
        /// entry is dropped.
        /// </summary>
        internal static Logger Logger { get; set; }

        public static void Debug(string format, params object[] args) {
            LogInternal(XDLogLevel.Debug, format, args);
        }

        /// <summary>
        /// The message is logged as given, without JSON handling, together with the caller's member
        /// name.
        /// </summary>
        public static void DebugSolo(string message, [CallerMemberName] string method = null) {
            try {
                Logger.Debug("Method={0} Message={1}", method, message);
            } catch {
            }
        }

        public static void Error(Exception ex, [CallerMemberName] string method = null) {
            try {
                // Each inner exception of an AggregateException becomes its own entry, tagged with
                // the same method name.
                if (ex is AggregateException aex) {
                    foreach (var inner in aex.InnerExceptions) {
                        Logger.Error(inner, "Method={0} Error={1}", method, inner);
                    }
                } else {
                    Logger.Error(ex, "Method={0} Error={1}", method, ex);
                }
            } catch {
            }
        }

        public static void Error(string message) {
            LogInternal(XDLogLevel.Error, message);
        }

        public static void Fatal(string format, params object[] args) {
            LogInternal(XDLogLevel.Fatal, format, args);
        }

        public static void Info(string format, params object[] args) {
            LogInternal(XDLogLevel.Info, format, args);
        }

        public static void InfoSolo(string message, [CallerMemberName] string method = null) {
            try {
                Logger.Info("Method={0} Message={1}", method, message);
            } catch {
            }
        }

        public static void Trace(string format, params object[] args) {
            LogInternal(XDLogLevel.Trace, format, args);
        }

        public static void Warn(string format, params object[] args) {
            LogInternal(XDLogLevel.Warn, format, args);
        }

        public static void WarnSolo(string message, [CallerMemberName] string method = null) {
            try {
                Logger.Warn("Method={0} Message={1}", method, message);
            } catch {
            }
        }

        private static void LogInternal(XDLogLevel level, string format, params object[] args) {
            try {
                object[] serializedArgs;

                // A null argument array is passed through unchanged.
                if (args == null) {
                    serializedArgs = args;
                } else {
                    var settings = new JsonSerializerSettings {
                        ContractResolver = new SkipAttributedFieldsContractResolver<SensitiveFieldAttribute>()
                    };

                    // Nulls, strings and primitives such as int or bool pass unchanged. Any other
                    // value, such as an object, a DateTime or a decimal, is replaced by its JSON
                    // text, so its placeholder prints JSON; enums come out as numbers by
                    // Json.NET's default.
                    serializedArgs = args.Select(arg =>
                        (arg != null && !(arg is string) && !arg.GetType().IsPrimitive)
                            ? JsonConvert.SerializeObject(arg, settings)
                            : arg
                    ).ToArray();
                }

                switch (level) {
                    case XDLogLevel.Trace:
                        Logger.Trace(format, serializedArgs);
                        break;
                    case XDLogLevel.Debug:
                        Logger.Debug(format, serializedArgs);
                        break;
                    case XDLogLevel.Info:
                        Logger.Info(format, serializedArgs);
                        break;
                    case XDLogLevel.Warn:
                        Logger.Warn(format, serializedArgs);
                        break;
                    case XDLogLevel.Error:
                        Logger.Error(format, serializedArgs);
                        break;
                    case XDLogLevel.Fatal:
                        Logger.Fatal(format, serializedArgs);
                        break;
                    default:
                        // The public methods each pass one of the six handled levels, so this
                        // branch is not reached from them; if it were, the catch below would
                        // swallow the exception.
                        throw new ArgumentOutOfRangeException(nameof(level), level, null);
                }
            } catch {
            }
        }
    }
}
