/*
 * A Dictionary that XmlSerializer can read and write. Each entry is an item element holding a key
 * element and a value element, whose contents are handled by XmlSerializers for the key and value
 * types. ReadXml adds entries to whatever the map already holds. WriteXml emits only the items and
 * leaves the wrapping element to the caller.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Elemental_Warlords.Tools
{
    public class XmlMap<TKey, TValue>
        : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public System.Xml.Schema.XmlSchema GetSchema() { return (null); }

        public void ReadXml(System.Xml.XmlReader _Reader)
        {
            // An empty wrapper element holds no items, so it is consumed and the map is left
            // unchanged.
            if (_Reader.IsEmptyElement)
            {
                _Reader.Read();
                return;
            }

            _Reader.Read();

            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // The loop runs until the wrapper's end tag. MoveToContent after each item skips
            // whitespace, so this check sees either the next item or that end tag.
            while (_Reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                _Reader.ReadStartElement("item");

                _Reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(_Reader);
                _Reader.ReadEndElement();

                _Reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(_Reader);
                _Reader.ReadEndElement();

                // A key read twice makes Add throw.
                this.Add(key, value);

                _Reader.ReadEndElement();
                _Reader.MoveToContent();
            }

            _Reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter _Writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            foreach (TKey key in this.Keys)
            {
                _Writer.WriteStartElement("item");

                _Writer.WriteStartElement("key");
                keySerializer.Serialize(_Writer, key);
                _Writer.WriteEndElement();

                _Writer.WriteStartElement("value");
                valueSerializer.Serialize(_Writer, this[key]);
                _Writer.WriteEndElement();

                _Writer.WriteEndElement();
            }
        }
    }
}
