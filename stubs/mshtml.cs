/*
 * Stand-in for mshtml, the COM interop of Internet Explorer's MSHTML engine, which can't be had off
 * Windows. It holds only the members that DllPagesJaunesPro and DllPageWebProcess use; the HTML
 * parsing is handed on to HtmlAgilityPack. A caller makes a document from HTML text and its URL:
 * new mshtml.HTMLDocument(html, url). As in MSHTML, tag names are in upper case, children holds the
 * child elements only (never null), and innerText and getAttribute give text with entities decoded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;

namespace mshtml
{
    public interface IHTMLElementCollection : IEnumerable
    {
        int length { get; }
    }

    public interface IHTMLElement
    {
        object children { get; }
        string className { get; }
        string tagName { get; }
        string innerText { get; }
        string innerHTML { get; }
        string outerHTML { get; }
        string id { get; }
        object getAttribute(string strAttributeName, int lFlags);
    }

    public class HTMLDocument
    {
        private readonly HtmlDocument document = new HtmlDocument();

        public HTMLDocument(string html, string url)
        {
            document.LoadHtml(html);
            this.url = url;
            domain = new Uri(url).Host;
        }

        public string url { get; private set; }

        public string domain { get; private set; }

        public IHTMLElementCollection getElementsByTagName(string v)
        {
            return new HTMLElementCollection(document.DocumentNode.Descendants(v.ToLowerInvariant()));
        }

        public IHTMLElement getElementById(string v)
        {
            HtmlNode node = document.GetElementbyId(v);
            return node == null ? null : new HTMLElement(node);
        }
    }

    class HTMLElement : IHTMLElement
    {
        private readonly HtmlNode node;

        public HTMLElement(HtmlNode node)
        {
            this.node = node;
        }

        public object children
        {
            get { return new HTMLElementCollection(node.ChildNodes.Where(n => n.NodeType == HtmlNodeType.Element)); }
        }

        public string className { get { return node.GetAttributeValue("class", ""); } }

        public string tagName { get { return node.Name.ToUpperInvariant(); } }

        public string innerText { get { return HtmlEntity.DeEntitize(node.InnerText); } }

        public string innerHTML { get { return node.InnerHtml; } }

        public string outerHTML { get { return node.OuterHtml; } }

        public string id { get { return node.Id; } }

        public object getAttribute(string strAttributeName, int lFlags)
        {
            HtmlAttribute attribute = node.Attributes[strAttributeName];
            return attribute == null ? null : attribute.DeEntitizeValue;
        }
    }

    class HTMLElementCollection : IHTMLElementCollection
    {
        private readonly List<IHTMLElement> elements;

        public HTMLElementCollection(IEnumerable<HtmlNode> nodes)
        {
            elements = nodes.Select(n => (IHTMLElement)new HTMLElement(n)).ToList();
        }

        public int length { get { return elements.Count; } }

        public IEnumerator GetEnumerator()
        {
            return elements.GetEnumerator();
        }
    }
}
