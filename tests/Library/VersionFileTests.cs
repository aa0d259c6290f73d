using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Garveno.Client.Models;
using Xunit;

namespace Garveno.Tests.Library
{
    public class VersionFileTests
    {
        [Fact]
        public void ManifestSavedLoadsBack()
        {
            var package = new VersionPackage
            {
                Version = "2.1",
                Revision = 7,
                ReleaseTime = new DateTime(2024, 5, 6, 7, 8, 9),
                Items = new List<VersionPackageItem>
                {
                    new VersionPackageItem { Name = "a.dll", Path = "a.dll", HashCode = "aa" },
                    new VersionPackageItem
                    {
                        Name = "sub", IsFolder = true,
                        Items = new[] { new VersionPackageItem { Name = "b.xml", Path = "sub\\b.xml", HashCode = "bb", UpdatePrinciple = FileUpdatePrinciple.IfNotExists } },
                    },
                    new VersionPackageItem { Name = "empty", IsFolder = true },
                },
            };
            string file = Path.GetTempFileName();
            VersionFile.Save(file, package);

            var loaded = VersionFile.Load(file);
            Assert.Equal("2.1", VersionFile.LoadVersion(file));
            Assert.Equal(7, loaded.Revision);
            Assert.Equal(package.ReleaseTime, loaded.ReleaseTime);
            Assert.Equal(new[] { "sub", "empty", "a.dll" }, loaded.Items.Select(it => it.Name));
            Assert.Null(loaded.Items[1].Items);
            var inner = loaded.Items[0].Items.Single();
            Assert.Equal(("sub\\b.xml", "bb", FileUpdatePrinciple.IfNotExists), (inner.Path, inner.HashCode, inner.UpdatePrinciple));
            Assert.Equal(FileUpdatePrinciple.Default, loaded.Items[2].UpdatePrinciple);

            // a loaded folder without items, and a package without items, save again
            VersionFile.Save(file, loaded);
            VersionFile.Save(file, new VersionPackage { Version = "2.2" });
            Assert.Empty(VersionFile.Load(file).Items);
            File.Delete(file);
        }
    }
}
