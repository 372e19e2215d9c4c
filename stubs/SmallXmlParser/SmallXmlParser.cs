// Stand-in for the small SAX-style XML parser that the engine's runtime ships (not that parser):
// it hands the parsing on to System.Xml's XmlReader and reports what it reads to a content handler.
using System.IO;
using System.Xml;

public class SmallXmlParser
{
    public interface IContentHandler
    {
        void OnStartParsing(SmallXmlParser parser);
        void OnEndParsing(SmallXmlParser parser);
        void OnStartElement(string name, IAttrList attrs);
        void OnEndElement(string name);
        void OnProcessingInstruction(string name, string text);
        void OnChars(string text);
        void OnIgnorableWhitespace(string text);
    }

    // No caller reads attributes, so the list carries none.
    public interface IAttrList
    {
    }

    private class AttrList : IAttrList
    {
    }

    // Element names come as written, prefix included. Malformed XML throws an XmlException.
    public void Parse(TextReader input, IContentHandler handler)
    {
        handler.OnStartParsing(this);
        using (XmlReader reader = XmlReader.Create(input, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        handler.OnStartElement(reader.Name, new AttrList());
                        if (reader.IsEmptyElement)
                            handler.OnEndElement(reader.Name);
                        break;
                    case XmlNodeType.EndElement:
                        handler.OnEndElement(reader.Name);
                        break;
                    case XmlNodeType.Text:
                    case XmlNodeType.CDATA:
                        handler.OnChars(reader.Value);
                        break;
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.SignificantWhitespace:
                        handler.OnIgnorableWhitespace(reader.Value);
                        break;
                    case XmlNodeType.ProcessingInstruction:
                        handler.OnProcessingInstruction(reader.Name, reader.Value);
                        break;
                }
            }
        }
        handler.OnEndParsing(this);
    }
}
