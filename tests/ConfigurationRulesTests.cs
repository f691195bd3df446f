using System;
using Melrovio.DallaTra.Configuration.FileConfig;
using Melrovio.DallaTra.Factory;
using OSIsoft.AF.Time;
using Xunit;

namespace MelrovioDallaTra.Tests
{
    public class ConfigurationRulesTests
    {
        [Fact]
        public void ConfigFile_SettingsAreMandatory()
        {
            Assert.Equal("DallaTra", ConfigFile.GetAppSetting("DatabaseAF"));
            // A key that is present but blank throws like a missing one, and the message names the
            // key.
            Assert.Contains("BlankSetting", Assert.Throws<Exception>(() => ConfigFile.GetAppSetting("BlankSetting")).Message);
            Assert.Throws<Exception>(() => ConfigFile.GetAppSetting("NoSuchSetting"));
        }

        [Fact]
        public void AFTimeFactory_MaxValueMeansNoTime()
        {
            // DateTime.MaxValue reads back as null (no time); any other time comes back unchanged.
            Assert.Null(AFTimeFactory.ConvertToDateTime(new AFTime(DateTime.MaxValue)));
            var start = new DateTime(2023, 4, 2, 8, 0, 0, DateTimeKind.Local);
            Assert.Equal(start, AFTimeFactory.ConvertToDateTime(new AFTime(start)));
        }
    }
}
