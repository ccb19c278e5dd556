using System.Drawing;
using Xunit;

namespace GalleryTests
{
    [Collection("host")]
    public class WebTests
    {
        readonly Host host;

        public WebTests(Host host)
        {
            this.host = host;
        }

        [Fact]
        public void ThumbnailIsThumbnailHeightHighWithWidthInProportion()
        {
            Assert.Equal(new Size(133, 100), host.ImageSize("red.jpg.img?action=thumbnail"));
        }

        [Fact]
        public void PreviewIsImageWidthWide()
        {
            Assert.Equal(new Size(400, 300), host.ImageSize("red.jpg.img?action=preview"));
        }

        [Fact]
        public void WrongActionAndNoImageAreReported()
        {
            Assert.Equal("unspecified action", host.Get("red.jpg.img?action=zzz"));
            string message = Record.Exception(() => new Bitmap(host.Photos + "/readme.txt")).Message;
            Assert.Equal(message, host.Get("readme.txt.img?action=thumbnail"));
        }
    }
}
