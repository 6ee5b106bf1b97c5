/*
 * Event reporting encoded video streams, with a required encoding ID and the required blob
 * locations of the encoded files, tagged InternalMessageProperty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Alsavex.Messages.Core;

namespace Alsavex.Messages.Events
{
    public interface IVideoStreamsEncoded : IEvent, IMessage, IHaveBasicJobProperties
    {
        [Required]
        Guid EncodingId { get; set; }

        [Required]
        [InternalMessageProperty]
        List<BlobFileLocation> EncodedFiles { get; set; }
    }
}
