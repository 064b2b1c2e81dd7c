/*
 * Stores an EULA version string on an assembly and reads it back through an extension method on
 * Assembly.
 */
namespace CALVIVAN.Application.Attributes
{
	using System;
	using System.Linq;
	using System.Reflection;

	[AttributeUsage(AttributeTargets.Assembly)]
	public class EULAVersionAttribute : Attribute
	{
		private string _version;

		public EULAVersionAttribute()
			: this(string.Empty)
		{
		}

		public EULAVersionAttribute(string version)
		{
			_version = version;
		}

		public string Version
		{
			get
			{
				return _version;
			}
		}
	}

	public static class AttributeExtensions
	{
		public static string GetEULAVersionAttribute(this Assembly assembly)
		{
			// Returns null when the assembly has no such attribute, and an empty string when the
			// attribute came from the parameterless constructor, so the two cases differ.
			var attribute = assembly.GetCustomAttributes(typeof(EULAVersionAttribute), false).OfType<EULAVersionAttribute>().FirstOrDefault();
			if (attribute != null)
			{
                return attribute.Version;
            }
            return null;
		}
	}
}
