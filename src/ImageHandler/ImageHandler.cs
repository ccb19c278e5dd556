/*
 * Serves image URLs that carry an extra four-character suffix (the comment below calls it .img).
 * It cuts that suffix off to find the real file on disk, then picks a response from the "action"
 * query value. "thumbnail" and "preview" go through HandleImage, which scales the file to a size
 * from app settings and streams it as a cached JPEG. "page" goes through DoPage, which writes an
 * HTML page with a breadcrumb, previous/next links among the folder's .jpg files, and the preview
 * image captioned with text from GetExif. Nothing is stored between calls; every step works from
 * the HttpContext passed in.
 */
using System;
using System.Web;
using System.Drawing;
using System.Drawing.Imaging;
using System.Configuration;

namespace ImageHandler
{
    public class ImageHandler : IHttpHandler
    {	
        /// <summary>
        /// Request.Path must end in a four-character suffix; a path shorter than four characters
        /// makes Substring throw before any dispatch.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            HttpRequest Request = context.Request;
            HttpResponse Response = context.Response;
			
            // strip off the .img to get the real filename
            string strVpath = Request.Path.Substring(0, Request.Path.Length - 4);
            // Example: '/photos/a.jpg.img' becomes '/photos/a.jpg', which MapPath turns into the
            // file's location under the application root.
            string strPath = Request.MapPath(strVpath);
            string strAction = Request.QueryString.Get("action");

            if ( strAction == "thumbnail" )
            {
                // A missing ThumbnailHeight setting converts to 0 and falls back to 100; a
                // non-numeric one throws here, outside HandleImage's catch.
                double dblImageSize = Convert.ToDouble(ConfigurationManager.AppSettings["ThumbnailHeight"]);
                if ( dblImageSize == 0 ) dblImageSize = 100;

                HandleImage(context, strVpath, strPath, dblImageSize, strAction);
            }
            else if ( strAction == "preview" )
            {
                // Same fallback for ImageWidth, defaulting to 400 pixels.
                double dblImageSize = Convert.ToDouble(ConfigurationManager.AppSettings["ImageWidth"]);
                if ( dblImageSize == 0 ) dblImageSize = 400;

                HandleImage(context, strVpath, strPath, dblImageSize, strAction);
            }
            else if ( strAction == "page" )
            {
                DoPage(context, strVpath, strPath);
            }
            else
            {
                // Also reached when the action parameter is absent, since Get then returns null.
                Response.Write("unspecified action");
            }
        }

        private void HandleImage(HttpContext context, string strVpath, string strPath, double dblImageSize, string strAction)
        {
            try
            {
                double dblWidth = 0;
                double dblHeight = 0;
                double dblWorking = 0;

                // Opening a missing or non-image file throws, and the catch below writes the
                // exception text instead of an image.
                Bitmap imgOriginal = new Bitmap(strPath);
                Bitmap imgResized;

                if ( strAction == "thumbnail" )
                {
                    // Thumbnails are fixed in height: for an 800x600 source and size 100 the ratio
                    // is 6, height 100 and width 133.33, which the int cast truncates to 133.
                    dblWorking = imgOriginal.Height / dblImageSize;
                    dblHeight = dblImageSize;
                    dblWidth = imgOriginal.Width / dblWorking;

                    // GetThumbnailImage requires an abort delegate; ThumbCallback always returns
                    // false, so it never asks to abort.
                    imgResized = (Bitmap) imgOriginal.GetThumbnailImage((int) dblWidth, (int) dblHeight, new System.Drawing.Image.GetThumbnailImageAbort(ThumbCallback), IntPtr.Zero);

                    context.Response.ContentType = "image/jpeg";								
                    // Output is always JPEG, whatever format the source file had.
                    imgResized.Save(context.Response.OutputStream, ImageFormat.Jpeg);
                    imgResized.Dispose();

                    // Cached on server and client for 30 minutes, with separate entries per action
                    // value so a thumbnail and a preview of the same file are kept apart.
                    HttpCachePolicy c = context.Response.Cache;
                    c.VaryByParams["action"] = true;
                    c.SetExpires(DateTime.Now.AddMinutes(30));
                    c.SetCacheability(HttpCacheability.ServerAndPrivate);
                    c.SetValidUntilExpires(true);
                }
                else if ( strAction == "preview" )
                {
                    // Previews are fixed in width: a 1600x1200 source at width 400 gives a ratio
                    // of 4 and a height of 300.
                    dblWorking = imgOriginal.Width / dblImageSize;
                    dblWidth = dblImageSize;
                    dblHeight = imgOriginal.Height / dblWorking;

                    Size size = new Size((int) dblWidth, (int) dblHeight);
                    imgResized = new Bitmap(imgOriginal, size);

                    context.Response.ContentType = "image/jpeg";								
                    imgResized.Save(context.Response.OutputStream, ImageFormat.Jpeg);
                    imgResized.Dispose();

                    HttpCachePolicy c = context.Response.Cache;
                    c.VaryByParams["action"] = true;
                    c.SetExpires(DateTime.Now.AddMinutes(30));
                    c.SetCacheability(HttpCacheability.ServerAndPrivate);
                    c.SetValidUntilExpires(true);
                }
                imgOriginal.Dispose();

            }
            catch ( System.Exception ex )
            {
                // Errors reach the client as plain response text.
                context.Response.Write(ex.Message);
            }
        }

