using System;
using System.IO;

namespace Telerik.Lists.Tests
{
    /// <summary>Starts every run with empty data files for the providers of App.config.</summary>
    internal static class TestData
    {
        static TestData()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        public static ListManager Manager(string provider)
        {
            return new ListManager(provider);
        }
    }
}
