/*
 * Reads a UBL XML file and copies the base64 text of its embedded attachment into the public
 * Base64 field. IsLinkedEfff checks, without loading anything, whether an XML file has a PDF
 * beside it with the same base name. Construct an instance with a path, then call Load before
 * reading Base64.
 */
using System;
using System.Xml;
using System.IO;

using ObdaLin.Library.DP.Pdf.Tools;

namespace ObdaLin.Library.DP.Connect.ArchiveSync.Xml
{
    public class XEfff
    {
        protected string path;
        protected XmlDocument xdocument;
        public string Base64;

        public static bool IsLinkedEfff(string path)
        {
            // if I'am an XML
            string ext = FSTools.GetExtention(path);
            // The extension comparison ignores case. For "inv.XML", the path with its extension
            // removed plus ".pdf" must exist.
            if (!string.IsNullOrEmpty(ext) && ext.ToUpperInvariant().CompareTo("XML") == 0)
            {
                path = FSTools.RemoveExtention(path);
                path = path + ".pdf";
                if (File.Exists(path)) return true;
            }

            return false;
        }

        public XEfff(string path)
        {
            this.path = path;
        }

        public bool Load()
        {
            xdocument = new XmlDocument();

            if (File.Exists(path))
            {
                // Unlike XPage.Load, malformed XML is not caught here, so the exception
                // propagates.
                xdocument.Load(path);
                XmlNode root = xdocument.DocumentElement;

                XmlNamespaceManager ns = new XmlNamespaceManager(xdocument.NameTable);
                ns.AddNamespace("cbc", "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2");
                ns.AddNamespace("qdt", "urn:oasis:names:specification:ubl:schema:xsd:QualifiedDatatypes-2");
                ns.AddNamespace("ccts", "urn:oasis:names:specification:ubl:schema:xsd:CoreComponentParameters-2");
                ns.AddNamespace("stat", "urn:oasis:names:specification:ubl:schema:xsd:DocumentStatusCode-1.0");
                ns.AddNamespace("cac", "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2");
                ns.AddNamespace("udt", "urn:un:unece:uncefact:data:draft:UnqualifiedDataTypesSchemaModule:2");

                // Base64 stays null when the attachment node is missing or empty, and Load still
                // returns true in that case.
                Base64 = XTools.GetValue(root, "cac:AdditionalDocumentReference/cac:Attachment/cbc:EmbeddedDocumentBinaryObject",
                                      ns);
                return true;
            }

            return false;
        }
    }
}
