using System;
using System.IO;
using System.Xml;

namespace Tools
{
    public class XmlReparator
    {
        /** Full-text sources for some fields are transmitted as-is in XML nodes, e.g.

        <AttributedSupplierName>Sample Supplier <G000001></AttributedSupplierName>

        despite the fact that this format is invalid (unsurprisingly).  This function repairs such files by escaping
        the node content:

        <AttributedSupplierName>Sample Supplier &lt;G000001&gt;</AttributedSupplierName>
        */
        public static bool Repair(string path)
        {
            string xml = File.ReadAllText(path);
            xml = formatNode(xml, "AttributedSupplierName");

            // if the repaired content is still not a valid XML we won't do anything
            try {
                XmlDocument document = new XmlDocument();
                document.LoadXml(xml);
            } catch {
                return false;
            }
            File.WriteAllText(path, xml);
            return true;
        }

        public static string formatNode(string xml, string nodeName)
        {
            int pos = 0;
            string opening_tag = "<" + nodeName + ">";
            string closing_tag = "</" + nodeName + ">";

            // walk through every occurrence of the node
            while (true) {
                // Searching restarts after the previous closing tag, so each escaped node is
                // visited once and its escaped content is never escaped a second time.
                pos = xml.IndexOf(opening_tag, pos);
                if (pos == -1) break;
                int content_start = pos + opening_tag.Length;

                int content_end = xml.IndexOf(closing_tag, content_start);
                // An opening tag with no closing tag ends the walk; the rest of the text is
                // returned unchanged.
                if (content_end == -1) break;
                pos = content_end + closing_tag.Length;

                string content = xml.Substring(content_start, content_end - content_start);

                // content viable for reparation
                if (!string.IsNullOrEmpty(content) && !IsValidContent(content))
                {
                    string replacement = "";

                    replacement = XmlEscape(content);

                    // Trailing whitespace of the content is dropped along with the escaping, so
                    // the node can come out shorter than before.
                    replacement = replacement.TrimEnd();
                    xml = xml.Substring(0, content_start) + replacement + xml.Substring(content_end);
                    // Moves pos by the length change so it still points just past the closing tag,
                    // e.g. content "A <G1>" (6 chars) becomes "A &lt;G1&gt;" (12 chars), so pos
                    // moves by 6.
                    pos = pos + replacement.Length - content.Length;
                }
            }

            return xml;
        }

        private static bool IsValidContent(string content)
        {
            try {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml("<root>" + content + "</root>");
                return true;
            } catch (XmlException) {
                return false;
            }
        }

        /// <summary>
        /// Lets XmlDocument escape the text: setting InnerText and reading InnerXml turns '&lt;',
        /// '&gt;' and '&amp;' into entities.
        /// </summary>
        protected static string XmlEscape(string unescaped)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement node = doc.CreateElement("root");
            node.InnerText = unescaped;
            return node.InnerXml;
        }
    }
}
