/*
 * Dispatches requests on the "category" query value after cutting a four-character suffix (.rss)
 * from the path. It uses the same thumbnail, preview and page branches as ImageHandler, and adds
 * "directory", which writes an RSS 2.0 feed for a folder. DoPage here wraps the page in header and
 * footer HTML files read from the theme folder and adds a table of EXIF text. Links written by the
 * page and the feed use the .img?action= form that ImageHandler dispatches on, while subfolder
 * items point back to this handler through dir.rss?category=directory. Theme paths come from the
 * ThemeDirectory app setting in both DoPage and DoDirectory.
 */
using System;
using System.Web;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Configuration;

namespace ImageHandler
{
    public class RSSHandler : IHttpHandler
    {	
        /// <summary>
        /// The path must end in a four-character suffix, which is cut before MapPath; a feed
        /// request such as '/photos/dir.rss' therefore reaches DoDirectory as '/photos/dir'.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            HttpRequest Request = context.Request;
            HttpResponse Response = context.Response;
			
            // strip off the .rss to get the real filename
            string strVpath = Request.Path.Substring(0, Request.Path.Length - 4);
            string strPath = Request.MapPath(strVpath);
            // The category value plays the role that action plays in ImageHandler.
            string strAction = Request.QueryString.Get("category");
                        
            if ( strAction == "thumbnail" )
            {
                // A missing setting converts to 0 and falls back to 100; a non-numeric value
                // throws here, outside any catch.
                double dblImageSize = Convert.ToDouble(ConfigurationManager.AppSettings["ThumbnailHeight"]);
                if ( dblImageSize == 0 ) dblImageSize = 100;

                HandleImage(context, strVpath, strPath, dblImageSize, strAction);
            }
            else if ( strAction == "preview" )
            {
                double dblImageSize = Convert.ToDouble(ConfigurationManager.AppSettings["ImageWidth"]);
                // Same fallback for ImageWidth, defaulting to 400.
                if ( dblImageSize == 0 ) dblImageSize = 400;

                HandleImage(context, strVpath, strPath, dblImageSize, strAction);
            }
            else if ( strAction == "page" )
            {
                DoPage(context, strVpath, strPath);
            }
            else if ( strAction == "directory" )
            {
                DoDirectory(context, strVpath, strPath);
            }
            else
            {
                // Also reached when category is absent.
                Response.Write("unspecified action");
            }
        }

        /// <summary>
        /// Scales and streams the image as ImageHandler.HandleImage does; only the cache key
        /// parameter differs.
        /// </summary>
        private void HandleImage(HttpContext context, string strVpath, string strPath, double dblImageSize, string strAction)
        {
            try
            {
                double dblWidth = 0;
                double dblHeight = 0;
                double dblWorking = 0;

                Bitmap imgOriginal = new Bitmap(strPath);
                Bitmap imgResized;

                if ( strAction == "thumbnail" )
                {
                    // Fixed height: a 300x900 source at size 100 gives a ratio of 9 and a width of
                    // 33.33, truncated to 33.
                    dblWorking = imgOriginal.Height / dblImageSize;
                    dblHeight = dblImageSize;
                    dblWidth = imgOriginal.Width / dblWorking;

                    // The abort delegate is required by GetThumbnailImage; ThumbCallback always
                    // answers false.
                    imgResized = (Bitmap) imgOriginal.GetThumbnailImage((int) dblWidth, (int) dblHeight, new System.Drawing.Image.GetThumbnailImageAbort(ThumbCallback), IntPtr.Zero);

                    context.Response.ContentType = "image/jpeg";								
                    imgResized.Save(context.Response.OutputStream, ImageFormat.Jpeg);
                    imgResized.Dispose();

                    HttpCachePolicy c = context.Response.Cache;
                    // Cache entries vary by category, the parameter this handler dispatches on.
                    c.VaryByParams["category"] = true;
                    c.SetExpires(DateTime.Now.AddMinutes(30));
                    c.SetCacheability(HttpCacheability.ServerAndPrivate);
                    c.SetValidUntilExpires(true);
                }
                else if ( strAction == "preview" )
                {
                    // Fixed width: a 1000x750 source at width 400 gives a ratio of 2.5 and a
                    // height of 300.
                    dblWorking = imgOriginal.Width / dblImageSize;
                    dblWidth = dblImageSize;
                    dblHeight = imgOriginal.Height / dblWorking;

                    Size size = new Size((int) dblWidth, (int) dblHeight);
                    // Bitmap(Image, Size) draws the original into a new bitmap of exactly that
                    // size.
                    imgResized = new Bitmap(imgOriginal, size);

                    context.Response.ContentType = "image/jpeg";								
                    imgResized.Save(context.Response.OutputStream, ImageFormat.Jpeg);
                    imgResized.Dispose();

                    HttpCachePolicy c = context.Response.Cache;
                    c.VaryByParams["category"] = true;
                    c.SetExpires(DateTime.Now.AddMinutes(30));
                    c.SetCacheability(HttpCacheability.ServerAndPrivate);
                    c.SetValidUntilExpires(true);
                }
                imgOriginal.Dispose();

            }
            catch ( System.Exception ex )
            {
                // Failure text replaces the image in the response.
                context.Response.Write(ex.Message);
            }
        }

