/*
 * Helpers for reading and writing the text at an XPath under a node. GetValue and GetInt read the
 * text, and SetValue writes it, creating missing elements through CreatePath when asked. Paths for
 * creation must be plain element names joined by '/'.
 */
using System.Xml;

using ObdaLin.Library.DP.Pdf.Tools;

namespace ObdaLin.Library.DP.Connect.ArchiveSync.Xml
{
    public class XTools
    {
        public static XmlNode CreatePath(XmlDocument doc, XmlNode root, string xPath)
        {
            string[] nodes = xPath.Split('/');
            for(int c = 0; c < nodes.Length; c++)
            {
                // Each segment is both the XPath step looked up and the name of the element
                // created. For "SourceInformation/Connect/Page_Id", each missing level is added
                // under the previous one and the Page_Id node is returned.
                XmlNode childNode = root.SelectSingleNode(nodes[c]);
                if (childNode == null)
                {
                    childNode = doc.CreateNode(XmlNodeType.Element, nodes[c], "");
                    root.AppendChild(childNode);
                }
                root = childNode;
            }

            return root;
        }

        public static void SetValue(XmlNode root, string xPath, int? value, bool createPath = true)
        {
            string str = null;
            if (value != null)
            {
                // A null value becomes null text, which the string overload writes as an empty
                // element.
                str = value.ToString();
            }
            XTools.SetValue(root, xPath, str, createPath);
        }

        public static void SetValue(XmlNode root, string xPath, string value, bool createPath = true)
        {
            XmlNode childNode = root.SelectSingleNode(xPath);

            // With createPath false, a missing node stays missing and nothing is written.
            if (childNode == null && createPath)
            {
                childNode = CreatePath(root.OwnerDocument, root, xPath);
            }

            if (childNode != null)
            {
                // A null or empty value empties the element and removes its children, so it
                // serializes as <Name />; the node must be an element.
                if(string.IsNullOrEmpty(value))
                {
                    (childNode as XmlElement).IsEmpty = true;
                }
                else
                {
                    childNode.InnerText = value;
                }
            }
        }

        public static int? GetInt(XmlNode root, string xPath, XmlNamespaceManager ns = null)
        {
            string s = GetValue(root, xPath, ns);
            if (!string.IsNullOrEmpty(s))
            {
                int val;
                // Non-numeric text such as "12a" gives null instead of throwing.
                if (int.TryParse(s, out val))
                {
                    return val;
                }
            }

            return null;
        }

        public static string GetValue(XmlNode root, string xPath, XmlNamespaceManager ns = null)
        {
            XmlNode node = root.SelectSingleNode(xPath, ns);
            // Empty text is reported as null, the same as a missing node.
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
            {
                return node.InnerText;
            }

            return null;
        }
    }
}
