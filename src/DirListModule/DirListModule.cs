/*
 * Turns requests for physical directories into an HTML gallery page, and leaves all other requests
 * alone. Init hooks OnPreRequestHandlerExecute, which checks the mapped path and writes the
 * stylesheet and RSS links and a breadcrumb heading. It then calls DirFileList to emit a thumbnail
 * table of the folder's entries and ends the request. Both methods read theme and layout settings
 * from appSettings.
 */
using System;
using System.Web;
using System.IO;
using System.Configuration;

namespace DirListModule
{
    // simple HttpModule to serve directorys with thumbnails pane
    public class DirListModule : IHttpModule
    {
        public void Init(HttpApplication httpApp)
        {
            // The hook runs after the handler is chosen but before it executes, so the gallery
            // output can replace the handler's own output.
            httpApp.PreRequestHandlerExecute += new EventHandler(OnPreRequestHandlerExecute);
        }
        void OnPreRequestHandlerExecute(object source, EventArgs e)
        {
            HttpApplication httpApp = (HttpApplication)source;
            HttpContext context = httpApp.Context;
            HttpRequest Request = context.Request;
            HttpResponse Response = context.Response;

            DirectoryInfo d = new DirectoryInfo(Request.PhysicalPath);
            // Requests that map to files, or to nothing, skip the gallery and go on to their
            // normal handler.
            if (d.Exists)
            {
                string strTheme;
                strTheme = ConfigurationManager.AppSettings["ThemeDirectory"];
                // This ensures a trailing slash so the file names can be appended directly; for
                // example, "themes/dark" becomes "themes/dark/".
                if (strTheme.Substring(strTheme.Length - 1, 1) != "/")
                {
                    strTheme = strTheme + "/";
                }                
                string strHeaderFile = Request.PhysicalApplicationPath + strTheme + "header.html";
                string strStyleSheet = strTheme + "style.css";
                string strRSSFeed = Request.Path + "dir.rss?category=directory";

                string strScript;
                strScript =  "";
                Response.Write(strScript);

                Response.Write("<link rel=\"stylesheet\" type=\"text/css\" href=\"" + strStyleSheet + "\">\n");
                Response.Write("<link id=\"RSSLink\" title=\"RSS\" type=\"application/rss+xml\" rel=\"alternate\" href=\"" + HttpUtility.HtmlAttributeEncode(strRSSFeed) + "\">\n");
                Response.Write("</head><body>");
                string[] a = Request.Path.Split('/');
                string strUrlPath = "http://" +  Request.Url.Host;
                Response.Write("<h3>g a l l e r y : ");
                for (int iCount = 0; iCount < (a.Length - 1); iCount++)
                {
                    strUrlPath = strUrlPath + a[iCount];

                    Response.Write("<a href=\"" + HttpUtility.HtmlAttributeEncode(strUrlPath) + "/\">" +  HttpUtility.HtmlEncode(a[iCount])  + "/</a>");
                    strUrlPath = strUrlPath + "/";
                }
                Response.Write("</h3>\n");
                DirFileList(new DirectoryInfo(Request.PhysicalPath), Request, Response, strTheme);
                // Ending the request here stops the selected handler from adding its own response
                // after the gallery.
                httpApp.CompleteRequest();
            }
        }

        void DirFileList(DirectoryInfo d, HttpRequest Request, HttpResponse Response, string strTheme)
        {
            string strFolderIcon = strTheme + "folderIcon.jpg";
            string strHtmlIcon = strTheme + "htmlIcon.jpg";
            string strUnknownIcon = strTheme + "unknownIcon.jpg";

            uint i_columns;
            // A missing setting converts to 0 and falls back to 3 columns; a non-numeric value
            // makes the conversion throw.
            i_columns = Convert.ToUInt32(ConfigurationManager.AppSettings["Columns"]);
            if (i_columns == 0)
            {
                i_columns = 3;
            }

            FileSystemInfo[] fsi = d.GetFileSystemInfos();

            long i_counter = 0;
            Response.Write("<center><table class=thumbTable>\n");
            Response.Write("<tr>");

            foreach (FileSystemInfo i in fsi)
            {
                // A new row starts once the counter reaches the column count. With 3 columns, the
                // first three entries raise the counter to 3; the fourth entry writes a row break
                // and resets the counter to 1.
                if (i_counter / i_columns == 1)
                {
                    Response.Write("</tr>\n<tr>");
                    i_counter = 1;
                }
                else
                {
                    i_counter++;
                }

                // Masking leaves only the Directory flag, so folders are separated from all other
                // entries.
                switch (i.Attributes & FileAttributes.Directory)
                {
                    case FileAttributes.Directory:
                        // A folder links to its own path with a trailing slash, so opening it runs
                        // this module again.
                        Response.Write("<td align=center class=thumbnail><a class=thumbnail href=\"" + HttpUtility.HtmlAttributeEncode(Request.PathInfo + i.Name) + "/\"><IMG class=thumbnail SRC=\"" + strFolderIcon + "\"></A><br><font size=3><< " + HttpUtility.HtmlEncode(i.Name) + " >></font></td>");
                        break;
                    case FileAttributes.Archive:
                        Response.Write("<td align=center class=thumbnail><a class=thumbnail href=\"" + HttpUtility.HtmlAttributeEncode(Request.PathInfo + i.Name) + ".img?action=page\"><IMG class=thumbnail SRC=\"" + HttpUtility.HtmlAttributeEncode(Request.PathInfo + i.Name) + ".img?action=thumbnail\"\"></A><br><font size=3>" + HttpUtility.HtmlEncode(i.Name) + "</font></td>");
                        break;
                    default:
                        // A file links to its name plus ".img", with action=page for the link and
                        // action=thumbnail for the image.
                        Response.Write("<td align=center class=thumbnail><a class=thumbnail href=\"" + HttpUtility.HtmlAttributeEncode(Request.PathInfo + i.Name) + ".img?action=page\"><IMG class=thumbnail SRC=\"" + HttpUtility.HtmlAttributeEncode(Request.PathInfo + i.Name) + ".img?action=thumbnail\"\"></A><br><font size=3>" + HttpUtility.HtmlEncode(i.Name) + "</font></td>");
                        break;
                }
            }
            Response.Write("</tr>\n</table></center>\n");


            if (strTheme.Substring(strTheme.Length - 1, 1) == "/")
            {
                strTheme = strTheme + "/";
            }

            string strFooterFile = Request.PhysicalApplicationPath + strTheme + "footer.html";
            string strScript2;
            strScript2 = "";
            Response.Write(strScript2);

        }

        /// <summary>
        /// The module holds no resources, so there is nothing to release.
        /// </summary>
        public void Dispose()
        { }

        public bool IsReusable
        {
            get { return false; }
        }
    }
}
