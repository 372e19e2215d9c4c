/*
 * Collects the text of a SOAP reply's "return" element while SmallXmlParser walks the XML, then
 * passes that text, or null if none was seen, to the callback when parsing ends.
 */
using System;
namespace VELNOTIX {
    public class SoapResultHandler : SmallXmlParser.IContentHandler
    {
        private string _CurrentElement;
        private string _Result;
        private System.Action<string> _Callback;
        public SoapResultHandler(System.Action<string> callback)
        {
            _Callback = callback;
        }

        public void OnStartParsing(SmallXmlParser parser)
        {
            // A handler reused for another reply starts without the last reply's result.
            _Result = null;
        }

        public void OnEndParsing(SmallXmlParser parser)
        {
            // This runs even when no return element appeared, so receivers can get null as a
            // successful result.
            if (_Callback != null)
                _Callback(_Result);
        }

        public void OnStartElement(string name, SmallXmlParser.IAttrList attrs)
        {
            _CurrentElement = name;
        }

        public void OnEndElement(string name)
        {
            
        }

        public void OnProcessingInstruction(string name, string text)
        {
            
        }

        public void OnChars(string text)
        {
            // The element name is compared without regard to case, and if several text chunks
            // arrive, the last one overwrites the earlier ones.
            if(_CurrentElement.ToLower().Equals("return"))
            {
                _Result = text;
            }
        }

        public void OnIgnorableWhitespace(string text)
        {
            
        }
    }
}
