/*
 * Parses HTML from a stream or a string with HtmlAgilityPack and answers lookups by element id, by
 * tag, or by tag plus name attribute, returning either an attribute value or inner text. A missing
 * attribute comes back as "NotFound", and the name-based lookups return an empty string when no
 * element matches. Empty input leaves the document unloaded.
 */
using HtmlAgilityPack;
using System.IO;

namespace ZALNOZA.SOLVEREL.Inventory.Web
{
    public class HtmlBrowser
    {
        private HtmlDocument mainDoc;
        /// <summary>
        /// Passed as the default to GetAttributeValue, so a missing attribute yields this text
        /// instead of null.
        /// </summary>
        private const string NOT_FOUND = "NotFound";

        public HtmlBrowser(Stream stream)
        {
            // Length is read, so the stream must support seeking.
            if (stream.Length > 0)
            {
                mainDoc = new HtmlDocument();
                mainDoc.Load(stream);
            }
        }

        public HtmlBrowser(string html)
        {
            if (html.Length > 0)
            {
                mainDoc = new HtmlDocument();
                mainDoc.LoadHtml(html);
            }
        }

        public string GetAttributeById(string id, string attribute)
        {
            return mainDoc.GetElementbyId(id).GetAttributeValue(attribute, NOT_FOUND);
        }

        public string GetElementAttributeByName(string tag, string name, string attribute)
        {
            // SelectNodes returns null when nothing matches, so a page without that tag gives an
            // empty string.
            var nodes = mainDoc.DocumentNode.SelectNodes(string.Format("//{0}", tag));
            if (nodes?.Count > 0)
            {
                // The first element in document order whose name matches wins. With two <input
                // name="token"> elements, only the first one's value is returned.
                foreach (HtmlNode n in nodes)
                {
                    if (n.GetAttributeValue("name", NOT_FOUND).Equals(name))
                    {
                        return n.GetAttributeValue(attribute, NOT_FOUND);
                    }
                }
            }

            return string.Empty;
        }

        public string GetSingleAttributeByTag(string tag, string attribute)
        {
            // The //tag query with SelectSingleNode picks the first element of that tag anywhere
            // in the document.
            return mainDoc.DocumentNode.SelectSingleNode(string.Format("//{0}", tag)).GetAttributeValue(attribute, NOT_FOUND);
        }

        public string GetInnerTextById(string id)
        {
            return mainDoc.GetElementbyId(id).InnerText;
        }

        public string GetTagInnerTextByName(string tag, string name)
        {
            var nodes = mainDoc.DocumentNode.SelectNodes(string.Format("//{0}", tag));
            if (nodes?.Count > 0)
            {
                foreach (HtmlNode n in nodes)
                {
                    // Name comparison is exact and case-sensitive, unlike tag matching.
                    if (n.GetAttributeValue("name", NOT_FOUND).Equals(name))
                    {
                        return n.InnerText;
                    }
                }
            }

            return string.Empty;
        }

        internal string GetSingleTagInnerText(string tag)
        {
            return mainDoc.DocumentNode.SelectSingleNode(string.Format("//{0}", tag)).InnerText;
        }
    }
}
