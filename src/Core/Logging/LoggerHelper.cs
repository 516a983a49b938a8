/*
 * Helpers that build a LogMessageModel from logging inputs, cut the namespace off a class name,
 * and read the caller's member name.
 */
using Microsoft.Extensions.Logging;
using Snitch.Core.Logging.Models;
using Snitch.Core.Utilities;
using System;
using System.Collections.Generic;

namespace Snitch.Core.Logging
{
    public static class LoggerHelper
    {

        internal static LogMessageModel ToLogMessageModel(string logMessage, 
                                                        LogLevel logLevel, 
                                                        string fullClassName, 
                                                        List<string> methodsSequence,
                                                        DateTime logTime) 
        {
            // The methodsSequence list is stored as passed, not copied, so later changes to it
            // show in the model.
            return new LogMessageModel()
            {
                ClassFullName = fullClassName,
                ClassNameOnly = GetClassNameOnly(fullClassName),
                LogLevel = logLevel,
                LogTime = logTime,
                MethodsSequence = methodsSequence,
                LogMessage = logMessage
            };
        }

        /// <summary>
        /// Keeps the characters after the last dot: "Snitch.Core.NFile.FileMaster" gives
        /// "FileMaster", a name without dots comes back whole, and one ending in a dot gives an
        /// empty string.
        /// </summary>
        internal static string GetClassNameOnly(string fullClassName)
        {
            var result = "";
            foreach (var item in fullClassName)
            {
                result += item;
                if (item == '.')
                {
                    result = "";
                }
            }
            return result;
        }

        /// <summary>
        /// When no argument is given, the compiler fills caller with the calling member's name.
        /// </summary>
        public static string GetCaller([System.Runtime.CompilerServices.CallerMemberName] string caller = null)
        {
            return caller;
        }
    }
}
