using System.IO;
using System.Xml;
using CvDotNetCoreStub;
using Xunit;

public class XmlTests
{
    [Fact]
    public void XmlTextReaderReadsTheInput()
    {
        XmlReader reader = CvXmlTextReader.Create(new StringReader("<a b='1'/>"));
        reader.MoveToContent();
        Assert.Equal("a", reader.Name);
        Assert.Equal("1", reader.GetAttribute("b"));
    }
}
