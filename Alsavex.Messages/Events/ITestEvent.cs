/*
 * Test event for a job, carrying a single required text message.
 */
using System.ComponentModel.DataAnnotations;
using Alsavex.Messages.Core;

namespace Alsavex.Messages.Events
{
    public interface ITestEvent : IEvent, IMessage, IHaveBasicJobProperties
    {
        [Required]
        string TestMessage { get; set; }
    }
}
