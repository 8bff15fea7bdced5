/*
 * Embedded-template attribute whose description is a resource key, looked up in the Messages
 * resources on every read without caching; TypeId reports EmbeddedTemplateAttribute, so it is
 * treated as that attribute type.
 */
using System;
using Telerik.Web;

#region Externally Visible Attributes

namespace Telerik.Lists
{
	[AttributeUsage(AttributeTargets.Property)]
	internal class WebSysTemplate : EmbeddedTemplateAttribute
	{
		public WebSysTemplate(string resourceName, string description, string defaultExternalPath, bool isFrontEnd, string lastModified)
			:base(resourceName, description, defaultExternalPath, isFrontEnd, lastModified)
		{
		}

		public override string Description
		{
			get
			{
				return Resources.Messages.ResourceManager.GetString(base.Description);
			}
		}

		public override object TypeId
		{
			get
			{
				return typeof(EmbeddedTemplateAttribute);
			}
		}
	}
}
#endregion
