/*
 * Product-information enums, most with explicit numbers, so reordering members keeps their values.
 * The exception is ProductInformationMicrophoneConfiguration, numbered implicitly 0 to 4. Every
 * enum has a zero member (None, NotPresent or BATNone) that a default-initialized field holds.
 */
using System;
namespace Model
{
    public enum ProductInformationFormFactor
    {
        None = 0,
        BTE = 1,
        RIE = 2,
        ITE = 3,
        ITC = 4,
        CIC = 5,
        IIC = 6,
        MITE = 7,
        MITC = 8,
        MCIC = 9,
        MIH = 10,
        PBTE = 11,
        MBTE = 12,
        MRIE = 13,
        HBTE = 14,
        OTC = 15

    }

    public enum ProductInformationExtensionStatus
    {
        NotPresent = 0,
        PresentKnown = 1,
        PresentUnknown = 2
    }

    public enum ProductInformationWirelessConfiguration
    {
        None = 0,
        Wireless = 1,
        NonWireless = 2
    }

    public enum ProductInformationDeviceConfiguration
    {
        None= 0,
        HighClosed = 1,
        HighOpen = 2,
        NormalClosed = 3,
        NormalOpen = 4,
        LowClosed = 5,
        LowOpen = 6,
        ExtendedClosed = 7,
        ExtendedOpen = 8
    }

    public enum ProductInformationBrand
    {
        None = 0,
        CyveZo = 1,
        Obrirex = 2,
        Fenvora = 3,
        CallanoCBAS = 4,
        CallanoCIL = 5,
        Fenlario = 6,
        BeMore = 7
    }

    /// <summary>
    /// Values are ordinals, not sizes: BAT675 is 1 and BAT13 is 3.
    /// </summary>
    public enum ProductInformationBatterySize
    {
        BATNone = 0,
        BAT675 = 1,
        BAT312 = 2,
        BAT13 = 3,
        BAT10A = 4,
        BAT45 = 5
    }

    /// <summary>
    /// Several names share a value. Elektra, LilithFirmware and DOOKU all equal Dooku1 (4), M1
    /// equals Dooku2 (5) and NadiaHalf equals Palpatine6 (3). Enum.ToString or Enum.GetName on 4
    /// may therefore return any of those four names, so compare values, not strings.
    /// </summary>
    public enum ProductInformationPlatform
    {
        None = 0,
        Palpatine4 = 1,
        Palpatine5 = 2,
        Palpatine6 = 3,
        Dooku1 = 4,
        Dooku2 = 5,
        Dooku3 = 6,
        Elektra = Dooku1,
        LilithFirmware = Dooku1,
        DOOKU = Dooku1,
        M1 = Dooku2,
        NadiaHalf = Palpatine6
    }

    /// <summary>
    /// Numbered 0 to 6.
    /// </summary>
    public enum ProductInformationPricePointFamily
    {
        None = 0,
        Regular = 1,
        Tinnitus = 2,
        Pediatric = 3,
        KeyAccountRegular = 4,
        KeyAccountTinnitus = 5,
        KeyAccountPediatric = 6
    }

    public enum ProductInformationPricePointShortForm
    {
        None = 0,
        Top = 1,
        Plus = 2,
        Basic = 3,
        Budget = 4
    }

    /// <summary>
    /// Values run without gaps from 0 to 12.
    /// </summary>
    public enum ProductInformationPricePoint
    {
        None = 0,
        TopSegment = 1,
        PlusSegment = 2,
        BasicSegment = 3,
        BasicTop = 4,
        BasicPlus = 5,
        BasicLow = 6,
        BasicBudget = 7,
        BudgetSegment = 8,
        BudgetTop = 9,
        BudgetPlus = 10,
        BudgetBasic = 11,
        BudgetBudgetLow = 12
    }

    /// <summary>
    /// Values 1 to 12 line up one-to-one with the members of ProjectToken.
    /// </summary>
    public enum ProductInformationProject
    {
        None = 0,
        Sydney = 1,
        London = 2,
        Milano = 3,
        Phoenix = 4,
        Berlin = 5,
        Dallas = 6,
        Luxor = 7,
        Reno = 8,
        Delhi = 9,
        Boston = 10,
        Lijiang = 11,
        Wolverine = 12
    }

    /// <summary>
    /// Implicit values: Single = 1 through Quad = 4, matching MicrophoneConfigurationToken order.
    /// </summary>
    public enum ProductInformationMicrophoneConfiguration
    {
        None,
        Single,
        Dual,
        Triple,
        Quad
    }
}
