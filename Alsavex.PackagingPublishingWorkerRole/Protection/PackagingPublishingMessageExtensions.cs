/*
 * Treats a message as DRM-protected whenever its Base64 content key is non-null.
 */
namespace Alsavex.PackagingPublishingWorkerRole.Protection
{
	internal static class PackagingPublishingMessageExtensions
	{
		internal static bool UseDrmProtection(this Messages.Queue.PackagingPublishingMessage message)
		{
			return message.Base64ContentKey != null;
		}
	}
}
