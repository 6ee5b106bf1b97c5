// Stand-in for Swashbuckle 5.x's XML comment filters: summaries from the compiler's XML documentation files become
// operation summaries and schema descriptions. A missing file is skipped; '\' in a path is read as the directory separator.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.Http.Controllers;
using System.Web.Http.Description;
using System.Xml.Linq;
using Newtonsoft.Json.Serialization;

namespace Swashbuckle.Swagger
{
	internal class XmlComments : IOperationFilter, ISchemaFilter
	{
		private readonly Dictionary<string, XElement> _members = new Dictionary<string, XElement>();

		public XmlComments(IEnumerable<string> paths)
		{
			foreach (var path in paths.Select(p => p.Replace('\\', Path.DirectorySeparatorChar)).Where(File.Exists))
			{
				foreach (var member in XDocument.Load(path).Descendants("member"))
					_members[(string)member.Attribute("name")] = member;
			}
		}

		/// <summary>
		/// Only the summary, remarks and param tags are read here, and response tags are ignored;
		/// Swashbuckle's own XML comments operation filter also turns response tags that carry a
		/// code into response descriptions.
		/// </summary>
		public void Apply(Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription)
		{
			var method = (apiDescription.ActionDescriptor as ReflectedHttpActionDescriptor)?.MethodInfo;
			if (method == null || !_members.TryGetValue(MemberId(method), out var member))
				return;

			operation.summary = Text(member.Element("summary"));
			operation.description = Text(member.Element("remarks"));
			foreach (var parameter in operation.parameters ?? new List<Parameter>())
				parameter.description = Text(member.Elements("param").FirstOrDefault(p => (string)p.Attribute("name") == parameter.name));
		}

		public void Apply(Schema schema, SchemaRegistry schemaRegistry, Type type)
		{
			if (_members.TryGetValue("T:" + TypeId(type), out var typeMember))
				schema.description = Text(typeMember.Element("summary"));

			if (!(schemaRegistry.ContractResolver.ResolveContract(type) is JsonObjectContract contract))
				return;
			foreach (var property in contract.Properties.Where(p => schema.properties.ContainsKey(p.PropertyName)))
			{
				if (_members.TryGetValue("P:" + TypeId(property.DeclaringType) + "." + property.UnderlyingName, out var propertyMember))
					schema.properties[property.PropertyName].description = Text(propertyMember.Element("summary"));
			}
		}

		private static string MemberId(MethodInfo method)
		{
			var parameters = method.GetParameters();
			var id = "M:" + TypeId(method.DeclaringType) + "." + method.Name;
			return parameters.Length == 0 ? id : id + "(" + string.Join(",", parameters.Select(p => ParameterTypeId(p.ParameterType))) + ")";
		}

		private static string TypeId(Type type) => (type.IsGenericType ? type.GetGenericTypeDefinition() : type).FullName.Replace('+', '.');

		private static string ParameterTypeId(Type type)
		{
			if (type.IsArray)
				return ParameterTypeId(type.GetElementType()) + "[]";
			if (!type.IsGenericType)
				return type.FullName.Replace('+', '.');
			var name = type.GetGenericTypeDefinition().FullName;
			return name.Substring(0, name.IndexOf('`')).Replace('+', '.') + "{" + string.Join(",", type.GetGenericArguments().Select(ParameterTypeId)) + "}";
		}

		/// <summary>
		/// The element's text with its line breaks and indentation folded; a cref stands for its last name part.
		/// </summary>
		private static string Text(XElement element)
		{
			if (element == null)
				return null;
			var text = string.Concat(element.Nodes().Select(node =>
				node is XElement child && child.Attribute("cref") != null ? ((string)child.Attribute("cref")).Split('.').Last() : (node as XElement)?.Value ?? node.ToString()));
			return Regex.Replace(System.Net.WebUtility.HtmlDecode(text), @"\s+", " ").Trim();
		}
	}
}
