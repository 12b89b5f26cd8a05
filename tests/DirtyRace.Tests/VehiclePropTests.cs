/*
 * Checks a typed key–value store of vehicle properties. It covers a round trip through the store's
 * serialized form, setting declared keys from a text block, and reading colours from hex strings.
 */
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

public class VehiclePropTests
{
    [Fact]
    public void PropertiesSurviveSerializeAndDeserialize()
    {
        var prop = new VProp();
        prop.SetString("name", "Wanja");
        prop.SetString("notes", new string('x', 300));
        prop.SetInt("gear", 3);
        prop.SetFloat("wear", 0.25f);
        prop.SetBool("installed", true);
        prop.SetColor("paint", new Color(1f, 0f, 0f, 1f));
        prop.SetVector3("offset", new Vector3(1f, 2f, 3f));

        var copy = new VProp();
        Assert.True(copy.Deserialize(prop.Serialize()));

        Assert.Equal("Wanja", copy.GetString("name"));
        Assert.Equal(300, copy.GetString("notes").Length);
        Assert.Equal(3, copy.GetInt("gear"));
        Assert.Equal(0.25f, copy.GetFloat("wear"));
        Assert.True(copy.GetBool("installed"));
        Assert.Equal(Color.red, copy.GetColor("paint"));
        Assert.Equal(new Vector3(1f, 2f, 3f), copy.GetVector3("offset"));
        // A key that was never set reports the Invalid type.
        Assert.Equal(BinaryTypes.Invalid, copy.GetTypeOfProp("missing"));
    }

    [Fact]
    public void CustomDataSetsKnownPropertiesByTheirType()
    {
        var prop = new VProp();
        prop.SetInt("flags", 0);
        prop.SetInt("mask", 0);
        prop.SetFloat("ratio", 0f);
        prop.SetColor("paint", Color.white);

        // Lines starting with // are skipped and spaces around = are allowed. 0x reads hex and 0b
        // reads binary, so 0x1F gives 31 and 0b101 gives 5. The six-digit 0x00FF00 gives full
        // green.
        Assert.True(prop.SetCustomData("// comment\nflags = 0x1F\nmask=0b101\nratio=2.5\npaint=0x00FF00\n"));
        Assert.Equal(31, prop.GetInt("flags"));
        Assert.Equal(5, prop.GetInt("mask"));
        Assert.Equal(2.5f, prop.GetFloat("ratio"));
        Assert.Equal(Color.green, prop.GetColor("paint"));

        // An undeclared key, or a line without =, makes the call return false.
        Assert.False(prop.SetCustomData("unknown=1"));
        Assert.False(prop.SetCustomData("flags"));
    }

    [Fact]
    public void ColorsParseWithAndWithoutAlpha()
    {
        // Eight digits read alpha first, then RGB, so 00FF0000 gives alpha 0 and red 1. Six digits
        // give an opaque colour, and a word that isn't hex gives white.
        Assert.Equal(new Color(1f, 0f, 0f, 0f), VProp.GetColorFromString("0x00FF0000"));
        Assert.Equal(Color.blue, VProp.GetColorFromString("0x0000FF"));
        Assert.Equal(Color.white, VProp.GetColorFromString("red"));
    }

    [Fact]
    public void AStringOfFewLettersButManyBytesSurvivesSerializeAndDeserialize()
    {
        var prop = new VProp();
        // Each of these characters takes two bytes in UTF-8, so the byte count is twice the
        // character count. The int stored after it shows the following values still read
        // correctly.
        prop.SetString("notes", new string('\u00e4', 200));
        prop.SetInt("gear", 3);

        var copy = new VProp();
        Assert.True(copy.Deserialize(prop.Serialize()));
        Assert.Equal(new string('\u00e4', 200), copy.GetString("notes"));
        Assert.Equal(3, copy.GetInt("gear"));
    }
}
