/*
 * Reply carrying an Id and whether the instance can shut down.
 */
namespace Alsavex.Messages.Queue
{
    public class InstanceRemoveResponse
    {
        public string Id { get; set; }
        public bool CanShutdown { get; set; }
    }
}
