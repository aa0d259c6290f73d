using System;
using System.IO;
using Garveno.Client;
using Xunit;

namespace Garveno.Tests.Library
{
    public class SettingsTests
    {
        [Fact]
        public void SavedSettingsAndGroupsLoadBack()
        {
            var settings = Settings.Default;
            string oldFile = settings.FileName;
            settings.FileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Settings.xml");
            try
            {
                settings.Properties.Clear();
                settings.Groups.Clear();
                settings.Set("ServerUrl", "http://a/");
                settings.Set("serverurl", "http://b/");
                settings.Set("DbVersion", 3);
                settings.Set("Flag", true);
                settings.GetGroup("Packing_BatchSize").Set("12", 40);
                settings.Save();

                settings.Properties.Clear();
                settings.Groups.Clear();
                settings.GetGroup("PACKING_batchsize").Set("99", 1);
                settings.Load();

                Assert.Equal("http://b/", settings.Get("SERVERURL"));
                Assert.Single(settings.Properties, p => p.Key.Equals("serverurl", StringComparison.OrdinalIgnoreCase));
                Assert.Equal(3, settings.GetIntDefault("DbVersion"));
                Assert.True(settings.GetBoolDefault("Flag"));
                var group = settings.GetGroup("packing_batchsize");
                Assert.Equal(40, group.GetInt("12"));
                Assert.Null(group.GetInt("99")); // the group read from the file replaces the one in memory

                settings.FileName += ".missing";
                settings.Load();
                Assert.Equal("http://b/", settings.Get("ServerUrl"));
            }
            finally
            {
                settings.FileName = oldFile;
            }
        }
    }
}
