/*
 * Checks that the settings reader finds ebid.properties beside the library and decodes its
 * Shift_JIS text, and that a bundle with no file fails when constructed.
 */
using jp.or.telredor.ebidcore.common.utility.environment;
using jp.or.telredor.ebidfw.common.exception;
using jp.or.telredor.ebidfw.common.utility.environment;
using Xunit;

namespace Security.Tests
{
    [Collection("installation")]
    public class SettingsTests
    {
        [Fact]
        public void ReadsShiftJisSettingsNextToTheLibrary()
        {
            EbResourceBundleDataAccess settings = new EbResourceBundleDataAccess();

            Assert.Equal(TestEnvironment.JapaneseValue, settings.GetEnvironment("Test.Japanese"));
            // An absent key yields null, or the supplied default when the two-argument overload is
            // used.
            Assert.Null(settings.GetEnvironment("Test.Missing"));
            Assert.Equal("default", settings.GetEnvironment("Test.Missing", "default"));
        }

        [Fact]
        public void MissingBundleThrowsEnvironmentException()
        {
            Assert.Throws<EnvironmentException>(() => new ResourceBundleDataAccess("no-such-bundle"));
        }
    }
}
