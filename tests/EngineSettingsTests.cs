/*
 * Checks the helpers that read and write the DPI token in boot parameters, and the per-instance
 * engine values held by the registry wrapper. Reading returns null both for null input and when
 * only an XDPI= token is present. Writing replaces an existing DPI value in place, or appends the
 * token after a space, with no space when the input is empty. The last test writes values to one
 * instance, reads them back through a second lookup, and checks that another instance did not take
 * them.
 */
using BrilaLix.Common;
using Xunit;

namespace BrilaLix.Tests
{
    /// <summary>
    /// The rules the older engine and resolution screens rest on.
    /// </summary>
    public class EngineSettingsTests
    {
        [Theory]
        [InlineData("root=/dev/sda1 DPI=160 GlMode=1", "160")]
        [InlineData("DPI=240", "240")]
        [InlineData("root=/dev/sda1 XDPI=160", null)]
        [InlineData(null, null)]
        public void DpiIsReadFromBootParameters(string bootParameters, string dpi)
        {
            Assert.Equal(dpi, Utils.GetDpiFromBootParameters(bootParameters));
        }

        [Theory]
        [InlineData("root=/dev/sda1 DPI=240 GlMode=1", "root=/dev/sda1 DPI=160 GlMode=1")]
        [InlineData("root=/dev/sda1", "root=/dev/sda1 DPI=160")]
        [InlineData("", "DPI=160")]
        public void DpiIsReplacedOrAdded(string bootParameters, string result)
        {
            Assert.Equal(result, Utils.SetDpiInBootParameters(bootParameters, "160"));
        }

        [Fact]
        public void EngineValuesAreWrittenPerInstance()
        {
            InstanceRegistry engine = RegistryManager.Instance.Guest["Android_2"];
            engine.GlRenderMode = (int)GLRenderMode.DirectX;
            engine.Memory = 3072;
            engine.GuestWidth = 1600;
            // The DPI is written by rewriting the whole boot parameter string, so other tokens in
            // it are kept.
            engine.BootParameters = Utils.SetDpiInBootParameters(engine.BootParameters, "240");

            InstanceRegistry again = RegistryManager.Instance.Guest["Android_2"];
            Assert.Equal((int)GLRenderMode.DirectX, again.GlRenderMode);
            Assert.Equal(3072, again.Memory);
            Assert.Equal(1600, again.GuestWidth);
            Assert.Equal("240", Utils.GetDpiFromBootParameters(again.BootParameters));
            // Android_3 must not read back the 3072 written to Android_2, which shows that the
            // values are stored per instance.
            Assert.NotEqual(3072, RegistryManager.Instance.Guest["Android_3"].Memory);
        }
    }
}
