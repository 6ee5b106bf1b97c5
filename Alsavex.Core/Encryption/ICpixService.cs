/*
 * Parses a CPIX document passed as a string into a list of its elements.
 */
using System.Collections.Generic;

namespace Alsavex.Core.Encryption
{
    public interface ICpixService
    {
        List<CpixElement> ExtractCpixElements(string cpixAsString);
    }
}
