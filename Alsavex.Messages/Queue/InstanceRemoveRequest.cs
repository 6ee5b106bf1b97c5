/*
 * Request naming a role and instance to remove, tagged with an Id.
 */
namespace Alsavex.Messages.Queue
{
    public class InstanceRemoveRequest
    {
        public string Id { get; set; }
        public string RoleName { get; set; }
        public string InstanceName { get; set; }
    }
}