        /// <summary>
        /// Builds the same page as ImageHandler.DoPage, but surrounds it with the theme's header
        /// and footer files and adds an EXIF table.
        /// </summary>
        private void DoPage(HttpContext context, string strVpath, string strPath)
        {   
            HttpRequest Request = context.Request;
            HttpResponse Response = context.Response;

            //break out theme and other config values
            string strTheme = ConfigurationManager.AppSettings["ThemeDirectory"];
            // Adds a trailing slash so file names can be appended; an empty or missing
            // ThemeDirectory setting throws here.
            if ( strTheme.Substring(strTheme.Length-1, 1) != "/" ) strTheme += "/";

            // Header and footer are read from disk under the application's physical root, while
            // the stylesheet is referenced by the theme path as a URL.
            string strServerRoot = Request.PhysicalApplicationPath + strTheme;
            string strFooterFile = strServerRoot + "imageFooter.html";
            string strHeaderFile = strServerRoot + "imageHeader.html";
            string strStyleFile = strTheme + "style.css";

            // Create Header
            string strHeader = System.IO.File.ReadAllText(strHeaderFile);

            // The header text goes out verbatim and first, and File.ReadAllText above throws if
            // the file is missing, so no page is written then.
            Response.Write(strHeader);

            Response.Write("<link rel=\"stylesheet\" type=\"text/css\" href=\"" + strStyleFile + "\">\n");

            // Create the breadcrumb
            // get the current directory and break it up its constituent parts
            string[] dirParts = Request.Path.Split('/');
            string strLink = "http://" + Request.Url.Host;

            Response.Write("<h3>i m a g e : ");
            // Each path segment becomes a crumb; the empty segment before the leading '/' becomes
            // a '/' crumb linking to the host root.
            for ( int idx=0; idx<dirParts.Length; idx++ )
            {
                if ( idx != dirParts.Length-1 )
                {
                    strLink += dirParts[idx];
                    Response.Write("<a href=\"" + HttpUtility.HtmlAttributeEncode(strLink) + "/\">" + HttpUtility.HtmlEncode(dirParts[idx]) + "/</a>");
                    strLink += "/";
                }
                else
                {
                    //handle the file name
                    strLink += dirParts[idx].Substring(0, dirParts[idx].Length-4);
                    // The file crumb drops the four-character suffix, and its link ends in '/', as
                    // the folder crumbs do.
                    Response.Write("<a href=\"" + HttpUtility.HtmlAttributeEncode(strLink) + "/\">" + HttpUtility.HtmlEncode(dirParts[idx].Substring(0, dirParts[idx].Length-4)) + "</a>");
                }
            }
            Response.Write("</h3>\n");

            // Create the navigation
            string fullDirPath = Request.PhysicalPath.Substring(0, Request.PhysicalPath.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
            System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(fullDirPath);
            // Navigation considers only .jpg files, in the order GetFiles returns them.
            System.IO.FileInfo[] Files = dir.GetFiles("*.jpg");
            int iFileIndex=0;

            Response.Write("<center><table class=navTable>\n");

            Response.Write("<tr>");
            // find the index of this file in the dir list
            foreach (System.IO.FileInfo file in Files)
            {
                // Matches when the file's full path equals the physical path minus its last
                // extension, which is the suffix-free image path.
                if ( file.FullName == Request.PhysicalPath.Substring(0, Request.PhysicalPath.LastIndexOf(".")) )
                {
                    Response.Write("<td class=navTDPrev>");
                    // handle previous
                    if ( iFileIndex > 0 )
                        Response.Write("<a class=navA href=\"" + HttpUtility.HtmlAttributeEncode(Files[iFileIndex-1].Name) + ".img?action=page\">previous</a>");
                    else
                        Response.Write("<div class=noLink>--</div>");

                    Response.Write("</td><td class=navTDNext>");

                    // handle next
                    if ( (Files.Length-1) == iFileIndex )
                        Response.Write("<div class=noLink>--</div>");
                    else
                        Response.Write("<a class=navA href=\"" + HttpUtility.HtmlAttributeEncode(Files[iFileIndex+1].Name) + ".img?action=page\">next</a></td></tr>");

                    // After the match iFileIndex stays at the current file; with no match the row
                    // stays empty.
                    break;
                }
                iFileIndex++;
            }
            Response.Write("</tr></table></center>");


            // Create main part of page
            string strExif = GetExif(Request.PhysicalPath.Substring(0, Request.PhysicalPath.Length - 4));

            // The preview image is fetched through the .img preview action, and clicking it opens
            // the original file.
            Response.Write("<center><a alt=\"" + HttpUtility.HtmlAttributeEncode(strExif) + "\" href=\"" + HttpUtility.HtmlAttributeEncode(Request.Path.Substring(0, Request.Path.Length - 4)) + "\"><img class=imgMain src=\"" + HttpUtility.HtmlAttributeEncode(Request.Path.Substring(0, Request.Path.Length - 4)) + ".img?action=preview\" alt=\"" + HttpUtility.HtmlAttributeEncode(strExif) + "\"></a></center>");
            // The table is skipped when GetExif found none of its three tags.
            if ( strExif != "" )
            {
                Response.Write("<p><br><center><table cellspacing=3 class=exif>\n");
                Response.Write("<tr><td class=exifHeader>EXIF Data</td></tr>\n");
                // Every EXIF value ends in '\n', so the split yields a trailing empty string:
                // 'A\nB\n' gives 'A', 'B', '' and three rows, the last one empty.
                foreach ( string strLine in strExif.Split('\n') )
                    Response.Write("<tr><td class=exifRow>" + HttpUtility.HtmlEncode(strLine) + "</td></tr>\n");
                // The footer file is read after the body, so a missing footer throws only once the
                // page content has been written.
                Response.Write("</table></center>\n");
            }

            // get contents of footer file
            string strFooter = System.IO.File.ReadAllText(strFooterFile);

            // Create footer
            Response.Write(strFooter);

        }

        /// <summary>
        /// Writes an RSS 2.0 feed with one item per file or subfolder of the requested directory,
        /// assembled by string concatenation.
        /// </summary>
        private void DoDirectory(HttpContext context, string strVpath, string strPath)
        {   
            HttpRequest Request = context.Request;
            HttpResponse Response = context.Response;

            // fix the virtual path and real path to exclude dir.rss
            strPath = strPath.Substring(0, strPath.Length - 4);
            // Both paths still end in '/dir' from the requested 'dir.rss' name: '/photos/dir.rss'
            // becomes '/photos/dir' in ProcessRequest and '/photos' here.
            strVpath = strVpath.Substring(0, strVpath.Length - 4);

            //break out theme and other config values
            string strTheme = ConfigurationManager.AppSettings["ThemeDirectory"];
            // Trailing slash as in DoPage; an empty or missing setting throws.
            if ( strTheme.Substring(strTheme.Length-1, 1) != "/" ) strTheme += "/";

            string strServerRoot = Request.PhysicalApplicationPath + strTheme;
            string strFooterFile = strServerRoot + "imageFooter.html";
            string strHeaderFile = strServerRoot + "imageHeader.html";
            string strStyleFile = strTheme + "style.css";
            // The folder, HTML and unknown-file icons are theme-relative and get strHostname
            // prepended when written.
            string strDirIcon = strTheme + "folderIcon.jpg";
            string strHTMLIcon = strTheme + "htmlIcon.jpg";
            string strUnknownIcon = strTheme + "unknownIcon.jpg";
            // Absolute item URLs are built from this prefix, then strVpath, '/', and the entry
            // name.
            string strHostname = "http://" + Request.ServerVariables["SERVER_NAME"] + "/";

            System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(strPath);
            // GetFileSystemInfos returns both files and subdirectories, so folders become feed
            // items too.
            System.IO.FileSystemInfo[] Files = dir.GetFileSystemInfos();

            // Create RSS XML
            Response.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n");
            // Declares the trackback, wfw, slash and pingback prefixes that each item uses.
            Response.Write("<rss xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:trackback=\"http://madskills.com/public/xml/rss/module/trackback/\" xmlns:wfw=\"http://wellformedweb.org/CommentAPI/\" xmlns:slash=\"http://purl.org/rss/1.0/modules/slash/\" xmlns:pingback=\"http://madskills.com/public/xml/rss/module/pingback/\" version=\"2.0\">\n");
            Response.Write("<channel>\n");
            // Title and link are both the directory's virtual path.
            Response.Write("<title>" + strVpath + "</title>\n");
            Response.Write("<link>" + strVpath + "</link>)\n");
            Response.Write("<description />\n");
            Response.Write("<copyright>Jane Doe</copyright>\n");
            // DateTime values here and in each pubDate use their default string form for the
            // current culture.
            Response.Write("<lastBuildDate>" + dir.LastWriteTime + "</lastBuildDate>\n");
            Response.Write("<generator>Jane's Directory Listing Module for IIS 7</generator>\n");
            Response.Write("<managingEditor>jane_doe@mail.example</managingEditor>\n");
            Response.Write("<webMaster>jane_doe@mail.example</webMaster>\n");

            foreach ( FileSystemInfo Item in Files )
            {
                // Masking with Directory leaves either Directory or zero, so every non-directory
                // entry, archived or not, reaches the default branch.
                switch (Item.Attributes & FileAttributes.Directory)
                {
                    case FileAttributes.Directory:
                        // Folder items link to the folder, and their description anchor points at
                        // that folder's dir.rss directory feed with the folder icon. The
                        // description holds escaped HTML, so its URL is attribute-encoded for the
                        // HTML and then HtmlEncoded again for the XML text.
                        Response.Write("<item>\n" +
                            "<trackback:ping>" + HttpUtility.HtmlEncode(strHostname + strVpath + "/" + Item.Name) + ".rss?category=image\"></trackback:ping>\n" +
                            "<pingback:server>" + HttpUtility.HtmlEncode(strHostname + strVpath + "/" + Item.Name) + ".rss?category=image\"></pingback:server>\n" +
                            "<pingback:target>" + HttpUtility.HtmlEncode(strHostname + strVpath + "/" + Item.Name) + ".rss?category=image\"></pingback:target>\n" +
                            "<link>" + HttpUtility.HtmlEncode(strHostname + strVpath + "/" + Item.Name) + "</link>\n" +
                            "<wfw:comment>" + HttpUtility.HtmlEncode(strHostname + strVpath + "/" + Item.Name) + ".rss?category=comment\"></wfw:comment>\n" +
                            "<wfw:commentRss>" + HttpUtility.HtmlEncode(strHostname + strVpath + "/" + Item.Name) + ".rss?category=commentRss\"></wfw:commentRss>\n" +
                            "<slash:comments>#</slash:comments><title>" + HttpUtility.HtmlEncode(Item.Name) + "</title><pubDate>" + Item.LastWriteTime + "</pubDate>" +
                            "<description>\n&lt;a class=\"thumbnail\" href=\"" + HttpUtility.HtmlEncode(HttpUtility.HtmlAttributeEncode(strHostname + strVpath + "/" + Item.Name)) + "/dir.rss?category=directory\"&gt; &lt;IMG border=0 class=\"thumbnail\" SRC=\"" + strHostname + strDirIcon + "\"&gt; &lt;/a&gt;</description></item>\n");

                        break;
            
                    case FileAttributes.Archive:
                    default:
                        // The test is case-insensitive because the name is lowered first; .jpg,
                        // .gif and .png count as images.
                        if ( Item.Name.ToLower().EndsWith(".jpg") || Item.Name.ToLower().EndsWith(".gif") || Item.Name.ToLower().EndsWith(".png") )
                        {
                            // Image items link to the .img page action and show the .img thumbnail
                            // action, the URL forms ImageHandler dispatches on.
                            Response.Write("<item>\n" +
                                "<trackback:ping>" + HttpUtility.HtmlEncode(strHostname + strVpath + "/" + Item.Name) + ".rss?category=image\"></trackback:ping>\n" +
                                "<pingback:server>" + HttpUtility.HtmlEncode(strHostname + strVpath + "/" + Item.Name) + ".rss?category=image\"></pingback:server>\n" +
                                "<pingback:target>" + HttpUtility.HtmlEncode(strHostname + strVpath + "/" + Item.Name) + ".rss?category=image\"></pingback:target>\n" +
                                "<link>" + HttpUtility.HtmlEncode(strHostname + strVpath + "/" + Item.Name) + ".img?action=page</link>\n" +
                                "<wfw:comment>" + HttpUtility.HtmlEncode(strHostname + strVpath + "/" + Item.Name) + ".rss?category=comment\"></wfw:comment>\n" +
                                "<wfw:commentRss>" + HttpUtility.HtmlEncode(strHostname + strVpath + "/" + Item.Name) + ".rss?category=commentRss\"></wfw:commentRss>\n" +
                                "<slash:comments>#</slash:comments><title>" + HttpUtility.HtmlEncode(Item.Name) + "</title><pubDate>" + Item.LastWriteTime + "</pubDate>" +
                                "<description>\n&lt;a class=\"thumbnail\" href=\"" + HttpUtility.HtmlEncode(HttpUtility.HtmlAttributeEncode(strHostname + strVpath + "/" + Item.Name)) + ".img?action=page\"&gt; &lt;IMG border=0 class=\"thumbnail\" SRC=\"" + HttpUtility.HtmlEncode(HttpUtility.HtmlAttributeEncode(strHostname + strVpath + "/" + Item.Name)) + ".img?action=thumbnail\"/&gt; &lt;/a&gt;&lt;br&gt;</description></item>\n");
                        }
                        else if ( Item.Name.ToLower().EndsWith(".htm") || Item.Name.ToLower().EndsWith(".html") )
                        {
                            // HTML files link straight to the file and show the HTML icon.
                            Response.Write("<item>\n" +
                                "<trackback:ping>" + HttpUtility.HtmlEncode(strHostname + strVpath + "/" + Item.Name) + ".rss?category=image\"></trackback:ping>\n" +
                                "<pingback:server>" + HttpUtility.HtmlEncode(strHostname + strVpath + "/" + Item.Name) + ".rss?category=image\"></pingback:server>\n" +
                                "<pingback:target>" + HttpUtility.HtmlEncode(strHostname + strVpath + "/" + Item.Name) + ".rss?category=image\"></pingback:target>\n" +
                                "<link>" + HttpUtility.HtmlEncode(strHostname + strVpath + "/" + Item.Name) + "</link>\n" +
                                "<wfw:comment>" + HttpUtility.HtmlEncode(strHostname + strVpath + "/" + Item.Name) + ".rss?category=comment\"></wfw:comment>\n" +
                                "<wfw:commentRss>" + HttpUtility.HtmlEncode(strHostname + strVpath + "/" + Item.Name) + ".rss?category=commentRss\"></wfw:commentRss>\n" +
                                "<slash:comments>#</slash:comments><title>" + HttpUtility.HtmlEncode(Item.Name) + "</title><pubDate>" + Item.LastWriteTime + "</pubDate>" +
                                "<description>\n&lt;a class=\"thumbnail\" href=\"" + HttpUtility.HtmlEncode(HttpUtility.HtmlAttributeEncode(strHostname + strVpath + "/" + Item.Name)) + "\"&gt; &lt;IMG border=0 class=\"thumbnail\" SRC=\"" + strHostname + strHTMLIcon + "\"&gt; &lt;/a&gt;</description></item>\n");
                        }
                        else
                        {
                            // Any other file links straight to the file and shows the unknown-file
                            // icon.
                            Response.Write("<item>\n" +
                                "<trackback:ping>" + HttpUtility.HtmlEncode(strHostname + strVpath + "/" + Item.Name) + ".rss?category=image\"></trackback:ping>\n" +
                                "<pingback:server>" + HttpUtility.HtmlEncode(strHostname + strVpath + "/" + Item.Name) + ".rss?category=image\"></pingback:server>\n" +
                                "<pingback:target>" + HttpUtility.HtmlEncode(strHostname + strVpath + "/" + Item.Name) + ".rss?category=image\"></pingback:target>\n" +
                                "<link>" + HttpUtility.HtmlEncode(strHostname + strVpath + "/" + Item.Name) + "</link>\n" +
                                "<wfw:comment>" + HttpUtility.HtmlEncode(strHostname + strVpath + "/" + Item.Name) + ".rss?category=comment\"></wfw:comment>\n" +
                                "<wfw:commentRss>" + HttpUtility.HtmlEncode(strHostname + strVpath + "/" + Item.Name) + ".rss?category=commentRss\"></wfw:commentRss>\n" +
                                "<slash:comments>#</slash:comments><title>" + HttpUtility.HtmlEncode(Item.Name) + "</title><pubDate>" + Item.LastWriteTime + "</pubDate>" +
                                "<description>\n&lt;a class=\"thumbnail\" href=\"" + HttpUtility.HtmlEncode(HttpUtility.HtmlAttributeEncode(strHostname + strVpath + "/" + Item.Name)) + "\"&gt; &lt;IMG border=0 class=\"thumbnail\" SRC=\"" + strHostname + strUnknownIcon + "\"&gt; &lt;/a&gt;</description></item>\n");
                        }
                        break;
                }
            }

            // Closes the channel and rss elements opened before the loop.
            Response.Write("</channel></rss>");

        }

        //get EXIF data
        public string GetExif(string strImagePath)
        {
            string strReturn = "";

            // The caller passes the physical path with the four-character suffix cut off, so this
            // opens the image file itself.
            Image ExifImage = Image.FromFile(strImagePath);

            PropertyItem[]  propItems = ExifImage.PropertyItems;
            // The property array is read before Dispose and used afterwards.
            ExifImage.Dispose();

            foreach (PropertyItem propItem in propItems)
            {
                // Keeps only three tag ids, each decoded as ASCII with a newline appended; an
                // image lacking all three gives an empty string, which DoPage uses to skip the
                // EXIF table.
                switch ( propItem.Id )
                {
                    case 0x010f:
                        strReturn += System.Text.Encoding.ASCII.GetString(propItem.Value) + "\n";
                        break;
                    case 0x0110:
                        strReturn += System.Text.Encoding.ASCII.GetString(propItem.Value) + "\n";
                        break;
                    case 0x0132:
                        strReturn += System.Text.Encoding.ASCII.GetString(propItem.Value) + "\n";
                        break;
                }
            }

            return strReturn;
        }

        // Thumbnail creation callback, basically a stub
        public bool ThumbCallback()
        {
            // False means the thumbnail is never aborted.
            return false;
        }

        public bool IsReusable
        {
            // Holds no per-request fields, so one instance can serve many requests.
            get{ return true; }
        }
    }
}
