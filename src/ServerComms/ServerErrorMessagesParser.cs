/*
 * Reads an error document whose root element is Error and exposes its title, help text,
 * description, icon and manual-button setting. Load must be called first; until then, and whenever
 * a child element is missing, each property returns an empty string or null. Title, help and
 * description have product names substituted through Licensing.StrReplaceProductNamesInText before
 * they are returned.
 */
using System.Xml;
using System.Drawing;



namespace ZalriLio.Licensing.Client.ServerComms
{
  /// <summary>
  /// This class extracts strings and images from XML documents representing an error document.
  /// this is used to extract error details from server responses, and also common errors coded into
  /// the client components - so that all strings are maintained in one place
  /// </summary>
  internal class ServerErrorMessagesParser
  {
    readonly XmlDocument m_xmlDoc = null;

    internal ServerErrorMessagesParser()
    {
      m_xmlDoc = new XmlDocument();
    }

    internal void Load(string strXml)
    {
      m_xmlDoc.LoadXml(strXml);
    }


    internal string StrManualButton
    {
      get
      {
        XmlNode manualButton = m_xmlDoc.SelectSingleNode("Error/ManualButton");
        
        if (manualButton != null)
        {
          // The raw value of the show attribute is returned without being interpreted here, and an
          // empty string is returned when the element or attribute is absent.
          return manualButton.Attributes["show"] != null ? manualButton.Attributes["show"].Value : "";
        }
        return "";
      }
    }

    internal string StrTitle
    {
      get
      {
        XmlNode objTitle = m_xmlDoc.SelectSingleNode("Error/Title");
        return objTitle != null ? Licensing.StrReplaceProductNamesInText(objTitle.InnerText) : "";
      }
    }

    internal string StrHelpText
    {
      get
      {
        XmlNode objHelp = m_xmlDoc.SelectSingleNode("Error/Help");
        return objHelp != null ? Licensing.StrReplaceProductNamesInText(objHelp.InnerText) : "";
      }
    }

    internal Image ImgIcon
    {
      get
      {
        XmlNode objIcon = m_xmlDoc.SelectSingleNode("Error/Icon");
        try
        {
          // Any failure decoding the icon gives null, the same result as a missing element.
          return objIcon != null ? Image2XmlConverter.XmlLoadImage(objIcon.InnerXml, "IMAGE_ICON"):null;
        }
        catch
        {
          return null;
        }
      }
    }

    internal string StrRTFDescription
    {
      get
      {
        XmlNode objDescription = m_xmlDoc.SelectSingleNode("Error/Description");

        // The description keeps its inner markup so that it can be converted to RTF. An empty
        // string results both when the element is missing and when its markup is not well-formed
        // XML.
        if (objDescription == null)
        {
          return "";
        }
        else
          return HTML2RTF.StrHTML2RTF(Licensing.StrReplaceProductNamesInText(objDescription.InnerXml));
      }
    }
  }
}
