/*
 * Four access tiers, written to XML as the uppercase names TEST, BETA, LIVE and DEPENDANT.
 */
using System.Xml.Serialization;

// Access to restricted content
public enum AccessibilityLevel {
    [XmlEnum(Name = "TEST")]
    Test,

    [XmlEnum(Name = "BETA")]
    Beta,

    [XmlEnum(Name = "LIVE")]
    Live,

    [XmlEnum(Name = "DEPENDANT")]
    Dependant,
}
