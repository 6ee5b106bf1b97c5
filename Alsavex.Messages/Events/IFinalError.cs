using System.ComponentModel.DataAnnotations;
using Alsavex.Messages.Core;

namespace Alsavex.Messages.Events
{
    public interface IFinalError : IEvent, IMessage, IHaveBasicJobProperties
    {
        [Required]
        string ExceptionMessage { get; set; }
        /// <summary>
        /// Optional, unlike ExceptionMessage, so validation passes when it is null.
        /// </summary>
        string PublicMessage { get; set; }
        /// <summary>
        /// The code read from the "ERROR CODE - nnnn" text of the exception, 0 when it has none.
        /// </summary>
        int ErrorCode { get; set; }

        /// <summary>
        /// Marked internal-only; stack trace and body carry diagnostics meant to stay on the
        /// message bus.
        /// </summary>
        [InternalMessageProperty]
        string StackTrace { get; set; }
        [InternalMessageProperty]
        string MessageBody { get; set; }
    }
}
