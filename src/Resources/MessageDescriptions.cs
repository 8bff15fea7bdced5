namespace Telerik.Lists.Resources
{
    /// <summary>
    /// Names of the resources that describe properties, for <see cref="WebSysDescriptionAttribute"/>.
    /// </summary>
    internal static class MessageDescriptions
    {
        public const string App_DialogTemplate = "App_DialogTemplate";
    }
}
