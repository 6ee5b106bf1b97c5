/*
 * Names used to build or query a DASH manifest. These are the XML namespaces for the manifest, the
 * common-encryption and the protection-header elements, together with the element names qualified
 * by them.
 */
using System;
using System.Xml.Linq;

namespace Alsavex.MediaProcessing
{
	internal static class DashConstants
	{
		// Namespaces.
		public const string MpdNamespace = "urn:mpeg:dash:schema:mpd:2011";
		public const string CencNamespace = "urn:mpeg:cenc:2013";
		public const string PlayReadyNamespace = "urn:microsoft:playready";

		// Element names.
		public static readonly XName PeriodName = XName.Get("Period", MpdNamespace);
		public static readonly XName AdaptationSetName = XName.Get("AdaptationSet", MpdNamespace);
		public static readonly XName ContentProtectionName = XName.Get("ContentProtection", MpdNamespace);

		public static readonly XName PsshName = XName.Get("pssh", CencNamespace);
		public static readonly XName ProName = XName.Get("pro", PlayReadyNamespace);

		// Helpers
		public static string GetProtectionSystemSchemeIdUri(Guid systemId)
		{
			// The Guid uses its default hyphenated form, giving "urn:uuid:" followed by the
			// 36-character ID.
			return $"urn:uuid:{systemId}";
		}
	}
}
