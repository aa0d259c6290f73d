/*
 * Names the server error codes that get custom handling and maps a code to the message level used
 * to show it.
 */
using Garveno.ProductionClient.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garveno.ProductionClient.Utility
{
    public static class ErrorCodes
    {
        public const string NotEnoughMaterials = "NotEnoughMaterials";
        public const string PreviousProcedureNotReported = "PreviousProcedureNotReported";
        public static readonly HashSet<string> ErrorAsWarning = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            NotEnoughMaterials,
            PreviousProcedureNotReported
        };
        /// <summary>
        /// The lookup ignores case, so "notenoughmaterials" also yields Warning; any code not in
        /// the set, null included, yields Error.
        /// </summary>
        public static MessageLevel GetErrorLevel(string errorCode)
        {
            if (ErrorAsWarning.Contains(errorCode))
                return MessageLevel.Warning;
            return MessageLevel.Error;
        }
    }
}
