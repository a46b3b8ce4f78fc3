using System;
using System.Xml.Serialization;

/// <summary>
/// The saved form of a hidden building: its type and column, with its starting recipes in the
/// property list.
/// </summary>
[Serializable]
public class HiddenBuildingData : PropertyList
{
    [XmlAttribute("type")]
    public BuildingType type;

    [XmlAttribute("x")]
    public int x;

    [XmlAttribute("z")]
    public int z;
}
