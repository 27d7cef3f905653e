// Stand-in for the web pages of the Netgear WNDR4500 router, the one model 026 RouterLib names, whose
// radio is the VELVALIX-CAM access point that the WlanClient stand-in sees; no router is on this
// machine. WlanClient serves them on the address 026_WirelessRouterLib/Routers.xml names: Basic
// credentials, a wireless settings page that hands out a session id, the settings form post, and
// the reboot post. A posted channel and SSID go to the router's radio, and stations connected to it
// roam over to them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace ManagedWifi
{
    internal class Router : IDisposable
    {
        readonly HttpListener m_Listener = new HttpListener();
        readonly AccessPoint m_Radio;
        readonly string m_Credentials;
        string m_SessionId;

        /// <param name="address">host:port the pages are served on, e.g. 127.0.0.1:8080</param>
        public Router(string address, AccessPoint radio)
        {
            m_Radio = radio;
            // The Basic credentials are fixed at admin:password here, whereas a real router
            // accepts whatever its administrator set.
            m_Credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:password"));
            m_Listener.Prefixes.Add("http://" + address + "/");
            m_Listener.Start();
            Thread thread = new Thread(m_Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Dispose()
        {
            m_Listener.Close();
        }

        void m_Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = m_Listener.GetContext();
                }
                catch (Exception)
                {
                    return;   // closed
                }
                try
                {
                    m_Answer(context.Request, context.Response);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Router: {0}", e.Message);
                }
                context.Response.Close();
            }
        }

        void m_Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            if (request.Headers["Authorization"] != "Basic " + m_Credentials)
            {
                response.StatusCode = 401;
                response.AddHeader("WWW-Authenticate", "Basic realm=\"NETGEAR WNDR4500\"");
                return;
            }
            string page = request.Url.AbsolutePath.TrimStart('/');
            if (request.HttpMethod == "GET" && page == "wireless.htm")
            {
                m_SessionId = Guid.NewGuid().ToString("N").Substring(0, 8);
                m_Write(response, string.Format("<html><body><form method=\"post\" action=\"wireless.cgi?id={0}\">" +
                    "<input name=\"ssid\" value=\"{1}\"><input name=\"w_channel\" value=\"{2}\"></form></body></html>",
                    m_SessionId, m_Radio.Ssid, m_Radio.Channel));
            }
            else if (request.HttpMethod == "POST" && page == "wireless.cgi")
            {
                if (m_SessionId == null || request.QueryString["id"] != m_SessionId)
                {
                    response.StatusCode = 403;
                    return;
                }
                Dictionary<string, string> form = m_ReadForm(request);
                uint channel;
                string ssid;
                if (!form.TryGetValue("ssid", out ssid) || ssid == "" || !form.ContainsKey("w_channel") ||
                    !uint.TryParse(form["w_channel"], out channel) || channel < 1 || channel > 14)
                {
                    response.StatusCode = 400;
                    return;
                }
                m_Write(response, "<html><body>Settings applied</body></html>");
                m_Radio.Change(channel, ssid);
            }
            else if (request.HttpMethod == "POST" && page == "reboot.cgi")
            {
                // The reboot is only acknowledged: nothing restarts and the radio keeps serving
                // its stations, whereas a real router drops them while it restarts.
                m_Write(response, "<html><body>Rebooting</body></html>");
            }
            else
            {
                response.StatusCode = 404;
            }
        }

        static Dictionary<string, string> m_ReadForm(HttpListenerRequest request)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            foreach (string field in body.Split('&'))
            {
                int equals = field.IndexOf('=');
                if (equals > 0)
                    form[field.Substring(0, equals)] = Uri.UnescapeDataString(field.Substring(equals + 1).Replace('+', ' '));
            }
            return form;
        }

        static void m_Write(HttpListenerResponse response, string html)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(html);
            response.ContentType = "text/html";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
