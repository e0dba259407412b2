/*
 * Extension methods and small classes that provide older framework calls on the current runtime:
 * synchronous wrappers around async HTTP calls, Close methods that dispose, a WebClient that posts
 * forms, and a subset of XPath for XmlDocument and XmlNode. The XPath subset splits a path at '/',
 * turns each segment into an XPathNode, and then walks the tree: earlier segments each pick one
 * node, and the last one picks one node or all matches. On first use, GetResponse reads its
 * timeout from a registry key found through the current focus and keeps it in a static field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Reflection;
using System.Web.Caching;
using System.Text;
using System.Security.AccessControl;
using CvDotNetCoreStub;
using CvDotNetCoreStub.CvStubs.Pelvevel;

namespace System
{
    public static class DateTimeExtension
    {
        public static string ToShortDateString(this DateTime dateTime)
        {
            // The "d" format gives the short date pattern of the current culture.
            return dateTime.ToString("d");
        }
    }

    public static class StringExtension
    {
        public static string ToUpper(this String str, CultureInfo culture)
        {
            return str.ToUpper(culture);
        }
    }

    public static class TypeExtension
    {
        public static bool IsEnum(this Type type)
        {
            return type.GetTypeInfo().IsEnum;
        }

        public static bool IsPrimitive(this Type type)
        {
            return type.GetTypeInfo().IsPrimitive;
        }

        public static Assembly GetAssembly(this Type type)
        {
            return type.GetTypeInfo().Assembly;
        }
    }

   


}

namespace System.Xml
{
    /// <summary>
    /// Backs SelectNodes results with a plain list so matches can be gathered before they are
    /// returned; only code in this assembly can add to it.
    /// </summary>
    public class NewXmlNodeList : XmlNodeList
    {
        private List<XmlNode> internalNodeList;

        public NewXmlNodeList()
        {
            internalNodeList = new List<XmlNode>();
        }

        /// <summary>
        /// Returns null for an index outside 0..Count-1, as the framework list does.
        /// </summary>
        public override XmlNode Item(int index)
        {
            return index >= 0 && index < this.internalNodeList.Count ? this.internalNodeList[index] : null;
        }

        public override System.Collections.IEnumerator GetEnumerator()
        {
            return this.internalNodeList.GetEnumerator();
        }

        public override int Count
        {
            get { return this.internalNodeList.Count; }
        }

        internal void Add(XmlNode xNode)
        {
            this.internalNodeList.Add(xNode);
        }
    }


    public static class XmlNodeExtension
    {
        public static XmlNodeList SelectNodes(this XmlDocument xDoc, string xPath)
        {
            NewXmlNodeList freshList = new NewXmlNodeList();

            XmlNode node = null;
            List<XPathNode> xPathList = ParseXPath(xPath);
            if (xPathList.Count == 1) // This is the case where we just have to fetch all nodes from the root.
            {
                freshList = GetAllNodes(xDoc, xPathList[0]);
            }
            else // This is the case where we have to first navigate to a single node and then 
                 // fetch all the nodes from there.
            {
                node = GetSingleNode(xDoc, xPathList[0]);
                // The loop stops one short of the last segment, which GetAllNodes applies; a null
                // step skips that.
                for (var index = 1; node != null && index < xPathList.Count - 1; index++)
                {
                    node = GetSingleNode(node, xPathList[index]);
                }

                // A segment that matched nothing leaves the list empty rather than null.
                if (node != null)
                {
                    freshList = GetAllNodes(node, xPathList[xPathList.Count - 1]);
                }
            }

            return freshList;
        }

        /// <summary>
        /// Works like the document version, except that the first segment is matched only against
        /// the direct children of xNode.
        /// </summary>
        public static XmlNodeList SelectNodes(this XmlNode xNode, string xPath)
        {
            NewXmlNodeList freshList = new NewXmlNodeList();

            XmlNode node = null;
            List<XPathNode> xPathList = ParseXPath(xPath);

            if (xPathList.Count == 1) // nothing to navigate. Only need to ge the node
            {
                freshList = GetAllNodes(xNode, xPathList[0]);
            }
            else
            {
                node = GetSingleNode(xNode, xPathList[0]);
                for (var index = 1; node != null && index < xPathList.Count - 1; index++)
                {
                    node = GetSingleNode(node, xPathList[index]);
                }

                if (node != null)
                {
                    freshList = GetAllNodes(node, xPathList[xPathList.Count - 1]);
                }                
            }

            return freshList;
        }

        public static XmlNode SelectSingleNode(this XmlDocument xDoc, string xPath)
        {
            XmlNode node = null;
            List<XPathNode> xPathList = ParseXPath(xPath);

            node = GetSingleNode(xDoc, xPathList[0]);
            for (var index = 1; node != null && index < xPathList.Count; index++)
            {
                node = GetSingleNode(node, xPathList[index]);
            }

            return node;
        }

        /// <summary>
        /// Starts from xNode itself, so the first segment is looked for among its children; a null
        /// step ends the walk and returns null.
        /// </summary>
        public static XmlNode SelectSingleNode(this XmlNode xNode, string xPath)
        {
            XmlNode node = xNode;
            List<XPathNode> xPathList = ParseXPath(xPath);
            foreach (var xPathNode in xPathList)
            {
                node = GetSingleNode(node, xPathNode);
                if (node == null) break;
            }

            return node;
        }


        private static XmlNode GetSingleNode(XmlDocument xDoc, XPathNode xPathNode)
        {
            XmlNode node = null;
            XmlNodeList xNodeList = xDoc.GetElementsByTagName(xPathNode.NodeName); // Node Name

            // An @ segment always sets AttrName, so only plain names reach the else branch, which
            // takes the first element in document order.
            if (xPathNode.AttrName != null)
            {
                foreach (XmlNode nd in xNodeList)
                {
                    if (MatchNode(nd, xPathNode))
                    {
                        // For a trailing @ segment, the attribute node is returned instead of its
                        // element.
                        if (xPathNode.FetchAttribute)
                        {
                            node = nd.Attributes[xPathNode.FetchAttrName];
                            break;
                        }

                        node = nd;
                        break;
                    }
                }

            }
            else if (xNodeList.Count > 0)
            {
                node = xNodeList[0]; // If no Attribute Searching is needed, Return the first node found
            }
            return node;
        }

        private static XmlNode GetSingleNode(XmlNode xNode, XPathNode xPathNode)
        {
            XmlNode node = null;
            XmlNode childNode = xNode.FirstChild;


            // Scans the children in order and stops at the first match, so later siblings of the
            // same name are never reached.
            while (childNode != null)
            {
                if (MatchNode(childNode, xPathNode))
                {

                    if (xPathNode.FetchAttribute)
                    {
                        node = childNode.Attributes[xPathNode.FetchAttrName];
                        break;
                    }

                    node = childNode;
                    break;

                }

                childNode = childNode.NextSibling;

            }

            return node;
        }


        private static NewXmlNodeList GetAllNodes(XmlDocument xDoc, XPathNode xPathNode)
        {
            XmlNodeList xNodeList = xDoc.GetElementsByTagName(xPathNode.NodeName); // Node Name
            NewXmlNodeList freshList = new NewXmlNodeList();

            foreach (XmlNode nd in xNodeList)
            {
                if (MatchNode(nd, xPathNode))
                {
                    // With a trailing @ segment, the list holds attribute nodes, one per matching
                    // element.
                    freshList.Add(xPathNode.FetchAttribute ? nd.Attributes[xPathNode.FetchAttrName] : nd);
                }
            }

            return freshList;
        }


        private static NewXmlNodeList GetAllNodes(XmlNode xNode, XPathNode xPathNode)
        {
            NewXmlNodeList foundNodes = new NewXmlNodeList();
            XmlNode childNode = xNode.FirstChild;
            while (childNode != null)
            {
                if (MatchNode(childNode, xPathNode))
                {
                    foundNodes.Add(xPathNode.FetchAttribute ? childNode.Attributes[xPathNode.FetchAttrName] : childNode);
                }
                childNode = childNode.NextSibling;
            }

            return foundNodes;
        }

        /// <summary>
        /// Names and values are compared with ==, so matching is exact and case-sensitive. With a
        /// filter, the element must carry the attribute and, if a value was given, that same value;
        /// when an attribute is fetched, it must be present too.
        /// </summary>
        private static bool MatchNode(XmlNode node, XPathNode xPathNode)
        {
            bool matched = false;

            // Without a filter, only the element name counts.
            if (xPathNode.AttrName == null)
            {
                if (node.Name == xPathNode.NodeName)
                    matched = true;
            }

            // else Check if the Node name, Attribute Name and Attribute Value match or not.
            else if (node.Name == xPathNode.NodeName && node.Attributes != null && node.Attributes[xPathNode.AttrName] != null
                && (!xPathNode.FetchAttribute || node.Attributes[xPathNode.FetchAttrName] != null))
            {
                if (node.Attributes[xPathNode.AttrName].Value != null)
                {
                    // if we don't have Attribute Value to match but just the attribute name, we return the node itself
                    if (xPathNode.AttrValue != null)
                    {
                        if (node.Attributes[xPathNode.AttrName].Value == xPathNode.AttrValue)
                            matched = true;
                    }
                    else
                        matched = true;
                }
            }

            return matched;
        }

        private static List<XPathNode> ParseXPath(string xPath)
        {
            List<XPathNode> nodes = new List<XPathNode>();

            // A path without '/' gives one token, so SelectNodes then takes the single-segment
            // branch. A leading '/' is dropped, so an absolute path finds what the relative one does.
            string[] tokens = xPath.TrimStart('/').Split('/');

            XPathNode node = null;
            // Loop thru the tokens and convert them into XPathNode objects
            foreach (var t in tokens)
            {
                var nodeName = t;
                string attrName = null;
                string attrValue = null;
                bool addToNodeList = true;

                // Only the first bracket is read, so "item[@id='3']" gives name item, attr id,
                // value 3; a value containing '=' or ']' is cut, and a bracket without '=' matches
                // any value of the attribute.
                if (t.Contains("["))
                {
                    // Node with Atrribute Value
                    var tks = t.Split(new char[] { '[' }, StringSplitOptions.RemoveEmptyEntries);
                    var attrTuple = tks[1].Trim(new char[] { '[', ']' });
                    nodeName = tks[0];

                    // Empty entries are removed, so "@id=" yields no value and matches any id.
                    var at = attrTuple.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    attrName = at[0].TrimStart(new char[] { '@' });
                    attrValue = at.Length > 1 ? at[1].Trim(new char[] { '\'' }) : null;
                }
                else if (t.StartsWith("@") && nodes.Count > 0)
                {
                    // Node with attribute
                    var currNode = nodes[nodes.Count - 1];
                    // A previous segment without a filter is now matched by that attribute as well
                    // as by its name; a filter it has stays.
                    currNode.FetchAttrName = t.TrimStart(new char[] { '@' });
                    currNode.AttrName = currNode.AttrName ?? currNode.FetchAttrName;
                    currNode.FetchAttribute = true;
                    addToNodeList = false;
                }

                if (addToNodeList)
                {
                    // An @ token that comes first has no earlier node to attach to, so it is added
                    // as a node whose name still starts with @, which no element name matches.
                    node = new XPathNode(nodeName, attrName, attrValue);
                    nodes.Add(node);
                }

            }

            return nodes;
        }

        /// <summary>
        /// One parsed path segment: the element name, an optional attribute filter, and, after a
        /// following @ segment, the attribute to return instead of the element.
        /// </summary>
        private class XPathNode
        {
            public string NodeName { get; private set; }

            public string AttrName { get; set; }

            public string AttrValue { get; set; }

            public bool FetchAttribute { get; set; }

            public string FetchAttrName { get; set; }

            public XPathNode(string name, string attrName, string attrVal, bool fetchAttr = false)
            {
                NodeName = name;
                AttrName = attrName;
                AttrValue = attrVal;
                FetchAttribute = fetchAttr;
            }
        }
    }
 }

namespace System.Threading
{
    public static class EventWaitHandleExtension
    {
        public static void Close(this EventWaitHandle handle)
        {
            // A null handle is ignored instead of throwing.
            if(handle!=null)
                handle.Dispose();
        }
    }

    public static class ThreadExtension
    {
        public static void SetCurrentCulture(this Thread thread, CultureInfo info)
        {
            thread.CurrentCulture = info;
        }
        public static CultureInfo GetCurrentCulture(this Thread thread)
        {
            return thread.CurrentCulture;
        }
    }


}

namespace System.Net
{
    public static class HttpWebRequestExtension
    {
        private const string IndexGateway = "/IndexGateway";
        private const string Galaxy = "Galaxy";
        private const string QueryTimeoutInMs = "QueryTimeoutInMs";
        /// <summary>
        /// Zero until the first GetResponse; it is shared by all requests in the process and, once
        /// positive, is never read from the registry again.
        /// </summary>
        private static int timeoutMs;

        public static void SetContentLength(this HttpWebRequest req, int length)
        {
            req.ContentLength = length;
        }

        public static void SetTimeOut(this HttpWebRequest req, int timeout)
        {
            req.Timeout = timeout;
        }


        /// <summary>
        /// Blocks on the async call, so a failure surfaces wrapped in AggregateException.
        /// </summary>
        public static Stream GetRequestStream(this HttpWebRequest req)
        {
            Task<Stream> result = req.GetRequestStreamAsync();
            result.Wait();
            return result.Result;
        }

        public static WebResponse GetResponse(this HttpWebRequest req)
        {
            // The first call sets 600000 ms, ten minutes, and then replaces it with a
            // QueryTimeoutInMs value parsed from the IndexGateway key under the current focus. If
            // the key or value is missing or is not a number, ten minutes stays. If getFocus
            // throws, the exception leaves this call, and later calls keep ten minutes.
            if (timeoutMs <= 0)
            {
                timeoutMs = 600000;
                string focus = CvFocus.getFocus();
                string registryPath = $"{Galaxy}/{focus}"+IndexGateway;
                using (CvRegistryKey subKey = CvRegistry.OpenKey(registryPath))
                {
                    if (subKey != null)
                    {
                        string val = subKey.GetValue(QueryTimeoutInMs, null);
                        if (int.TryParse(val, out int parsed))
                        {
                            timeoutMs = parsed;
                        }
                    }
                }
            }
            using CancellationTokenSource cts = new CancellationTokenSource();
            cts.CancelAfter(TimeSpan.FromMilliseconds(timeoutMs));
            Task<WebResponse> result = req.GetResponseAsync();
            // When the timeout passes, Wait throws OperationCanceledException; the request task
            // itself is not cancelled by this.
            result.Wait(cts.Token);

            return result.Result;
        }
    }

    public static class HttpWebResponseExtension
    {
        public static void Close(this HttpWebResponse response)
        {
            response.Dispose();
        }
    }

    /// <summary>
    /// Only the members used elsewhere are present; each request is made by GetWebRequest.
    /// </summary>
    public class WebClient: IDisposable
    {
        /// <summary>
        /// Used only by DownloadString to decode the response; null means UTF-8.
        /// </summary>
        public System.Text.Encoding Encoding
        {
            get;set;
        }
        public WebHeaderCollection Headers
        {
            get;set;
        } = new WebHeaderCollection();

        public void Dispose()
        {
            // Each request is closed when it is done; nothing is held between calls.
        }

        /// <summary>
        /// Sends a GET with no body through UploadData and decodes the returned bytes.
        /// </summary>
        public string DownloadString(string address)
        {
            return (Encoding ?? System.Text.Encoding.UTF8).GetString(UploadData(address, "GET", null));
        }

        /// <summary>
        /// Virtual, so a subclass can alter the request before UploadData sets the method and
        /// headers.
        /// </summary>
        protected virtual WebRequest GetWebRequest(Uri address)
        {
            return WebRequest.Create(address);
        }

        public byte[] UploadValues(string address, string method, Collections.Specialized.NameValueCollection data)
        {
            // Each name and value is URL-encoded and joined with &, so a="x y" and b="1&2" give
            // "a=x+y&b=1%262". The content type is stored in Headers and stays for later requests
            // from this client.
            string form = string.Join("&", data.AllKeys.Select(name => WebUtility.UrlEncode(name) + "=" + WebUtility.UrlEncode(data[name])));
            Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            return UploadData(address, method, System.Text.Encoding.ASCII.GetBytes(form));
        }

        /// <summary>
        /// Headers are copied onto each new request, and a null body sends none. The whole response
        /// is read into memory before the response is closed.
        /// </summary>
        public byte[] UploadData(string address, string method, byte[] data)
        {
            WebRequest request = GetWebRequest(new Uri(address));
            request.Method = method;
            foreach (string name in Headers)
                request.Headers[name] = Headers[name];
            if (data != null)
                using (Stream stream = request.GetRequestStream())
                    stream.Write(data, 0, data.Length);
            using (WebResponse response = request.GetResponse())
            using (MemoryStream body = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(body);
                return body.ToArray();
            }
        }
    }

    public static class WebHeaderCollectionExtension
    {
        public static void Add(this WebHeaderCollection header, Collections.Specialized.NameValueCollection c)
        {
            // A name with several values is added once, with the values joined by commas as the
            // NameValueCollection indexer returns them.
            foreach (string name in c)
                header.Add(name, c[name]);
        }
    }



    public static class WebRequestExtension
    {
        public static void SetTimeOut(this WebRequest req, int timeout)
        {
            req.Timeout = timeout;
        }
    }

}

namespace System.IO
{
    /// <summary>
    /// Close on streams, readers, writers, responses and registry keys maps to Dispose, so code
    /// written with Close still releases the object.
    /// </summary>
    public static class StreamExtension
    {
        public static void Close(this Stream stream)
        {
            stream.Dispose();
        }
    }

    public static class StreamReaderExtension
    {
        public static void Close(this StreamReader sr)
        {
            if (sr != null)
            {
                sr.Dispose();
            }
        }
    }

    public static class StreamWriterExtension
    {
        public static void Close(this StreamWriter sw)
        {
            if (sw != null)
            {
                sw.Dispose();
            }
        }
    }

}

namespace System.ComponentModel
{
    public static class TypeConverterExtension
    {
        public static bool IsValid(this TypeConverter converter, object value)
        {
            return converter.IsValid(value);
        }
    }

}

namespace Microsoft.Win32
{
    public static class RegistryKeyExtension
    {
        public static void Close(this RegistryKey regKey)
        {
            regKey.Dispose();
        }
    }
}
