/*
 * Event contract reporting a job's progress in acquiring one file, whose name is required.
 */
using Alsavex.Messages.Core;
using System.ComponentModel.DataAnnotations;

namespace Alsavex.Messages.Events
{
    public interface IFileAquisitionProgress : IEvent, IMessage, IHaveBasicJobProperties
    {
        ushort Progress { get; set; }

        [Required]
        string FileName { get; set; }
    }
}
