/*
 * Only constructs a DataServiceQueryException, which ties this assembly to
 * System.Data.Services.Client.
 */
namespace Alsavex.Infrastructure
{
    using System.Data.Services.Client;

    internal class References
    {
        internal References()
        {
            new DataServiceQueryException();
        }
    }
}
