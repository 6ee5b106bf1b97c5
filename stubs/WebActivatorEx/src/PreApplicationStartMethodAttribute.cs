// Stand-in for WebActivatorEx's PreApplicationStartMethodAttribute: names a static method to run before the application starts.
using System;
using System.Reflection;

namespace WebActivatorEx
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class PreApplicationStartMethodAttribute : Attribute
	{
		public PreApplicationStartMethodAttribute(Type type, string methodName)
		{
			Type = type;
			MethodName = methodName;
		}

		public Type Type { get; }

		public string MethodName { get; }

		internal void InvokeMethod()
		{
			Type.GetMethod(MethodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
				.Invoke(null, null);
		}
	}
}
