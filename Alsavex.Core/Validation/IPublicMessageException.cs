/*
 * Exception contract exposing a separate PublicMessage text.
 */
using System;

namespace Alsavex.Core.Validation
{
    public interface IPublicMessageException
    {
        String PublicMessage { get; }
    }
}
