/*
 * Checks that XmlMap round-trips through XmlSerializer: the items written are read back, and an
 * empty element gives an empty map.
 */
using System.IO;
using System.Xml.Serialization;
using Elemental_Warlords.Tools;
using Xunit;

public class XmlMapTests
{
    // A map written by XmlSerializer reads back with the same items.
    [Fact]
    public void MapReadsBackTheItemsItWrote()
    {
        XmlMap<string, int> map = new XmlMap<string, int>();
        map.Add("Vine", 3);
        map.Add("Licu", 7);
        XmlSerializer serializer = new XmlSerializer(typeof(XmlMap<string, int>));
        StringWriter writer = new StringWriter();
        serializer.Serialize(writer, map);

        XmlMap<string, int> back = (XmlMap<string, int>)serializer.Deserialize(new StringReader(writer.ToString()));

        Assert.Equal(2, back.Count);
        Assert.Equal(3, back["Vine"]);
        Assert.Equal(7, back["Licu"]);
    }

    [Fact]
    public void EmptyElementReadsAsEmptyMap()
    {
        XmlSerializer serializer = new XmlSerializer(typeof(XmlMap<int, string>));

        // XmlMapOfInt32String is XmlSerializer's default root name for XmlMap<int, string>; the
        // self-closing element holds no items.
        XmlMap<int, string> back = (XmlMap<int, string>)serializer.Deserialize(new StringReader("<XmlMapOfInt32String />"));

        Assert.Empty(back);
    }
}
