using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Alsavex.Messages.Core;

namespace Alsavex.Messages.Events
{
    /// <summary>
    /// Event raised once audio streams are encoded.
    /// </summary>
    public interface IAudioStreamsEncoded : IEvent, IMessage, IHaveBasicJobProperties
    {
        /// <summary>
        /// A list of files of encoded audio files.
        /// </summary>
        [Required, InternalMessageProperty]
        List<EncodedFile> EncodedFiles { get; set; }
    }
}
