/*
 * Attaches a name string to a property; the name is readable later through reflection.
 */
using System;

namespace GartaRix.Data.Mapping.Attributes
{
	/// <summary>
	/// The compiler rejects this attribute on anything other than a property.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class BackingFieldAttribute : Attribute
	{
		public BackingFieldAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}
}
