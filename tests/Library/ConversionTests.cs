/*
 * Checks the To extension that turns text into a requested type, in its generic and Type forms,
 * and also the XML and bool helpers. Enums are expected to parse from a name or a number, and
 * empty text to give the type's default. An undefined enum value must raise CeException with
 * RCode.AnalyzeFail.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using Xunit;

namespace RalneLio.CE.Tests.Library
{
    /// <summary>
    /// Text-to-type conversion and the XML helpers.
    /// </summary>
    public class ConversionTests
    {
        [Fact]
        public void ConvertsNumbersNullablesAndEnumsByNameAndNumber()
        {
            Assert.Equal(12, "12".To<int>());
            Assert.Equal(5, "5".To<int?>());
            Assert.Equal(RCode.AnalyzeFail, "AnalyzeFail".To<RCode>());
            // A number picks the member with that value: "8" gives R008, and "5" further down
            // gives Setting, the same member as the name "Setting".
            Assert.Equal(RCode.R008, "8".To<RCode>());
            Assert.Equal(RCode.R200, "200".To<RCode?>());
            Assert.Equal(12L, "12".To(typeof(long)));
            Assert.Equal(RCode.Setting, "Setting".To(typeof(RCode)));
            Assert.Equal(RCode.Setting, "5".To(typeof(RCode?)));
        }

        [Fact]
        public void EmptyTextGivesTheDefault()
        {
            Assert.Equal(0, "".To<int>());
            Assert.Null(((string)null).To<int?>());
            Assert.Equal(0, "".To(typeof(int)));
            // For a nullable target and for string, empty text gives null, not 0 or an empty
            // string.
            Assert.Null("".To(typeof(int?)));
            Assert.Null("".To(typeof(string)));
        }

        [Fact]
        public void AnUndefinedEnumValueIsAnAnalyzeFailure()
        {
            // "7" is a number that matches no RCode member, and "NoSuchCode" is a name that
            // matches none. All four call forms must refuse both rather than return an undefined
            // value.
            foreach (var text in new[] { "7", "NoSuchCode" })
            {
                Assert.Equal(RCode.AnalyzeFail, Assert.Throws<CeException>(() => text.To<RCode>()).result);
                Assert.Equal(RCode.AnalyzeFail, Assert.Throws<CeException>(() => text.To<RCode?>()).result);
                Assert.Equal(RCode.AnalyzeFail, Assert.Throws<CeException>(() => text.To(typeof(RCode))).result);
                Assert.Equal(RCode.AnalyzeFail, Assert.Throws<CeException>(() => text.To(typeof(RCode?))).result);
            }
        }

        [Fact]
        public void XmlHelpersReadAttributesAndText()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<pos type=\"1\"><name>示例</name></pos>");
            Assert.Equal("1", doc.DocumentElement.GetValue("type"));
            Assert.Equal("示例", doc.DocumentElement.SelectSingleNode("name").GetInnerText());
            // SelectSingleNode gives null for a missing child, so GetInnerText has to accept a
            // null node and return null.
            Assert.Null(doc.DocumentElement.SelectSingleNode("none").GetInnerText());

            var element = XElement.Parse("<pos type=\"1\"/>");
            Assert.Equal("1", element.GetAttributeValue("type"));
            Assert.Null(element.GetAttributeValue("none"));
            // toString gives lowercase "true", unlike bool.ToString, which gives "True"; ToChar
            // maps false to '0'.
            Assert.Equal("true", true.toString());
            Assert.Equal('0', false.ToChar());
        }
    }
}
