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
        private const string Soap12Namespace = "http://www.w3.org/2003/05/soap-envelope";
        private const string XsiNamespace = "http://www.w3.org/2001/XMLSchema-instance";
        private const string XsdNamespace = "http://www.w3.org/2001/XMLSchema";
        private const string ServicePath = "/Activation.asmx";
        private const string ActivateOperation = "ActivateLicence";
        private const string DeactivateOperation = "DeactivateLicence";

        private const string StandInHelp =
            "This server is a stand-in for the licensing server and refuses every request, " +
            "so no licence is activated or deactivated through it.";

        private static int Main(string[] args)
        {
            int port;
            if (args.Length != 1 || !int.TryParse(args[0], out port) || port < 1 || port > 65535)
            {
                Console.Error.WriteLine("Usage: mono ActivationServer.exe PORT");
                return 2;
            }

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            try
            {
                listener.Start();
            }
            catch (Exception ex)
            {
                // HttpListenerException on .NET, a SocketException on Mono when the port is taken.
                Console.Error.WriteLine("Cannot listen on port {0}: {1}", port, ex.Message);
                return 1;
            }

            Log(string.Format("Licensing server stand-in (always refuses) listening on http://localhost:{0}{1}", port, ServicePath));

            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (HttpListenerException ex)
                {
                    Log("Error accepting a request: " + ex.Message);
                    continue;
                }

                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Log("Error answering a request: " + ex.Message);
                    try
                    {
                        context.Response.Abort();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;

            if (!string.Equals(path, ServicePath, StringComparison.OrdinalIgnoreCase))
            {
                Log(string.Format("{0} {1}: not found", request.HttpMethod, path));
                Reply(context.Response, 404, "text/plain; charset=utf-8",
                    Encoding.UTF8.GetBytes("Not found. The service is at " + ServicePath + "\n"));
                return;
            }

            if (request.HttpMethod != "POST")
            {
                Log(string.Format("{0} {1}: described the service", request.HttpMethod, path));
                Reply(context.Response, 200, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(
                    "Licensing server stand-in. POST SOAP 1.1 requests for " + ActivateOperation + " and " +
                    DeactivateOperation + " (namespace " + ServiceNamespace + ") here; every request is refused.\n"));
                return;
            }

            string soapAction = (request.Headers["SOAPAction"] ?? "").Trim().Trim('"');
            XmlElement operation;
            string fault = ReadOperation(request.InputStream, soapAction, out operation);
            if (fault != null)
            {
                Log(string.Format("POST {0} SOAPAction \"{1}\": {2}; answered with a SOAP fault", path, soapAction, fault));
                Reply(context.Response, 500, "text/xml; charset=utf-8", SoapFault(fault));
                return;
            }

            string errorMessage;
            if (operation.LocalName == ActivateOperation)
            {
                errorMessage = RefuseActivation(ReadParameter(operation, "activationRequest"));
            }
            else
            {
                errorMessage = RefuseDeactivation(ReadParameter(operation, "deactivationRequest"));
            }
            Reply(context.Response, 200, "text/xml; charset=utf-8", SoapResponse(operation.LocalName, errorMessage));
        }

        // Finds the operation element in a SOAP 1.1 envelope. Returns null when the envelope is
        // usable, or the reason for a fault.
        private static string ReadOperation(Stream body, string soapAction, out XmlElement operation)
        {
            operation = null;

            XmlDocument envelope = new XmlDocument();
            envelope.XmlResolver = null;
            try
            {
                envelope.Load(body);
            }
            catch (XmlException ex)
            {
                return "the body is not well-formed XML (" + ex.Message + ")";
            }

            XmlElement root = envelope.DocumentElement;
            if (root.LocalName != "Envelope" || root.NamespaceURI != SoapNamespace)
            {
                return root.NamespaceURI == Soap12Namespace
                    ? "a SOAP 1.2 envelope was sent; this service speaks SOAP 1.1"
                    : "the body is not a SOAP 1.1 envelope (root element " + root.Name + ")";
            }

            XmlElement soapBody = FirstChildElement(root, "Body", SoapNamespace);
            if (soapBody == null)
            {
                return "the envelope has no Body";
            }
            XmlElement first = FirstChildElement(soapBody, null, null);
            if (first == null)
            {
                return "the Body is empty";
            }

            string expected;
            if (soapAction.Length > 0)
            {
                if (soapAction == ServiceNamespace + "/" + ActivateOperation)
                {
                    expected = ActivateOperation;
                }
                else if (soapAction == ServiceNamespace + "/" + DeactivateOperation)
                {
                    expected = DeactivateOperation;
                }
                else
                {
                    return "unknown SOAPAction \"" + soapAction + "\"";
                }
                if (first.LocalName != expected || first.NamespaceURI != ServiceNamespace)
                {
                    return "SOAPAction names " + expected + " but the Body holds {" + first.NamespaceURI + "}" + first.LocalName;
                }
            }
            else if (first.NamespaceURI != ServiceNamespace
                || (first.LocalName != ActivateOperation && first.LocalName != DeactivateOperation))
            {
                return "no SOAPAction and the Body holds the unknown element {" + first.NamespaceURI + "}" + first.LocalName;
            }

            operation = first;
            return null;
        }

        // The string value of a wrapped literal parameter, or null when it is absent or nil.
        private static string ReadParameter(XmlElement operation, string name)
        {
            XmlElement parameter = FirstChildElement(operation, name, ServiceNamespace);
            if (parameter == null || parameter.GetAttribute("nil", XsiNamespace) == "true")
            {
                return null;
            }
            return parameter.InnerText;
        }

        private static string RefuseActivation(string requestXml)
        {
            string problem;
            XmlElement request = LoadRequest(requestXml, "activationrequest", out problem);
            if (request == null)
            {
                Log("ActivateLicence: request not understood (" + problem + "): refused");
                return NotUnderstood("Activation refused", "activation", problem);
            }

            string serialNumber = Field(request, "serialnumber");
            string productCode = Field(request, "productcode");
            string majorVersion = Field(request, "majorversion");
            string minorVersion = Field(request, "minorversion");
            string version = majorVersion.Length == 0 && minorVersion.Length == 0 ? "" : majorVersion + "." + minorVersion;
            string machineHash = Field(request, "machinehash");

            Log(string.Format(
                "ActivateLicence: serial number {0}, product code {1}, version {2}, machine hash {3}, session {4}, locale {5}, request format {6}: refused",
                Shown(serialNumber), Shown(productCode), Shown(version), Shown(machineHash),
                Shown(Field(request, "session")), Shown(Field(request, "locale")), Shown(Field(request, "version"))));

            ErrorDocument error = new ErrorDocument("Activation refused", StandInHelp);
            error.Paragraph("The licensing server refused to activate serial number ", Shown(serialNumber), ".");
            error.Paragraph("Product code ", Shown(productCode), ", version ", Shown(version), ", machine hash ", Shown(machineHash), ".");
            return error.ToString();
        }

        private static string RefuseDeactivation(string requestXml)
        {
            string problem;
            XmlElement request = LoadRequest(requestXml, "deactivationrequest", out problem);
            if (request == null)
            {
                Log("DeactivateLicence: request not understood (" + problem + "): refused");
                return NotUnderstood("Deactivation refused", "deactivation", problem);
            }

            // The fields sit in a data element, followed by a signature over it.
            XmlElement data = FirstChildElement(request, "data", "") ?? request;
            string serialNumber = Field(data, "serialnumber");
            string machineHash = Field(data, "machinehash");
            List<string> products = new List<string>();
            foreach (XmlNode node in data.SelectNodes("products/product"))
            {
                XmlElement product = (XmlElement)node;
                products.Add(Shown(product.GetAttribute("name").Trim()));
            }
            string productList = string.Join(", ", products.ToArray());
            bool signed = Field(request, "signature").Length > 0;

            Log(string.Format(
                "DeactivateLicence: serial number {0}, machine hash {1}, products [{2}], session {3}, request format {4}, {5}: refused",
                Shown(serialNumber), Shown(machineHash), productList, Shown(Field(data, "session")),
                Shown(Field(data, "version")), signed ? "signature present (not checked)" : "no signature"));

            ErrorDocument error = new ErrorDocument("Deactivation refused", StandInHelp);
            error.Paragraph("The licensing server refused to deactivate serial number ", Shown(serialNumber),
                " on machine hash ", Shown(machineHash), ".");
            if (products.Count > 0)
            {
                error.Paragraph("Products named in the request: ", productList, ".");
            }
            else
            {
                error.Paragraph("The request named no products.");
            }
            return error.ToString();
        }

        private static string NotUnderstood(string title, string kind, string problem)
        {
            ErrorDocument error = new ErrorDocument(title, StandInHelp);
            error.Paragraph("The licensing server could not read the " + kind + " request it received: ", problem, ".");
            return error.ToString();
        }

        // Parses the request document the client put in the string parameter. Returns its root
        // element, or null with the reason.
        private static XmlElement LoadRequest(string requestXml, string rootName, out string problem)
        {
            problem = null;
            if (string.IsNullOrWhiteSpace(requestXml))
            {
                problem = "it was empty";
                return null;
            }

            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            try
            {
                document.LoadXml(requestXml);
            }
            catch (XmlException ex)
            {
                problem = "it is not well-formed XML: " + ex.Message;
                return null;
            }

            if (document.DocumentElement.Name != rootName)
            {
                problem = "its root element is <" + document.DocumentElement.Name + ">, not <" + rootName + ">";
                return null;
            }
            return document.DocumentElement;
        }

        private static string Field(XmlElement parent, string name)
        {
            XmlElement field = FirstChildElement(parent, name, "");
            return field == null ? "" : field.InnerText.Trim();
        }

        private static string Shown(string value)
        {
            return value.Length == 0 ? "(none)" : value;
        }

        // The first child element with the given local name and namespace; a null name matches any.
        private static XmlElement FirstChildElement(XmlElement parent, string localName, string namespaceUri)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element != null
                    && (localName == null || (element.LocalName == localName && element.NamespaceURI == namespaceUri)))
                {
                    return element;
                }
            }
            return null;
        }

        // The wrapped literal response: {ns}OperationResponse holding OperationResult (false) and
        // errorMessage. The activationResponse out parameter is left out, so the client reads null.
        private static byte[] SoapResponse(string operation, string errorMessage)
        {
            return Envelope(writer =>
            {
                writer.WriteStartElement(operation + "Response", ServiceNamespace);
                writer.WriteElementString(operation + "Result", ServiceNamespace, "false");
                writer.WriteElementString("errorMessage", ServiceNamespace, errorMessage);
                writer.WriteEndElement();
            });
        }

        private static byte[] SoapFault(string reason)
        {
            return Envelope(writer =>
            {
                writer.WriteStartElement("soap", "Fault", SoapNamespace);
                writer.WriteElementString("faultcode", "soap:Client");
                writer.WriteElementString("faultstring", "Request not understood: " + reason);
                writer.WriteEndElement();
            });
        }

        private static byte[] Envelope(Action<XmlWriter> writeBody)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new UTF8Encoding(false);
            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("soap", "Envelope", SoapNamespace);
                    writer.WriteAttributeString("xmlns", "xsi", null, XsiNamespace);
                    writer.WriteAttributeString("xmlns", "xsd", null, XsdNamespace);
                    writer.WriteStartElement("Body", SoapNamespace);
                    writeBody(writer);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
                return stream.ToArray();
            }
        }

        private static void Reply(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        private static void Log(string message)
        {
            Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message);
            Console.Out.Flush();
        }
    }

    // An error document as the client's ServerErrorMessagesParser reads it:
    //   <Error><Title/><Description><p>..<b>..</b>..</p>..</Description><Help/><ManualButton show="true"/></Error>
    // The Description holds its HTML as child elements, not as escaped text, since the client takes
    // its InnerXml and converts it to RTF; that markup must start with <p to be wrapped as HTML.
    internal sealed class ErrorDocument
    {
        private readonly XmlDocument m_document = new XmlDocument();
        private readonly XmlElement m_description;

        internal ErrorDocument(string title, string help)
        {
            XmlElement error = m_document.CreateElement("Error");
            m_document.AppendChild(error);
            AppendText(error, "Title", title);
            m_description = m_document.CreateElement("Description");
            error.AppendChild(m_description);
            AppendText(error, "Help", help);
            XmlElement manualButton = m_document.CreateElement("ManualButton");
            manualButton.SetAttribute("show", "true");
            error.AppendChild(manualButton);
        }

        // Adds a paragraph whose parts alternate plain and bold text, starting with plain.
        internal void Paragraph(params string[] parts)
        {
            XmlElement paragraph = m_document.CreateElement("p");
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i].Length == 0)
                {
                    continue;
                }
                if (i % 2 == 0)
                {
                    paragraph.AppendChild(m_document.CreateTextNode(parts[i]));
                }
                else
                {
                    AppendText(paragraph, "b", parts[i]);
                }
            }
            m_description.AppendChild(paragraph);
        }

        public override string ToString()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.Indent = true;
            settings.NewLineChars = "\n";
            StringBuilder text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text, settings))
            {
                m_document.Save(writer);
            }
            return text.ToString();
        }

        private void AppendText(XmlElement parent, string name, string text)
        {
            XmlElement element = m_document.CreateElement(name);
            element.InnerText = text;
            parent.AppendChild(element);
        }
    }
}
