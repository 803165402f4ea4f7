/*
 * Writes an XML document forward-only through one XmlTextWriter held in a field. Callers open it
 * with CreateXmlFile, nest elements by pairing AddParentNode with CloseParentNode, and add leaf
 * elements with AddSingleNode. They then call SaveXmlFile to end the document and CloseXmlFile to
 * release the file. Every writing method quietly does nothing while no writer is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace PriteRix;

internal class ClassXML
{
    /// <summary>
    /// Null until CreateXmlFile runs and again after CloseXmlFile; the null checks in every other
    /// method depend on this.
    /// </summary>
    private XmlTextWriter _myXmlFile;

    public ClassXML()
    {
        _myXmlFile = null;
    }

    /// <summary>
    /// Omitting the encoding gives UTF-8. The writer opens the path at once, and the XML
    /// declaration is written first so that later elements follow it.
    /// </summary>
    public void CreateXmlFile(string path, System.Text.Encoding myEncoding = null)
    {
        var useEncoding = myEncoding != null ? myEncoding : System.Text.Encoding.UTF8;

        _myXmlFile = new XmlTextWriter(path, useEncoding);
        _myXmlFile.WriteStartDocument();
    }

    public void SaveXmlFile()
    {
        if (_myXmlFile != null)
        {
            // WriteEndDocument closes any elements still open, so a missing CloseParentNode does
            // not cause an error here.
            _myXmlFile.WriteEndDocument();
        }
    }

    public void CloseXmlFile()
    {
        if (_myXmlFile != null)
        {
            _myXmlFile.Close();
            _myXmlFile = null;
        }
    }

    /// <summary>
    /// Leaves the element open so that the nodes written next become its children; each call needs
    /// a matching CloseParentNode.
    /// </summary>
    public void AddParentNode(string nodeName, List<ClassXMLAttribute> myAttrib = null)
    {
        if (_myXmlFile == null)
        {
            return;
        }

        _myXmlFile.WriteStartElement(nodeName);
        if (myAttrib != null)
        {
            for (var i = 0; i < myAttrib.Count(); i++)
            {
                _myXmlFile.WriteStartAttribute(myAttrib[i].Name);
                // A null or whitespace-only value still writes the attribute, but empty, e.g.
                // Name=""; any other value is trimmed first.
                if (!string.IsNullOrWhiteSpace(myAttrib[i].Value))
                {
                    _myXmlFile.WriteString(myAttrib[i].Value.Trim());
                }

                _myXmlFile.WriteEndAttribute();
            }
        }
    }

    public void CloseParentNode()
    {
        if (_myXmlFile == null)
        {
            return;
        }

        _myXmlFile.WriteEndElement();
    }

    public void AddSingleNode(string nodeName, string nodeValue, List<ClassXMLAttribute> myAttrib = null)
    {
        if (_myXmlFile == null)
        {
            return;
        }

        _myXmlFile.WriteStartElement(nodeName);
        if (myAttrib != null)
        {
            for (var i = 0; i < myAttrib.Count(); i++)
            {
                _myXmlFile.WriteStartAttribute(myAttrib[i].Name);
                if (!string.IsNullOrWhiteSpace(myAttrib[i].Value))
                {
                    _myXmlFile.WriteString(myAttrib[i].Value.Trim());
                }

                _myXmlFile.WriteEndAttribute();
            }
        }

        // Unlike attribute values, the text is written untrimmed; a blank value leaves the element
        // with no content.
        if (!string.IsNullOrWhiteSpace(nodeValue))
        {
            _myXmlFile.WriteString(nodeValue);
        }

        _myXmlFile.WriteEndElement();
    }
}

internal class ClassXMLAttribute
{
    private string _name;
    private string _value;

    public string Name
    {
        set => _name = value;
        get => _name;
    }

    public string Value
    {
        set => _value = value;
        get => _value;
    }


    public ClassXMLAttribute()
    {
    }

    public ClassXMLAttribute(string name, string value)
    {
        _name = name;
        _value = value;
    }
}
