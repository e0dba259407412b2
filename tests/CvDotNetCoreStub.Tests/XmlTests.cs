/*
 * Checks the stub text reader and XmlNodeExtension path selection on a small fixed document. The
 * tests pin its path rules: from a document the first step can match below the root and a leading
 * slash changes nothing, from a node the steps walk children, attribute filters and @name steps
 * work, and a path that finds nothing gives an empty list or null.
 */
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

    /// <summary>
    /// The other element also has id 1, so a filter that ignored the element name would match two
    /// nodes instead of one.
    /// </summary>
    private const string Config = "<root><cfg><item id='1' n='2'>a</item><other id='1'>b</other><item id='2' n='3'>c</item></cfg></root>";

    private static XmlDocument Load()
    {
        var doc = new XmlDocument();
        doc.LoadXml(Config);
        return doc;
    }

    [Fact]
    public void SelectsNodesOnADocumentAndOnANode()
    {
        XmlDocument doc = Load();
        // From the document, item matches both item elements even though they sit two levels below
        // the document.
        Assert.Equal(2, XmlNodeExtension.SelectNodes(doc, "item").Count);
        Assert.Equal(2, XmlNodeExtension.SelectNodes(doc, "root/cfg/item").Count);
        XmlNode cfg = XmlNodeExtension.SelectSingleNode(doc, "root/cfg");
        Assert.Equal("cfg", cfg.Name);
        Assert.Equal(2, XmlNodeExtension.SelectNodes(cfg, "item").Count);
        Assert.Equal("c", XmlNodeExtension.SelectSingleNode(cfg, "item[@id='2']").InnerText);
        // A final @id step gives the attribute node of the first match, the first item's id 1.
        Assert.Equal("1", XmlNodeExtension.SelectSingleNode(doc, "cfg/item/@id").Value);
    }

    [Fact]
    public void AnAbsolutePathFindsWhatTheRelativeOneFinds()
    {
        XmlDocument doc = Load();
        Assert.Equal(2, XmlNodeExtension.SelectNodes(doc, "/root/cfg/item").Count);
        // The leading slash does not anchor at the root element, so /cfg still finds cfg.
        Assert.Equal(1, XmlNodeExtension.SelectNodes(doc, "/cfg").Count);
        Assert.Equal("cfg", XmlNodeExtension.SelectSingleNode(doc, "/root/cfg").Name);
    }

    [Fact]
    public void ABrokenChainOrAnIndexOutsideTheListFindsNothing()
    {
        XmlDocument doc = Load();
        XmlNode cfg = doc.DocumentElement.FirstChild;
        // A first step that matches nothing gives an empty list rather than null.
        Assert.Equal(0, XmlNodeExtension.SelectNodes(doc, "nothing/cfg/item").Count);
        Assert.Equal(0, XmlNodeExtension.SelectNodes(cfg, "nothing/cfg/item").Count);
        Assert.Null(XmlNodeExtension.SelectSingleNode(doc, "nothing/cfg"));
        Assert.Null(XmlNodeExtension.SelectSingleNode(cfg, "@id"));
        XmlNodeList items = XmlNodeExtension.SelectNodes(doc, "cfg/item");
        // The list holds two nodes, and its indexer gives null for 2 and -1 rather than throwing.
        Assert.Null(items[2]);
        Assert.Null(items[-1]);
    }

    [Fact]
    public void AnAttributeFilterChecksTheElementNameAndMayOmitTheValue()
    {
        XmlDocument doc = Load();
        XmlNode cfg = doc.DocumentElement.FirstChild;
        Assert.Equal("a", ((XmlNode)Assert.Single(XmlNodeExtension.SelectNodes(doc, "cfg/item[@id='1']"))).InnerText);
        Assert.Equal("a", ((XmlNode)Assert.Single(XmlNodeExtension.SelectNodes(cfg, "item[@id='1']"))).InnerText);
        // A filter with no value keeps every item that has the attribute.
        Assert.Equal(2, XmlNodeExtension.SelectNodes(cfg, "item[@id]").Count);
        // The filter picks the item with id 2 and the @n step then gives its n, 3.
        Assert.Equal("3", XmlNodeExtension.SelectSingleNode(cfg, "item[@id='2']/@n").Value);
    }
}
