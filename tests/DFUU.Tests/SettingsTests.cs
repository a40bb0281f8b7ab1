/*
 * Checks how AppInfo.xml maps its layout and name texts to numbers, and how SilentMode.ParseArgs
 * maps the first command-line argument to a CommandType.
 */
using Silent;
using System;
using System.IO;
using Xunit;
using XmlParser;

namespace DFUU.Tests
{
    /// <summary>
    /// What the start reads before it runs a job: AppInfo.xml and the command line.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own temp folder and
        /// never sees another test's AppInfo.xml.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        /// <summary>
        /// "kst" gives layout 1 and "ShowName" gives name type 1. Texts that match neither give 0
        /// in both fields.
        /// </summary>
        [Theory]
        [InlineData("kst", "ShowName", 1, 1)]
        [InlineData("Other", "Other", 0, 0)]
        public void AppInfoGivesTheLayoutAndNameTypes(string layout, string names, int layoutType, int nameType)
        {
            File.WriteAllText(Path.Combine(folder, "AppInfo.xml"), $"<AppInfo><App><GuiLayoutType>{layout}</GuiLayoutType><ShowCompomentType>{names}</ShowCompomentType></App></AppInfo>");

            AppInfo appInfo = new UiXmlParser("AppInfo.xml", folder).GetAppInfo();

            Assert.Equal(layoutType, appInfo.GuiLayoutType);
            Assert.Equal(nameType, appInfo.ShowCompomentType);
        }

        /// <summary>
        /// An upper-case -VERSION still gives ReadVersion, and an unknown switch gives NotSupport.
        /// The trailing -h is passed in every case, so a Help result can only come from the first
        /// argument.
        /// </summary>
        [Theory]
        [InlineData("-h", CommandType.Help)]
        [InlineData("-VERSION", CommandType.ReadVersion)]
        [InlineData("-ul", CommandType.Upgrade)]
        [InlineData("-f", CommandType.ForceUpgrade)]
        [InlineData("-x", CommandType.NotSupport)]
        public void ParseArgsReadsTheFirstArgument(string argument, CommandType command)
        {
            Assert.Equal(command, new SilentMode(folder).ParseArgs(new[] { argument, "-h" }));
        }

        [Fact]
        public void ParseArgsWithoutArgumentsThrows()
        {
            // An empty array throws, so a caller must not call ParseArgs without arguments. Main
            // only calls it when args is non-empty.
            Assert.Throws<IndexOutOfRangeException>(() => new SilentMode(folder).ParseArgs(new string[0]));
        }
    }
}
