/*
 * Stand-in for the vendor's licensing server, used to run the licensing client on a machine that
 * cannot reach the real one. It always refuses.
 *
 * It answers the client's Activation proxy (SOAP 1.1, document/literal, wrapped parameters) at
 * http://localhost:PORT/Activation.asmx. ActivateLicence and DeactivateLicence both return false
 * and give no activation response; errorMessage is an Error document (Title, Description in simple
 * HTML, Help, ManualButton show="true") built from what the request said: serial number, product
 * code, version and machine hash for an activation, serial number, machine hash and products for a
 * deactivation. It holds no key and signs nothing. Each request is printed to standard output, and
 * it serves until it is killed.
 *
 * Usage: mono ActivationServer.exe PORT
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace ZalriLio.Licensing.ActivationServer
{
    internal static class Program
    {
        private const string ServiceNamespace = "http://licensing.example/webservices/ActivationServer";
        private const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

        private const string StandInHelp =
            "This server is a stand-in for the licensing server and refuses every request, " +
            "so no licence is activated or deactivated through it.";

        private static int Main(string[] args)
        {
            int port;
            if (args.Length != 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("Usage: mono ActivationServer.exe PORT");
                return 2;
            }

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            Console.WriteLine("Licensing server stand-in (always refuses) listening on http://localhost:{0}/Activation.asmx", port);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Request not understood: " + ex.Message);
                    Reply(context.Response, 500, Envelope(writer =>
                    {
                        writer.WriteStartElement("soap", "Fault", SoapNamespace);
                        writer.WriteElementString("faultcode", "soap:Client");
                        writer.WriteElementString("faultstring", ex.Message);
                        writer.WriteEndElement();
                    }));
                }
            }
        }

        // Reads the operation out of the SOAP body and answers it with a refusal.
        private static void Handle(HttpListenerContext context)
        {
            XmlDocument envelope = new XmlDocument();
            envelope.XmlResolver = null;
            envelope.Load(context.Request.InputStream);
            XmlNamespaceManager ns = new XmlNamespaceManager(envelope.NameTable);
            ns.AddNamespace("soap", SoapNamespace);
            ns.AddNamespace("a", ServiceNamespace);

            string operation;
            string errorMessage;
            XmlNode request;
            if ((request = envelope.SelectSingleNode("/soap:Envelope/soap:Body/a:ActivateLicence/a:activationRequest", ns)) != null)
            {
                operation = "ActivateLicence";
                errorMessage = RefuseActivation(request.InnerText);
            }
            else if ((request = envelope.SelectSingleNode("/soap:Envelope/soap:Body/a:DeactivateLicence/a:deactivationRequest", ns)) != null)
            {
                operation = "DeactivateLicence";
                errorMessage = RefuseDeactivation(request.InnerText);
            }
            else
            {
                throw new InvalidOperationException("the body holds neither an activation nor a deactivation request");
            }

            // The wrapped literal response: the result (false), then errorMessage. The
            // activationResponse out parameter is left out, so the client reads null.
            Reply(context.Response, 200, Envelope(writer =>
            {
                writer.WriteStartElement(operation + "Response", ServiceNamespace);
                writer.WriteElementString(operation + "Result", ServiceNamespace, "false");
                writer.WriteElementString("errorMessage", ServiceNamespace, errorMessage);
                writer.WriteEndElement();
            }));
        }

        private static string RefuseActivation(string requestXml)
        {
            XmlElement request = LoadRequest(requestXml);
            string serialNumber = Field(request, "serialnumber");
            string productCode = Field(request, "productcode");
            string version = Field(request, "majorversion") + "." + Field(request, "minorversion");
            string machineHash = Field(request, "machinehash");
            Console.WriteLine("ActivateLicence: serial number {0}, product code {1}, version {2}, machine hash {3}: refused",
                serialNumber, productCode, version, machineHash);

            return ErrorDocument("Activation refused",
                new[] { "The licensing server refused to activate serial number ", serialNumber, "." },
                new[] { "Product code ", productCode, ", version ", version, ", machine hash ", machineHash, "." });
        }

        private static string RefuseDeactivation(string requestXml)
        {
            // The fields sit in a data element, followed by a signature over it.
            XmlElement request = LoadRequest(requestXml);
            XmlElement data = (XmlElement)request.SelectSingleNode("data") ?? request;
            string serialNumber = Field(data, "serialnumber");
            string machineHash = Field(data, "machinehash");
            List<string> products = new List<string>();
            foreach (XmlElement product in data.SelectNodes("products/product"))
            {
                products.Add(product.GetAttribute("name"));
            }
            string productList = string.Join(", ", products.ToArray());
            Console.WriteLine("DeactivateLicence: serial number {0}, machine hash {1}, products [{2}]: refused",
                serialNumber, machineHash, productList);

            return ErrorDocument("Deactivation refused",
                new[] { "The licensing server refused to deactivate serial number ", serialNumber, " on machine hash ", machineHash, "." },
                new[] { "Products named in the request: ", productList, "." });
        }

        // The request document the client put in the string parameter.
        private static XmlElement LoadRequest(string requestXml)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.LoadXml(requestXml);
            return document.DocumentElement;
        }

        private static string Field(XmlElement parent, string name)
        {
            XmlNode field = parent.SelectSingleNode(name);
            return field == null ? "" : field.InnerText.Trim();
        }

        // An error document as the client's ServerErrorMessagesParser reads it. Each paragraph's
        // parts alternate plain and bold text, starting with plain. The Description holds its HTML
        // as child elements, since the client takes its InnerXml and converts it to RTF.
        private static string ErrorDocument(string title, params string[][] paragraphs)
        {
            XmlDocument document = new XmlDocument();
            XmlElement error = (XmlElement)document.AppendChild(document.CreateElement("Error"));
            error.AppendChild(document.CreateElement("Title")).InnerText = title;
            XmlNode description = error.AppendChild(document.CreateElement("Description"));
            foreach (string[] parts in paragraphs)
            {
                XmlNode paragraph = description.AppendChild(document.CreateElement("p"));
                for (int i = 0; i < parts.Length; i++)
                {
                    if (i % 2 == 0)
                    {
                        paragraph.AppendChild(document.CreateTextNode(parts[i]));
                    }
                    else
                    {
                        paragraph.AppendChild(document.CreateElement("b")).InnerText = parts[i];
                    }
                }
            }
            error.AppendChild(document.CreateElement("Help")).InnerText = StandInHelp;
            ((XmlElement)error.AppendChild(document.CreateElement("ManualButton"))).SetAttribute("show", "true");
            return document.OuterXml;
        }

        private static byte[] Envelope(Action<XmlWriter> writeBody)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = new UTF8Encoding(false);
                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                {
                    writer.WriteStartElement("soap", "Envelope", SoapNamespace);
                    writer.WriteStartElement("Body", SoapNamespace);
                    writeBody(writer);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                return stream.ToArray();
            }
        }

        private static void Reply(HttpListenerResponse response, int status, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = "text/xml; charset=utf-8";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }
    }
}
