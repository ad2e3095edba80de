/*
 * Turns simple, well-formed HTML into RTF text using an XSL stylesheet held in the client
 * resources. The stylesheet is loaded and compiled once, when the class is first used, and is
 * shared by all calls. Input that is not well-formed XML yields an empty string, which DataInserts
 * takes as the signal to show the raw text.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Xml.XPath;

namespace ZalriLio.Licensing.Client.ServerComms
{
  /// <summary>
  /// A static class to convert from elementary HTML to RTF. this is necessary because the framework's rich text box
  /// does not expose .HTML properties, and we don't want to have to put the whole of IE in our app.
  /// 
  /// We do it here because its' in our Licensing->Common subsystem, which implements cross plattform code.
  /// </summary>
  internal class HTML2RTF
  {
    private HTML2RTF() { }
    static readonly XslCompiledTransform s_html2rtfXsl = GetXsl();

    static XslCompiledTransform GetXsl()
    {
      XslCompiledTransform t = new XslCompiledTransform();
      XmlDocument doc = new XmlDocument();
      doc.LoadXml(ClientResources.Html2Rtf);
      t.Load(doc);
      return t;
    }
  
    // Coarse HTML to RTF conversion function
    internal static string StrHTML2RTF(string strHTML)
    {
      // Wrap real HTML in start/end <html> elements to make it well formed
      if (strHTML.ToLower().StartsWith("<p"))
      {
        // Only text that starts with a <p tag, in any letter case, is wrapped. For example
        // "<P>Hi</P>" becomes "<html><body><P>Hi</P></body></html>", which gives the document one
        // root element; any other text is transformed as given.
        System.Text.StringBuilder strbWrapped = new System.Text.StringBuilder(strHTML, strHTML.Length + 20);
        strbWrapped.Insert(0, "<html><body>");
        strbWrapped.Append("</body></html>");

        strHTML = strbWrapped.ToString();
      }

      
      try
      {

        // Note that the XML needs to be well formed in the first place. There must be closing tags for all opened elements.
        // XML is case sensitive, and HTML might have case wobbles, so we convert all elements to lower case in the XSL

        XmlReaderSettings xrs = new XmlReaderSettings();
        // DTD declarations are allowed, but with no resolver no external DTD or entity is fetched.
        // Comments and processing instructions are dropped before the stylesheet sees the input.
        xrs.ProhibitDtd = false;
        xrs.XmlResolver = null;
        xrs.ValidationType = ValidationType.None;
        xrs.IgnoreComments = true;
        xrs.IgnoreProcessingInstructions = true;
        xrs.ConformanceLevel = ConformanceLevel.Auto;
        XmlReader xri = XmlReader.Create(new StringReader(strHTML), xrs);
        StringWriter sw = new StringWriter();

        // Only XmlException is turned into an empty result; any other error from the reader or the
        // transform reaches the caller.
        s_html2rtfXsl.Transform(xri, null, sw);

        return sw.ToString();

      }
      catch (System.Xml.XmlException)
      {
        // whenever ill-formed XML crops up in the help text, we just  
        //  send empty string back.
        return "";
      }
    }
  }
}
