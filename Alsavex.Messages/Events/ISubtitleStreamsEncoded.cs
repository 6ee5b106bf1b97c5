/*
 * A job event carrying its encoded files, a property marked both required and internal.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Alsavex.Messages.Core;

namespace Alsavex.Messages.Events
{
    public interface ISubtitleStreamsEncoded : IEvent
    {
        [Required, InternalMessageProperty]
        List<EncodedFile> EncodedFiles { get; set; }
    }
}
