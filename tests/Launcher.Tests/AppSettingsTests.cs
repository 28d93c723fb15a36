using System;
using System.IO;
using GarmeNix.Features;
using Xunit;

namespace Launcher.Tests
{
    public class AppSettingsTests
    {
        [Fact]
        public void DeployRootIsCreatedUnderLocalApplicationData()
        {
            string expected = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RenroRo", "Deploy");
            Assert.Equal(expected, AppSettings.DeployRoot);
            Assert.True(Directory.Exists(expected));
        }

        [Fact]
        public void SavedDeployPathReadsBackOnlyWhileTheFolderExists()
        {
            string folder = Path.Combine(AppSettings.DeployRoot, "saved");
            Directory.CreateDirectory(folder);

            AppSettings.SavedDeployPath = folder;
            Assert.Equal(folder, AppSettings.SavedDeployPath);

            Directory.Delete(folder);
            Assert.Null(AppSettings.SavedDeployPath);
        }
    }
}
