//Stand-in for Sage.Messaging, the messaging host's library: the reader and iterator that a target's
//command method takes, and the host's reader over a message's XML (System.Xml.XPath).
using System.IO;
using System.Xml.XPath;

namespace Sage.Messaging
{
    public interface IMessageTypeDescriptorReader
    {
        IMessageTypeDescriptorIterator Select(string xpath);
    }

    public interface IMessageTypeDescriptorIterator
    {
        bool MoveNext();

        //"" when the current node has no such attribute.
        string GetAttribute(string name);

        string OuterXml { get; }
    }

    public class MessageTypeDescriptorReader : IMessageTypeDescriptorReader
    {
        private readonly XPathNavigator _navigator;

        public MessageTypeDescriptorReader(string xml)
        {
            _navigator = new XPathDocument(new StringReader(xml)).CreateNavigator();
        }

        public IMessageTypeDescriptorIterator Select(string xpath)
        {
            return new MessageTypeDescriptorIterator(_navigator.Select(xpath));
        }
    }

    public class MessageTypeDescriptorIterator : IMessageTypeDescriptorIterator
    {
        private readonly XPathNodeIterator _iterator;

        public MessageTypeDescriptorIterator(XPathNodeIterator iterator)
        {
            _iterator = iterator;
        }

        public bool MoveNext()
        {
            return _iterator.MoveNext();
        }

        public string GetAttribute(string name)
        {
            return _iterator.Current.GetAttribute(name, "");
        }

        public string OuterXml
        {
            get { return _iterator.Current.OuterXml; }
        }
    }
}
