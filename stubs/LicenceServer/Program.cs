// Stand-in for the licence and purchase web service (/WebServices/Queries.svc, SOAP 1.1 as
// BasicHttpBinding sends it) that the Activate dialog asks through src/Business/WebService.cs.
// It always refuses: GoPro, GetStatus and Validate all answer "1|False|" and a refusal naming
// the user, encrypted with the program's own StringCipher. Usage: mono LicenceServer.exe PREFIX
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Slidecaster.WPF.Business;

namespace LicenceServer
{
    public static class Program
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Tempuri = "http://tempuri.org/";

        public static void Main(string[] args)
        {
            Listen(args[0]);
            Console.WriteLine("Refusing every licence query on {0}", args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Answers every request to the prefix on a background thread until the listener is stopped.
        /// </summary>
        public static HttpListener Listen(string prefix)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        Refuse(listener.GetContext());
                    }
                    catch (Exception)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Refuse(HttpListenerContext context)
        {
            string action = context.Request.Headers["SOAPAction"].Trim('"');
            string operation = action.Substring(action.LastIndexOf('/') + 1);
            XElement request = XDocument.Load(context.Request.InputStream).Root;
            string username = StringCipher.Decrypt(request.Descendants().First(e => e.Name.LocalName == "username").Value);

            string result = StringCipher.Encrypt("1|False|" + string.Format(
                "{0} has no licence: this stand-in for the licence server refuses every request.", username));
            XElement response = new XElement(Soap + "Envelope", new XElement(Soap + "Body",
                new XElement(Tempuri + (operation + "Response"), new XElement(Tempuri + (operation + "Result"), result))));

            byte[] body = Encoding.UTF8.GetBytes(response.ToString(SaveOptions.DisableFormatting));
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
