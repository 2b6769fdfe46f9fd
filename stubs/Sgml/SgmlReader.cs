// Stand-in for Sgml.SgmlReader (the SgmlReader library is not served by NuGet).
// It reads an HTML page from InputStream with HtmlAgilityPack, writes it out as well-formed
// XML and hands that XML on through the XmlReader members that XmlDocument.Load calls.
using System.IO;
using System.Xml;
using HtmlAgilityPack;

namespace Sgml
{
    public class SgmlReader : XmlReader
    {
        private XmlReader _reader;

        /// <summary>Document type of the input; only "HTML" is read.</summary>
        public string DocType { get; set; }

        /// <summary>The HTML text to read.</summary>
        public TextReader InputStream { get; set; }

        private XmlReader Reader
        {
            get
            {
                if (_reader == null)
                {
                    // DocType is never read here, and the whole input is parsed as HTML by
                    // HtmlAgilityPack and converted at the first member access, unlike the
                    // SgmlReader library, which reads as it goes and uses DocType to choose the
                    // DTD.
                    var html = new HtmlDocument();
                    html.OptionOutputAsXml = true;
                    html.Load(InputStream);
                    var xml = new StringWriter();
                    html.Save(xml);
                    _reader = XmlReader.Create(new StringReader(xml.ToString()), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore });
                }
                return _reader;
            }
        }

        public override int AttributeCount { get { return Reader.AttributeCount; } }
        public override string BaseURI { get { return Reader.BaseURI; } }
        public override int Depth { get { return Reader.Depth; } }
        public override bool EOF { get { return Reader.EOF; } }
        public override bool IsEmptyElement { get { return Reader.IsEmptyElement; } }
        public override string LocalName { get { return Reader.LocalName; } }
        public override string NamespaceURI { get { return Reader.NamespaceURI; } }
        public override XmlNameTable NameTable { get { return Reader.NameTable; } }
        public override XmlNodeType NodeType { get { return Reader.NodeType; } }
        public override string Prefix { get { return Reader.Prefix; } }
        public override ReadState ReadState { get { return Reader.ReadState; } }
        public override string Value { get { return Reader.Value; } }
        public override string GetAttribute(int i) { return Reader.GetAttribute(i); }
        public override string GetAttribute(string name) { return Reader.GetAttribute(name); }
        public override string GetAttribute(string name, string namespaceURI) { return Reader.GetAttribute(name, namespaceURI); }
        public override string LookupNamespace(string prefix) { return Reader.LookupNamespace(prefix); }
        public override bool MoveToAttribute(string name) { return Reader.MoveToAttribute(name); }
        public override bool MoveToAttribute(string name, string ns) { return Reader.MoveToAttribute(name, ns); }
        public override bool MoveToElement() { return Reader.MoveToElement(); }
        public override bool MoveToFirstAttribute() { return Reader.MoveToFirstAttribute(); }
        public override bool MoveToNextAttribute() { return Reader.MoveToNextAttribute(); }
        public override bool Read() { return Reader.Read(); }
        public override bool ReadAttributeValue() { return Reader.ReadAttributeValue(); }
        public override void ResolveEntity() { Reader.ResolveEntity(); }
    }
}