        private void DoPage(HttpContext context, string strVpath, string strPath)
        {   
            HttpRequest Request = context.Request;
            HttpResponse Response = context.Response;

            //break out theme and other config values
            string strTheme = ConfigurationManager.AppSettings["ThemeDirectory"];
            // Ensures a trailing slash so file names can be appended; an empty or missing setting
            // makes this line throw.
            if ( strTheme.Substring(strTheme.Length-1, 1) != "/" ) strTheme += "/";

            string strServerRoot = Request.PhysicalApplicationPath + strTheme;
            string strFooterFile = strServerRoot + "imageFooter.html";
            string strHeaderFile = strServerRoot + "imageHeader.html";
            string strStyleFile = strTheme + "style.css";

            // Create Header
            string strHeader = "";

            Response.Write(strHeader);

            Response.Write("<link rel=\"stylesheet\" type=\"text/css\" href=\"" + strStyleFile + "\">\n");

            // Create the breadcrumb
            // get the current directory and break it up its constituent parts
            string[] dirParts = Request.Path.Split('/');
            // Breadcrumb URLs are rebuilt from the host plus the request path, one segment at a
            // time.
            string strLink = "http://" + Request.Url.Host;

            Response.Write("<h3>i m a g e : ");
            // Example: '/photos/2010/a.jpg.img' splits into '', 'photos', '2010', 'a.jpg.img',
            // giving crumbs '/', 'photos/' and '2010/' linked to each folder, and a last crumb
            // 'a.jpg' linked to the file with its four-character suffix cut off.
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
                    Response.Write("<a href=\"" + HttpUtility.HtmlAttributeEncode(strLink) + "\">" + HttpUtility.HtmlEncode(dirParts[idx].Substring(0,dirParts[idx].Length-4)) + "</a>");
                }
            }
            Response.Write("</h3>\n");

            // Create the navigation
            string fullDirPath = Request.PhysicalPath.Substring(0, Request.PhysicalPath.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
            System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(fullDirPath);
            // Previous and next follow the order GetFiles returns, and only .jpg files take part,
            // so other image types have no navigation neighbours.
            System.IO.FileInfo[] Files = dir.GetFiles("*.jpg");
            int iFileIndex=0;

            Response.Write("<center><table class=navTable>\n");

            Response.Write("<tr>");
            // find the index of this file in the dir list
            foreach (System.IO.FileInfo file in Files)
            {
                // The physical path minus its last extension is the image file's own path, so this
                // finds the requested file in the list; if it is absent, the row gets no cells.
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

                    // Stops at the match, leaving iFileIndex at the current file's position.
                    break;
                }
                iFileIndex++;
            }
            Response.Write("</tr></table></center>");


            // Create main part of page
            string strExif = GetExif(Request.PhysicalPath.Substring(0, Request.PhysicalPath.Length - 4));

            // The preview is requested through the preview action and wrapped in a link to the
            // full-size original; the EXIF text becomes the alt text.
            Response.Write("<center><a alt=\"" + HttpUtility.HtmlAttributeEncode(strExif) + "\" href=\"" + HttpUtility.HtmlAttributeEncode(Request.Path.Substring(0, Request.Path.Length - 4)) + "\"><img class=imgMain src=\"" + HttpUtility.HtmlAttributeEncode(Request.Path.Substring(0, Request.Path.Length - 4)) + ".img?action=preview\" alt=\"" + HttpUtility.HtmlAttributeEncode(strExif) + "\"></a><br><br>[click image for full size]</center>");

            string strFooter = "";

            // Create footer
            Response.Write(strFooter);

        }

        //get EXIF data
        public string GetExif(string strImagePath)
        {
            string strReturn = "";

            // The caller passes the physical path with the four-character suffix cut off, so this
            // opens the image file itself.
            Image ExifImage = Image.FromFile(strImagePath);

            PropertyItem[]  propItems = ExifImage.PropertyItems;
            // PropertyItems is read before disposing, and the loop below uses only that array.
            ExifImage.Dispose();

            // Only three tag ids are kept, each decoded as ASCII and followed by a newline, so a
            // non-empty result ends in '\n' and an image with none of them yields an empty string.
            foreach (PropertyItem propItem in propItems)
            {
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
            // Returning false tells GetThumbnailImage never to abort.
            return false;
        }

        public bool IsReusable
        {
            // No instance fields are kept, so one handler instance can serve many requests.
            get{ return true; }
        }
    }
}
