/*
 * Boots the web application by building a dependency resolver with service bus wiring, adding
 * tenant authentication and response-header filters, and limiting serialization to JSON with enums
 * written as strings. The resolver lives in a static field guarded by one lock, and the static
 * properties resolve services from it on each read. They therefore work only after
 * Application_Start has run and before Application_End disposes the resolver.
 */
using Alsavex.Core.Configuration;
using Alsavex.Core.Encryption;
using Alsavex.Core.NServiceBus;
using Alsavex.Core.Reporting;
using Alsavex.Init;
using Alsavex.WebApi.Filters;
using Alsavex.WebApi.Security;
using System.Net.Http.Formatting;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json.Converters;

namespace Alsavex.WebApi
{
	public class Global : HttpApplication
	{
		private static readonly object Locker = new object();
		private static DependencyResolver _resolver;

		public static IFullServiceBus Bus
		{
			get { lock (Locker) return _resolver.Resolve<IFullServiceBus>(); }
		}

		/// <summary>
		/// Unlike the other accessors, this returns null instead of failing when the resolver isn't
		/// built yet or no certificate locator resolves; each read creates a new service.
		/// </summary>
		public static RsaCryptographicService RsaCryptographicService
		{
			get
			{
				lock (Locker)
				{
					if (_resolver == null)
						return null;

					var x509CertificateLocator = _resolver.Resolve<IX509CertificateLocator>();
					return x509CertificateLocator == null ? null : new RsaCryptographicService(x509CertificateLocator);
				}
			}
		}

		public static ICpixService CpixService
		{
			get { lock (Locker) return _resolver.Resolve<ICpixService>(); }
		}

		public static IReportingStorage ReportingStorage
		{
			get { lock (Locker) return _resolver.Resolve<IReportingStorage>(); }
		}

		protected void Application_Start()
		{
			lock (Locker)
			{
				_resolver = InfrastructureInitializer.InitWithServiceBusForWeb(
					typeof(Global).Namespace,
					new ConfigFileConfigurationStrategy(),
					null);
			}

			GlobalConfiguration.Configuration.MapHttpAttributeRoutes();

			// The authentication filter receives the same resolver built above.
			GlobalConfiguration.Configuration.Filters.Add(new TenantAuthenticationAttribute(_resolver));
			GlobalConfiguration.Configuration.Filters.Add(new FlexibleServiceModelHeadersAttribute());

			// The JSON formatter is captured before Clear so it can be added back as the only
			// formatter; other media types such as XML stop being handled.
			var formatter = GlobalConfiguration.Configuration.Formatters.JsonFormatter;
			formatter.SerializerSettings.Converters.Add(new StringEnumConverter());

			GlobalConfiguration.Configuration.Formatters.Clear();
			GlobalConfiguration.Configuration.Formatters.Add(formatter);

			GlobalConfiguration.Configuration.EnsureInitialized();
		}

		protected void Application_End()
		{
			// Any later read of the static properties resolves from this disposed resolver.
			lock (Locker) _resolver.Dispose();
		}
	}
}
