/*
 * Marker exception with no message or data, for code paths assumed to be unreachable.
 */
using System;

namespace Alsavex.Core.Validation
{
    [Serializable]
    public sealed class UnreachableCodeException : Exception
    {
        public UnreachableCodeException() : base()
        {
        }
    }
}
