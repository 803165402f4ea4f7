/*
 * Loads the XML file that accompanies a scanned page, repairs it on disk through XmlReparator when
 * it will not parse, and exposes its document id, page id and recognized text. Load must run
 * before any other instance method, because it is the only place the XmlDocument is created. When
 * no file exists, Load returns false but leaves an empty document that CreateAttachment or
 * CreateUnknow can fill. Save writes the current ids back to the same path. ComputeLetter maps the
 * attachment and processing status to a single letter.
 */
using System;
using System.IO;
using System.Xml;

using System.Globalization;
using ObdaLin.Library.DP.Pdf.Tools;
using Tools;

namespace ObdaLin.Library.DP.Connect.ArchiveSync.Xml
{
    public class XPage
    {
        /// <summary>
        /// IsLoadSuccess is set only when Load finds a root element. IsValidXml starts true and
        /// turns false after a parse failure that repair did not fix. IsRepaired marks a file
        /// rewritten by XmlReparator.
        /// </summary>
        public bool IsLoadSuccess;
        public bool IsValidXml = true;
        public bool IsRepaired;

        protected XmlDocument xdocument;
        /// <summary>
        /// Each id is null when its node is missing or its text is not an integer.
        /// </summary>
        public int? DocumentId, PageId;
        public string Ocr;

        protected string path;

        public static bool IsLinkedXml(string path)
        {
            // if I'am an XML
            string ext = FSTools.GetExtention(path);
            // The extension comparison ignores case; the file counts as linked when the path with
            // its extension removed names an existing file.
            if (!string.IsNullOrEmpty(ext) && ext.ToUpperInvariant().CompareTo("XML") == 0)
            {
                path = FSTools.RemoveExtention(path);
                if (File.Exists(path)) return true;
            }

            return false;
        }

        public XPage(string path)
        {
            this.path = path;
        }

        public void Save()
        {
            // Needs a document with a root element, from Load or one of the Create methods;
            // missing nodes are created, and null ids become empty elements.
            XmlElement docElement = xdocument.DocumentElement;

            XTools.SetValue(docElement, "SourceInformation/Connect/Document_Id", DocumentId);
            XTools.SetValue(docElement, "SourceInformation/Connect/Page_Id", PageId);

            xdocument.Save(path);
        }

        public void CreateAttachment()
        {
            // Expects the empty document left by a Load that found no file, because an XmlDocument
            // takes only one declaration and one root element.
            XmlDeclaration declaration = xdocument.CreateXmlDeclaration("1.0", "ISO-8859-15", null);
            xdocument.AppendChild(declaration);
            XmlNode docElement = xdocument.CreateNode(XmlNodeType.Element, "Document", "");
            xdocument.AppendChild(docElement);

            // Stores the path with its extension removed; ComputeLetter later reads this node and
            // returns 'Z' when it is present.
            XTools.SetValue(docElement, "AttachmentInformation/OriginalFileName", FSTools.RemoveExtention(path));
            XTools.SetValue(docElement, "AttachmentInformation/UserName", "ArchiveSync");
            XTools.SetValue(docElement, "AttachmentInformation/Date", DateTime.Now.ToString("dd/MM/yyyy - HH:mm:ss", CultureInfo.InvariantCulture));
        }

        public void CreateUnknow()
        {
            XmlDeclaration declaration = xdocument.CreateXmlDeclaration("1.0", "ISO-8859-15", null);
            xdocument.AppendChild(declaration);
            XmlNode docElement = xdocument.CreateNode(XmlNodeType.Element, "Document", "");
            xdocument.AppendChild(docElement);

            // Setting the status to UNKNOWN makes ComputeLetter return 'A'.
            XTools.SetValue(docElement, "FileVersion", "2.5");
            XTools.SetValue(docElement, "ProcessingInformation/Status", "UNKNOWN");
        }

        public bool Load()
        {
            xdocument = new XmlDocument();

            if (File.Exists(path))
            {

                XmlNode root = null;
                try
                {
                    // A parse failure is caught and marks the file invalid instead of propagating.
                    xdocument.Load(path);
                    root = xdocument.DocumentElement;
                }
                catch
                {
                    this.IsValidXml = false;
                }

                if (!this.IsValidXml)
                {
                    // Repair rewrites the file only when its escaped result parses, so a false
                    // return leaves the file unchanged and Load returns false.
                    if (XmlReparator.Repair(path))
                    {
                        try
                        {
                            xdocument.Load(path);
                            root = xdocument.DocumentElement;
                            this.IsValidXml = true;
                            this.IsRepaired = true;
                        }
                        catch
                        {
                            this.IsValidXml = false;
                        }
                    }
                }

                if (root != null)
                {
                    // Ids that are missing or not numeric stay null; Ocr is null when the text
                    // node is missing or empty.
                    DocumentId = XTools.GetInt(root, "SourceInformation/Connect/Document_Id");
                    PageId = XTools.GetInt(root, "SourceInformation/Connect/Page_Id");
                    Ocr = XTools.GetValue(root, "RecognizedText/Content");

                    IsLoadSuccess = true;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Throws when the document has no root element, because XTools.GetValue calls
        /// SelectSingleNode on it.
        /// </summary>
        public char ComputeLetter()
        {
            // by default I am an A!
            char javaLetter = 'A';

            // if I am an attachment found!
            if (!string.IsNullOrEmpty(XTools.GetValue(xdocument.DocumentElement, "AttachmentInformation/OriginalFileName")))
            {
                // attachments get the Z status
                javaLetter = 'Z';
            }
            else
            {
                // A null status or one not listed below matches no case and keeps 'A'.
                string status = XTools.GetValue(xdocument.DocumentElement, "ProcessingInformation/Status");

                switch (status)
                {
                    case "SUCCESS":
                        // by default, we change status for success
                        javaLetter = 'B';

                        // If i can find a top level "virInformation" in success = C
                        XmlNode virNode = xdocument.DocumentElement.SelectSingleNode("InvoiceInformation/VIRSInformation");
                        // 'C' needs a VIRSInformation node with at least one child; an empty node
                        // keeps 'B', and a processing type of STANDARDPLUS in any letter case
                        // turns 'C' back into 'B'.
                        if (virNode != null && virNode.ChildNodes != null && virNode.ChildNodes.Count > 0)
                        {
                            javaLetter = 'C';

                            // If this is a standard plus = B
                            string processingType = XTools.GetValue(xdocument.DocumentElement, "ProcessingInformation/ProcessingType");
                            if (!string.IsNullOrEmpty(processingType) && processingType.ToUpperInvariant().CompareTo("STANDARDPLUS") == 0)
                            {
                                javaLetter = 'B';
                            }
                        }
                        break;

                    case "FAIL":
                    case "FAILED":
                        javaLetter = 'D'; //FAIL -> D
                        break;

                    case "UNKNOWN":
                        javaLetter = 'A'; //UNKNOWN->A (INIT)
                        break;
                } //SWITCH
            }
            return javaLetter;
        }
    }
}
