/*
 * Checks that InstallLib's Arguments reads a command line into a lookup by name that ignores case.
 * It accepts the -, -- and / prefixes, takes a value after : or =, or from the next word, strips
 * surrounding quotes, and reads a bare switch as "true". For a repeated name it keeps the first
 * value, and it ignores words that belong to no switch.
 */
using InstallLib;
using Xunit;

namespace PRINONIA.Tests
{
    public class ArgumentsTests
    {
        [Fact]
        public void ParsesEveryListedForm()
        {
            var a = new Arguments(new[] { "-param1", "value1", "--param2", "/param3:\"Test-:-work\"",
                "/param4=happy", "-param5", "'nice one'", "/flag" });
            Assert.Equal("value1", a["param1"]);
            Assert.Equal("true", a["param2"]);
            Assert.Equal("Test-:-work", a["param3"]);
            Assert.Equal("happy", a["param4"]);
            Assert.Equal("nice one", a["param5"]);
            Assert.Equal("true", a["flag"]);
        }

        [Fact]
        public void FirstValueWinsAndStrayValuesAreDropped()
        {
            // "stray" comes before any switch and "d" follows a "c" that -z has already taken, so
            // neither becomes a name.
            var a = new Arguments(new[] { "stray", "/x:1", "/x:2", "-y", "a", "-y", "b", "-z", "c", "d" });
            Assert.Equal("1", a["x"]);
            Assert.Equal("a", a["y"]);
            Assert.Equal("c", a["z"]);
            Assert.Null(a["stray"]);
            Assert.Null(a["d"]);
        }

        [Fact]
        public void NamesIgnoreCaseAndAbsentNamesAreNull()
        {
            // The value is split only at the first colon, so the drive letter's colon stays in
            // "C:\\x".
            var a = new Arguments(new[] { "/INSTALL", "/InstDir:C:\\x", "-target", "D:\\Program Files\\y" });
            Assert.Equal("true", a["install"]);
            Assert.Equal("C:\\x", a["instdir"]);
            Assert.Equal("D:\\Program Files\\y", a["target"]);
            Assert.Null(a["uninstall"]);
        }
    }
}
