// Stand-in for the Azure fabric's role instance (part of the role host): runs one RoleEntryPoint inside the role's own AppDomain.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Microsoft.WindowsAzure.ServiceRuntime
{
    internal sealed class RoleInstanceRunner : MarshalByRefObject
    {
        private readonly ManualResetEvent _runExited = new ManualResetEvent(false);
        private RoleEntryPoint _role;

        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Creates the role's entry point, calls OnStart and then Run on its own thread. Returns
        /// false when OnStart declines.
        /// </summary>
        public bool Start(string roleAssemblyPath, string roleName, int instanceIndex, Dictionary<string, string> settings)
        {
            RoleEnvironment.Initialize(roleName, instanceIndex, settings);

            var roleType = Assembly.LoadFrom(roleAssemblyPath).GetTypes()
                .First(t => typeof(RoleEntryPoint).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null);
            _role = (RoleEntryPoint)Activator.CreateInstance(roleType);
            if (!_role.OnStart()) return false;

            new Thread(() =>
            {
                try
                {
                    _role.Run();
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"Run of role {roleName} failed: {e}");
                }
                finally
                {
                    _runExited.Set();
                }
            }) { IsBackground = true, Name = roleName + ".Run" }.Start();
            return true;
        }

        public bool WaitForRunExit(int milliseconds)
        {
            return _runExited.WaitOne(milliseconds);
        }

        /// <summary>
        /// True when the role asks to be recycled for the changed settings.
        /// </summary>
        public bool ApplySettings(Dictionary<string, string> settings)
        {
            return RoleEnvironment.ApplySettings(settings);
        }

        public void Stop()
        {
            _role?.OnStop();
        }
    }
}
