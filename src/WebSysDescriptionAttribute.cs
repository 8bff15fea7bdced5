/*
 * Description attribute whose text is a resource key: on first read the key is swapped for the
 * matching Messages resource string, and TypeId makes it count as a plain DescriptionAttribute.
 */
using System;

#region Externally Visible Attributes

namespace Telerik.Lists
{
	[AttributeUsage(AttributeTargets.All)]
	internal class WebSysDescriptionAttribute : System.ComponentModel.DescriptionAttribute
	{
		internal WebSysDescriptionAttribute(string key)
			: base(key)
		{
		}

		private bool replaced;

		public override string Description
		{
			get
			{
				if(!this.replaced)
				{
					this.replaced = true;
					this.DescriptionValue = Resources.Messages.ResourceManager.GetString(base.Description);
				}
				return base.Description;
			}
		}

		public override object TypeId
		{
			get
			{
				return typeof(System.ComponentModel.DescriptionAttribute);
			}
		}
	}
}
#endregion
