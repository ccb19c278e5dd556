/*
 * Checks the gallery server over HTTP through the shared Host. It covers image sizes from the
 * thumbnail and preview actions, error texts, the folder page layout, the single-image page with
 * its neighbour link and Exif, the RSS feed and the feed handler's views. Every test only reads
 * the folder the Host wrote, so test order does not matter.
 */
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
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
            // Scaling 640 by 480 to 100 high gives 640 * 100 / 480 = 133.3, hence 133 wide.
            Assert.Equal(new Size(133, 100), host.ImageSize("red.jpg.img?action=thumbnail"));
        }

        [Fact]
        public void PreviewIsImageWidthWide()
        {
            // A width of 400 keeps the 4:3 ratio: 480 * 400 / 640 = 300.
            Assert.Equal(new Size(400, 300), host.ImageSize("red.jpg.img?action=preview"));
        }

        [Fact]
        public void WrongActionAndNoImageAreReported()
        {
            Assert.Equal("unspecified action", host.Get("red.jpg.img?action=zzz"));
            // The expected text is whatever Bitmap reports locally for the text file, so the check
            // holds regardless of the exact wording.
            string message = Record.Exception(() => new Bitmap(host.Photos + "/readme.txt")).Message;
            Assert.Equal(message, host.Get("readme.txt.img?action=thumbnail"));
        }

        [Fact]
        public void GalleryPageListsEveryEntryInRowsOfColumns()
        {
            string page = host.Get("");
            Assert.Contains("href=\"/theme/style.css\"", page);
            Assert.Contains("dir.rss?category=directory\"", page);
            Assert.Contains("<h3>g a l l e r y : ", page);
            Assert.Contains("href=\"sub &amp; more/\"><IMG class=thumbnail SRC=\"/theme/folderIcon.jpg\">", page);
            foreach (string name in new[] { "red.jpg", "green.jpg", "blue.png", "notes.html", "readme.txt" })
                Assert.Contains("SRC=\"" + name + ".img?action=thumbnail\"", page);
            // Six entries, the five files and the subfolder, fill two rows of three cells.
            Assert.Equal(new[] { 3, 3 }, Regex.Matches(page, "<tr>.*?</tr>", RegexOptions.Singleline).Cast<Match>()
                .Select(row => Regex.Matches(row.Value, "<td").Count));
        }

        [Fact]
        public void ImagePageLinksTheOtherJpgAndShowsExif()
        {
            string page = host.Get("red.jpg.img?action=page");
            // Quotes in the folder name must appear as &quot; inside the page.
            string folder = host.Name.Replace("\"", "&quot;");
            Assert.Contains(">" + folder + "/</a><a href=\"http://localhost/" + folder + "/red.jpg\">red.jpg</a></h3>", page);
            // green.jpg is the only other JPEG, so it is the one linked; the check leaves the
            // direction open.
            Assert.Matches("href=\"green.jpg.img\\?action=page\">(previous|next)</a>", page);
            // The alt text joins the three Exif values, each keeping its null terminator and
            // followed by a newline, with & escaped.
            Assert.Contains("src=\"/" + folder + "/red.jpg.img?action=preview\" alt=\"Bell &amp; Howell\0\nDial 35\0\n2026:01:02 03:04:05\0\n\"", page);
        }

        [Fact]
        public void FolderFeedHasAnItemForEachEntry()
        {
            var items = XDocument.Parse(host.Get("dir.rss?category=directory")).Root.Element("channel").Elements("item");
            // Titles are sorted so the check ignores feed order, and the subfolder counts as an
            // entry.
            Assert.Equal(new[] { "blue.png", "green.jpg", "notes.html", "readme.txt", "red.jpg", "sub & more" },
                items.Select(item => item.Element("title").Value).OrderBy(title => title));
            string feed = string.Concat(items.Select(item => item.Element("description").Value));
            Assert.Contains(host.Name.Replace("\"", "&quot;") + "/red.jpg.img?action=thumbnail\"", feed);
            // After XML parsing, the link holds the raw name with its quotes, while the
            // description still holds &quot;.
            Assert.EndsWith("/" + host.Name + "/red.jpg.img?action=page", items.Single(item => item.Element("title").Value == "red.jpg").Element("link").Value);
            // The folder, HTML and other entries each bring their own theme icon into the feed.
            Assert.Contains("/theme/folderIcon.jpg", feed);
            Assert.Contains("/theme/htmlIcon.jpg", feed);
            Assert.Contains("/theme/unknownIcon.jpg", feed);
        }

        [Fact]
        public void FeedHandlerViewsWrapThePageInTheTheme()
        {
            // The feed handler's thumbnail matches the image handler's 133 by 100 JPEG.
            Assert.Equal(new Size(133, 100), host.ImageSize("red.jpg.rss?category=thumbnail"));
            string page = host.Get("red.jpg.rss?category=page");
            Assert.StartsWith("<html><head><title>gallery</title></head><body>", page);
            Assert.EndsWith("</body></html>\n", page);
            Assert.Contains(">" + host.Name.Replace("\"", "&quot;") + "/</a>", page);
            Assert.Contains(">red.jpg</a></h3>", page);
            // Only the first Exif value is checked here, with its null kept and & escaped.
            Assert.Contains("<tr><td class=exifRow>Bell &amp; Howell\0</td></tr>", page);
        }
    }
}
