// Stand-in for the WRN500 router: serves its status page on port 80, with a firmware version and
// a connection state; every other page is 404.
using System;
using System.Net;
using System.Text;

namespace StandIn
{
    static class Router
    {
        private const string StatusPage =
            "<html><body><table>\n<tr><td id=\"Firmware Version\"></td>\n<td >1.0.0</td>\n</tr></table>\n" +
            "<script>var state_drv = new Array();\nstate_drv[0] ='Connected';\n</script></body></html>\n";

        public static void Run(IPAddress address)
        {
            Program.Serve($"http://{address}:80/", $"Router stand-in listening on {address}:80", context =>
            {
                Console.WriteLine($"GET {context.Request.Url.AbsolutePath}");
                if (context.Request.Url.AbsolutePath != "/status.asp")
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                var bytes = Encoding.UTF8.GetBytes(StatusPage);
                context.Response.ContentType = "text/html";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            });
        }
    }
}
