// Stand-in for Microsoft.WindowsAzure.ServiceRuntime.RoleEntryPoint (Azure SDK): the base of a role that the role host starts.
using System.Threading;

namespace Microsoft.WindowsAzure.ServiceRuntime
{
    public abstract class RoleEntryPoint
    {
        public virtual bool OnStart()
        {
            return true;
        }

        /// <summary>
        /// A role without its own Run keeps running until the host stops it.
        /// </summary>
        public virtual void Run()
        {
            Thread.Sleep(Timeout.Infinite);
        }

        public virtual void OnStop()
        {
        }
    }
}
