/*
 * These tests turn a server's error text into an sErrorMessage for display. SEMGetErrorMessages
 * parses the XML error document; the description HTML is converted to RTF through HTML2RTF, and
 * the icon is decoded from the form Image2XmlConverter writes. Missing parts fall back to resource
 * defaults, and text that is not XML is shown as it is. AssertSamePixels compares images pixel by
 * pixel, so an icon that is decoded with shifted rows or channels fails.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Xml;
using ZalriLio.Licensing.Client;
using ZalriLio.Licensing.Client.ServerComms;
using Xunit;

namespace Deactivation.Tests
{
    public class ServerCommsTests : TestHost
    {
        [Fact]
        public void AFullErrorDocumentGivesItsTitleDescriptionHelpIconAndButton()
        {
            // The pixels differ by position, so swapped rows, columns or colour channels would
            // show.
            Bitmap icon = new Bitmap(4, 2, PixelFormat.Format24bppRgb);
            icon.SetPixel(0, 0, Color.Red);
            icon.SetPixel(1, 0, Color.Red);
            icon.SetPixel(3, 0, Color.FromArgb(12, 34, 56));
            icon.SetPixel(2, 1, Color.Blue);
            string error =
                "<Error><Title>SQL Toolkit refused</Title>" +
                "<Description><p>Serial <b>in use</b> elsewhere</p></Description>" +
                "<Help>See the SQL DOC pages</Help>" +
                "<Icon>" + Image2XmlConverter.XmlConvertImage(icon, "IMAGE_ICON") + "</Icon>" +
                "<ManualButton show=\"false\"/></Error>";

            sErrorMessage msg = ErrorMessages.SEMGetErrorMessages(error, "Dialog");

            // The title and help do not come back verbatim: some product wording in them is
            // changed, as these asserts expect.
            Assert.Equal("SQL Comparison SDK refused", msg.m_strTitle);
            Assert.Equal("Dialog", msg.m_strDialogTitle);
            // The description's HTML becomes RTF, with the b element turned into an RTF bold
            // group.
            Assert.StartsWith("{\\rtf1", msg.m_strDescription);
            Assert.Contains("Serial {\\b in use} elsewhere", msg.m_strDescription);
            Assert.Equal("See the SQL Doc pages", msg.m_strHelp);
            // show="false" hides the manual button.
            Assert.False(msg.m_fShowManualButton);
            AssertSamePixels(icon, msg.m_imgIcon);
        }

        [Theory]
        [InlineData(1, 1, PixelFormat.Format32bppArgb)] // four bytes: not whole groups of three
        [InlineData(3, 2, PixelFormat.Format24bppRgb)] // nine-byte rows, padded to twelve
        public void AnIconOfAnyWidthComesBackWithItsPixels(int width, int height, PixelFormat format)
        {
            Bitmap icon = new Bitmap(width, height, format);
            icon.SetPixel(0, 0, Color.Red);
            // Setting the first and last pixels checks both ends of the decoded data.
            icon.SetPixel(width - 1, height - 1, Color.FromArgb(12, 34, 56));

            sErrorMessage msg = ErrorMessages.SEMGetErrorMessages(
                "<Error><Icon>" + Image2XmlConverter.XmlConvertImage(icon, "IMAGE_ICON") + "</Icon></Error>", "Dialog");

            AssertSamePixels(icon, msg.m_imgIcon);
        }

        [Fact]
        public void AnErrorDocumentWithoutIconTitleOrDescriptionGetsTheDefaults()
        {
            // With no title, description or icon, the defaults fill in, and the Exclam resource
            // serves as the icon.
            sErrorMessage msg = ErrorMessages.SEMGetErrorMessages(
                "<Error><Help>Try later</Help><ManualButton show=\"true\"/></Error>", "Dialog");

            Assert.Equal(ClientResources.ERROR_DEFAULT_TITLE, msg.m_strTitle);
            Assert.Equal(ClientResources.ERROR_PAGE_DEFAULT_ERROR_DESCRIPTION, msg.m_strDescription);
            Assert.Equal("Try later", msg.m_strHelp);
            Assert.True(msg.m_fShowManualButton);
            AssertSamePixels(ClientResources.Exclam, msg.m_imgIcon);
        }

        [Fact]
        public void TextThatIsNotXmlIsShownAsItIsWithTheManualButton()
        {
            // The unclosed b tag keeps this from parsing as XML. The whole text becomes the
            // description, the help is empty and the manual button is shown.
            string text = "Server error: <b>busy";

            sErrorMessage msg = ErrorMessages.SEMGetErrorMessages(text, "Dialog");

            Assert.Equal(text, msg.m_strDescription);
            Assert.Equal(ClientResources.ERROR_DEFAULT_TITLE, msg.m_strTitle);
            Assert.Equal("Dialog", msg.m_strDialogTitle);
            Assert.Equal("", msg.m_strHelp);
            Assert.True(msg.m_fShowManualButton);
            AssertSamePixels(ClientResources.Exclam, msg.m_imgIcon);
        }

        [Fact]
        public void AResourceTextConvertsToRtfAndIllFormedHtmlToNothing()
        {
            string html = ClientResources.ACTIVATION_PAGE_MANUAL_ACTIVATION_STAGE_2_INSTRUCTIONS;
            XmlDocument doc = new XmlDocument();
            // The resource is wrapped in one root element so it parses as XML, which lets the
            // expected paragraph and bold text be read from it.
            doc.LoadXml("<html>" + html + "</html>");

            string rtf = HTML2RTF.StrHTML2RTF(html);

            Assert.StartsWith("{\\rtf1", rtf);
            Assert.Contains(doc.SelectSingleNode("//p/text()").Value, rtf);
            Assert.Contains("{\\b " + doc.SelectSingleNode("//b").InnerText + "}", rtf);
            // Ill-formed HTML converts to an empty string instead of throwing.
            Assert.Equal("", HTML2RTF.StrHTML2RTF("<p>Open <b>bold</p>"));
        }

        static void AssertSamePixels(Bitmap expected, Image actual)
        {
            // The image must be a Bitmap of the same size before its pixels are compared as ARGB
            // values.
            Bitmap bitmap = Assert.IsAssignableFrom<Bitmap>(actual);
            Assert.Equal(expected.Size, bitmap.Size);
            for (int y = 0; y < expected.Height; y++)
            {
                for (int x = 0; x < expected.Width; x++)
                {
                    Assert.Equal(expected.GetPixel(x, y).ToArgb(), bitmap.GetPixel(x, y).ToArgb());
                }
            }
        }
    }
}
