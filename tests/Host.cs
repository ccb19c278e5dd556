/*
 * Runs the gallery server as a separate process for the web tests and prepares the folder it
 * serves. The constructor walks up to the folder holding start.sh, writes a uniquely named photo
 * folder under site/, picks a free port, starts the script and polls until the server answers.
 * Dispose stops the process and then deletes the folder. HostCollection makes xUnit build one Host
 * for all classes in the "host" collection and dispose it after the last of them.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace GalleryTests
{
    // Starts README's start command on a spare port, against a folder of images made under site/
    public class Host : IDisposable
    {
        public readonly string Photos;
        public readonly string Name;
        public readonly string Url;
        readonly Process server;

        public Host()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "start.sh"))) root = Path.GetDirectoryName(root);
            // The quotes in the name, like the & in the subfolder name, check that paths are
            // escaped in links and markup, and the Guid keeps runs apart.
            Name = "test \"" + Guid.NewGuid().ToString("N") + "\"";
            Photos = Path.Combine(root, "site", Name);
            Directory.CreateDirectory(Path.Combine(Photos, "sub & more"));
            // The entries cover a JPEG with Exif data, a plain JPEG, a PNG, an HTML file, a text
            // file that is not an image, and a subfolder.
            File.WriteAllBytes(Path.Combine(Photos, "red.jpg"), WithExif(Image(Color.Red, ImageFormat.Jpeg), "Bell & Howell", "Dial 35", "2026:01:02 03:04:05"));
            File.WriteAllBytes(Path.Combine(Photos, "green.jpg"), Image(Color.Green, ImageFormat.Jpeg));
            File.WriteAllBytes(Path.Combine(Photos, "blue.png"), Image(Color.Blue, ImageFormat.Png));
            File.WriteAllText(Path.Combine(Photos, "notes.html"), "<p>notes</p>");
            File.WriteAllText(Path.Combine(Photos, "readme.txt"), "no image");
            File.SetAttributes(Path.Combine(Photos, "readme.txt"), FileAttributes.ReadOnly);
            File.SetAttributes(Path.Combine(Photos, "sub & more"), FileAttributes.Directory | FileAttributes.ReadOnly);

            // Port 0 lets the system choose a free port, and the listener is stopped right away so
            // the server can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            server = Process.Start(new ProcessStartInfo("bash", "start.sh " + port) { WorkingDirectory = root, UseShellExecute = false });
            Url = "http://localhost:" + port + "/" + Name + "/";
            // Any answer, even to an unknown action, means the server is up, while a WebException
            // means it is not yet. After 120 tries half a second apart, about a minute, the loop
            // ends without throwing, so the tests then fail on their own requests.
            for (int i = 0; i < 120; i++)
            {
                try { Get("x.img?action=zzz"); return; }
                catch (WebException) { Thread.Sleep(500); }
            }
        }

        public byte[] GetBytes(string path)
        {
            return new WebClient().DownloadData(Url + path);
        }

        public string Get(string path)
        {
            return Encoding.UTF8.GetString(GetBytes(path));
        }

        public Size ImageSize(string path)
        {
            using (var image = new Bitmap(new MemoryStream(GetBytes(path))))
            {
                Assert.Equal(ImageFormat.Jpeg, image.RawFormat);
                return image.Size;
            }
        }

        static byte[] Image(Color color, ImageFormat format)
        {
            // A 640 by 480 solid colour gives the thumbnail and preview sizes the web tests
            // expect.
            using (var image = new Bitmap(640, 480))
            using (var s = new MemoryStream())
            {
                using (var g = Graphics.FromImage(image)) g.Clear(color);
                image.Save(s, format);
                return s.ToArray();
            }
        }

        // an APP1 segment after the start marker, its IFD holding Make, Model and DateTime
        static byte[] WithExif(byte[] jpeg, params string[] values)
        {
            ushort[] tags = { 0x010f, 0x0110, 0x0132 };
            var s = new MemoryStream();
            var w = new BinaryWriter(s);
            // The Exif header is followed by a little-endian TIFF header. The int 8 after it is
            // the IFD's offset from the start of the TIFF header.
            w.Write(Encoding.ASCII.GetBytes("Exif\0\0II*\0"));
            w.Write(8);
            w.Write((ushort)tags.Length);
            // The string data starts after the 8-byte TIFF header, the 2-byte count, three 12-byte
            // entries and the 4-byte next-IFD offset: 8 + 2 + 36 + 4 = 50.
            int offset = 8 + 2 + tags.Length * 12 + 4;
            for (int i = 0; i < tags.Length; i++)
            {
                w.Write(tags[i]);
                // Type 2 is ASCII. The count includes the closing null, and each entry's offset
                // points past the previous string.
                w.Write((ushort)2);
                w.Write(values[i].Length + 1);
                w.Write(offset);
                offset += values[i].Length + 1;
            }
            // A next-IFD offset of zero ends the chain.
            w.Write(0);
            foreach (string v in values) w.Write(Encoding.ASCII.GetBytes(v + "\0"));
            // The segment length counts its own two bytes but not the marker, and it is stored
            // big-endian, unlike the TIFF data.
            int length = (int)s.Length + 2;
            byte[] segment = { 0xff, 0xe1, (byte)(length >> 8), (byte)length };
            // The segment goes right after the two-byte start-of-image marker.
            return jpeg.Take(2).Concat(segment).Concat(s.ToArray()).Concat(jpeg.Skip(2)).ToArray();
        }

        public void Dispose()
        {
            // kill sends SIGTERM to the bash process running start.sh, and the folder is removed
            // only after that process exits.
            Process.Start("kill", "-TERM " + server.Id).WaitForExit();
            server.WaitForExit();
            Directory.Delete(Photos, true);
        }
    }

    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<Host> { }
}
