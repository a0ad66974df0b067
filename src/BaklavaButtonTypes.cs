using TMPro;
using UnityEngine;

///enum to return light button type
public enum BaklavaButtonType
{
    /// <summary>
    /// None is the first value, so a default-initialized field holds None.
    /// </summary>
    None,
    BigGreen,
    BigShortGreen,
    RegularGreen,
    LongGreen,
    LongBlue,
    RegularRed,
}

///enum to return button font type
public enum BaklavaFontType
{
    None, 
    WhiteFontBlackOutline,
    WhiteFontGreenOutline,
    DarkFont,
}

///enum to retrun icon type that can be added on the button
public enum BaklavaButtonIconType
{
    None,
    HardCurrency,
    SoftCurrency,
}
