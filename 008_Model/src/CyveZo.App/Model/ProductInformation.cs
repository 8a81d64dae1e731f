/*
 * Parses a device name string once, in the constructor, into product attributes such as brand,
 * platform, price point, form factor, battery size and configuration flags, and compares instances
 * by those attributes. Parsing is a chain of private steps that share a read cursor (position) and
 * a reused StringBuilder. Each step reads its token from deviceNameString and then calls the next
 * step. A step whose token is null because the string is used up ends the chain, so later
 * properties keep their default values. Dot-separated segments are read whole, while fixed-width
 * fields inside a segment are read by length. Price-point values are derived on demand from the
 * parsed token through two static lookup tables filled by the first constructor call.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Model
{
  public class ProductInformation
  {
    /// <summary>
    /// Input being parsed; never null after construction, since a null device name is replaced by
    /// an empty string.
    /// </summary>
    private string deviceNameString ;
    /// <summary>
    /// Scratch buffer reused by every token read; each read clears it first, so its content is
    /// valid only until the next read.
    /// </summary>
    private StringBuilder tokenBuilder ;
    /// <summary>
    /// Read cursor into deviceNameString shared by all parse steps; each step starts where the
    /// previous one stopped, so the steps must run in the fixed order of the chain.
    /// </summary>
    private int position ;

    /// <summary>
    /// Shared by all instances and built on the first constructor call; several tokens map to one
    /// segment, e.g. Prp and Pls both give PlusSegment.
    /// </summary>
    static Dictionary<PricePointToken, ProductInformationPricePoint> pricePointMapping;
    /// <summary>
    /// Second-stage lookup from segment to short form, e.g. BasicTop, BasicLow and BasicSegment all
    /// give Basic.
    /// </summary>
    static Dictionary<ProductInformationPricePoint, ProductInformationPricePointShortForm> pricePointShortFormMapping;

    /// <summary>
    /// Kept as the raw token rather than the segment, because the family ranges and equality depend
    /// on the exact token.
    /// </summary>
    private PricePointToken pricePointToken;
    private ProductInformationProject project;
    private ProductInformationFormFactor formFactor;
    private ProductInformationMicrophoneConfiguration microphoneConfiguration;
    private ProductInformationWirelessConfiguration wirelessConfiguration;
    private ProductInformationExtensionStatus extensionStatus;
    /// <summary>
    /// Starts as a space so Extension reads ' ' even when parsing stops before the extension step.
    /// </summary>
    private char extension = ' ';
    private ProductInformationDeviceConfiguration deviceConfiguration;

    /// <summary>
    /// Builds the static tables before parsing so the price-point getters can look up the token; an
    /// empty or null name makes the first read return null, so nothing is set and every parsed
    /// property keeps its default.
    /// </summary>
    public ProductInformation(string deviceName)
    {
      deviceNameString = deviceName != null ? deviceName : "";
      tokenBuilder = new StringBuilder();

      InitializePricePointMapping();
      InitializePricePointShortFormMapping() ;

      Parse();
    }

    public ProductInformationBrand Brand { get; private set; }
    public ProductInformationPlatform Platform { get; private set; }
    /// <summary>
    /// Derived on each read rather than stored: token to segment, then segment to short form, while
    /// the family comes from the token's numeric range.
    /// </summary>
    public ProductInformationPricePoint PricePoint { get { return GetPricePoint(); } }
    public ProductInformationPricePointShortForm PricePointShortForm { get { return GetPricePointShortForm(); } }
    public ProductInformationPricePointFamily PricePointFamily { get { return GetPricePointFamily(); } }
    /// <summary>
    /// Depends on the key-account ranges tested in GetPricePointFamily.
    /// </summary>
    public bool IsKeyAccountPricePoint { get { return PricePointFamily == ProductInformationPricePointFamily.KeyAccountRegular || PricePointFamily == ProductInformationPricePointFamily.KeyAccountTinnitus || PricePointFamily == ProductInformationPricePointFamily.KeyAccountPediatric; } }

    public ProductInformationProject Project
    {
      get
      {
        return project ;
      }

      private set
      {
        project = value ;
      }
    }

    public ProductInformationFormFactor FormFactor
    {
      get
      {
        return formFactor ;
      }

      private set
      {
        formFactor = value ;
      }
    }

    public ProductInformationBatterySize BatterySize { get; private set; }

    public ProductInformationMicrophoneConfiguration MicrophoneConfiguration
    {
      get
      {
        return microphoneConfiguration ;
      }

      private set
      {
        microphoneConfiguration = value ;
      }
    }

    public ProductInformationWirelessConfiguration WirelessConfiguration
    {
      get
      {
        return wirelessConfiguration ;
      }

      private set
      {
        wirelessConfiguration = value ;
      }
    }

    public ProductInformationExtensionStatus ExtensionStatus
    {
      get
      {
        return extensionStatus ;
      }

      private set
      {
        extensionStatus = value ;
      }
    }

    public char Extension
    {
      get
      {
        return extension ;
      }

      private set
      {
        extension = value ;
      }
    }

    /// <summary>
    /// True only when the extension letter parsed as a defined ExtensionToken name and equals the
    /// given token's name; a letter outside the enum gives PresentUnknown and makes every
    /// ExtensionRef property false.
    /// </summary>
    private bool ExtensionRef(ExtensionToken extensionToken)
    {
      return ExtensionStatus == ProductInformationExtensionStatus.PresentKnown && Extension.ToString() == extensionToken.ToString();
    }

    public bool ExtensionRefA { get { return ExtensionRef(ExtensionToken.A); } }
    public bool ExtensionRefB { get { return ExtensionRef(ExtensionToken.B); } }
    public bool ExtensionRefC { get { return ExtensionRef(ExtensionToken.C); } }
    public bool ExtensionRefD { get { return ExtensionRef(ExtensionToken.D); } }
    public bool ExtensionRefE { get { return ExtensionRef(ExtensionToken.E); } }
    public bool ExtensionRefF { get { return ExtensionRef(ExtensionToken.F); } }
    public bool ExtensionRefG { get { return ExtensionRef(ExtensionToken.G); } }
    public bool ExtensionRefH { get { return ExtensionRef(ExtensionToken.H); } }
    public bool ExtensionRefI { get { return ExtensionRef(ExtensionToken.I); } }
    public bool ExtensionRefJ { get { return ExtensionRef(ExtensionToken.J); } }
    public bool ExtensionRefK { get { return ExtensionRef(ExtensionToken.K); } }
    public bool ExtensionRefL { get { return ExtensionRef(ExtensionToken.L); } }
    public bool ExtensionRefM { get { return ExtensionRef(ExtensionToken.M); } }
    public bool ExtensionRefN { get { return ExtensionRef(ExtensionToken.N); } }
    public bool ExtensionRefO { get { return ExtensionRef(ExtensionToken.O); } }

    /// <summary>
    /// LED support is decided by extension letter L alone.
    /// </summary>
    public bool HasLedSupport { get { return ExtensionRefL; } }

    public ProductInformationDeviceConfiguration DeviceConfiguration
    {
      get
      {
        return deviceConfiguration ;
      }

      private set
      {
        deviceConfiguration = value ;
      }
    }

    public bool HasPrivateLabel { get; private set; }

    /// <summary>
    /// Starts the chain; each step calls the next only after reading its own token, so the whole
    /// parse happens inside this one call from the constructor.
    /// </summary>
    private void Parse()
    {
      ParseBrand();
    }

    private void ParseBrand()
    {
      string token = NextToken();
      if (token != null)
      {
        // Set to None before matching so an unrecognised code still gives a defined value;
        // matching is exact and case-sensitive.
        Brand = ProductInformationBrand.None;

        if ("RS".Equals(token))
        {
          Brand = ProductInformationBrand.CyveZo;
        }
        else if ("BT".Equals(token))
        {
          Brand = ProductInformationBrand.Obrirex;
        }
        else if ("IN".Equals(token))
        {
          Brand = ProductInformationBrand.Fenvora;
        }
        else if ("CB".Equals(token))
        {
          Brand = ProductInformationBrand.CallanoCBAS;
        }
        else if ("CI".Equals(token))
        {
          Brand = ProductInformationBrand.CallanoCIL;
        }
        else if ("JB".Equals(token))
        {
          Brand = ProductInformationBrand.Fenlario;
        }
        else if ("BM".Equals(token))
        {
          Brand = ProductInformationBrand.BeMore;
        }

        ParsePlatform();
      }
    }

    private void ParsePlatform()
    {
      string token = NextToken();
      if (token != null)
      {
        Platform = ProductInformationPlatform.None;

        if ("D1".Equals(token))
        {
          Platform = ProductInformationPlatform.Dooku1;
        }
        else if ("D2".Equals(token))
        {
          Platform = ProductInformationPlatform.Dooku2;
        }
        else if ("D3".Equals(token))
        {
          Platform = ProductInformationPlatform.Dooku3;
        }
        else if ("M1".Equals(token))
        {
          // M1 gives the same platform as D2.
          Platform = ProductInformationPlatform.Dooku2;
        }
        else if ("P6".Equals(token))
        {
          Platform = ProductInformationPlatform.Palpatine6;
        }
        else if ("P5".Equals(token))
        {
          Platform = ProductInformationPlatform.Palpatine5;
        }
        else if ("P4".Equals(token))
        {
          Platform = ProductInformationPlatform.Palpatine4;
        }

        ParsePricePoint();
      }
    }

    private void ParsePricePoint()
    {
      string token = NextToken();
      // Only a segment of exactly three characters is accepted; any other length ends the chain
      // here, so the project and everything after it keep their defaults.
      if (token != null && token.Length == 3)
      {
        // Enum.TryParse without ignoreCase is case-sensitive, so "bas" becomes None while "Bas"
        // matches the token of that name.
        if (!Enum.TryParse<PricePointToken>(token, out pricePointToken))
        {
          pricePointToken = PricePointToken.None;
        }

        ParseProject();
      }
    }

    private void ParseProject()
    {
      // Reads exactly two characters without needing a dot after them, so the project code runs
      // straight into the form factor within the same segment.
      string token = NextToken(2);
      if (token != null && token.Length == 2)
      {
        ProjectToken t;
        if (Enum.TryParse<ProjectToken>(token, out t))
        {
          // The cast converts by underlying value, so each ProjectToken member must share its
          // number with the matching ProductInformationProject member; the same holds for the
          // microphone, wireless and device configuration casts below.
          Project = (ProductInformationProject)t;
        }
        else
        {
          Project = ProductInformationProject.None;
        }

        ParseFormFactor();
      }
    }

    private void ParseFormFactor()
    {
      // A match on the first three characters leaves the cursor after them; only when that fails
      // is a fourth character consumed and tried together with the first three.
      string token = NextToken(3);
      if (token != null)
      {
        // for exceptions with form factors of 3 chars and 4 chars only. E.g. BTE13, LCB312
        if (!Enum.TryParse<ProductInformationFormFactor>(token, out formFactor) && !Enum.TryParse<ProductInformationFormFactor>(token + NextToken(1), out formFactor))
        {
          FormFactor = ProductInformationFormFactor.None;

          // When the three- and one-character reads both took full length, the cursor moved four
          // places, so subtracting four returns it to the start of the unmatched form factor, and
          // ParseBatterySize then scans forward from there to the first digit.
          position -= 4; // skip form factor token (it has a fixed format of "AB12")
        }

        ParseBatterySize();
      }
    }

    private void ParseBatterySize()
    {
      // Skips non-digit characters, since battery size names are matched from a digit onward.
      while (position < deviceNameString.Length)
      {
        if (Char.IsDigit(deviceNameString[position]))
        {
          break;
        }

        position++;
      }

      // No digit left: battery size becomes BATNone and parsing stops, so microphone, wireless,
      // extension, device configuration and private label keep their defaults.
      if (position == deviceNameString.Length)
      {
        BatterySize = ProductInformationBatterySize.BATNone;
        return;
      }

      tokenBuilder.Length = 0;
      // Prefixing BAT lets the rest of the name be compared with the enum member names directly.
      tokenBuilder.Append("BAT" + deviceNameString.Substring(position));

      string token = tokenBuilder.ToString();

      // Enum.GetValues yields members in order of their underlying values and the first prefix
      // match wins, so a shorter name that is a prefix of a longer one hides it whenever its value
      // is lower; with no match, BatterySize keeps its default and the cursor stays on the digit.
      foreach (ProductInformationBatterySize batterySize in Enum.GetValues(typeof(ProductInformationBatterySize)))
      {
        if (token.StartsWith(batterySize.ToString()))
        {
          // Advances past the matched characters only; for a member named BAT312 that is 6 - 3 = 3
          // characters.
          position += batterySize.ToString().Length - 3; // -3 for "BAT"
          BatterySize = batterySize;
          break;
        }
      }

      ParseMicrophoneConfiguration();
    }

    private void ParseMicrophoneConfiguration()
    {
      // One character each for microphone and then wireless configuration; a character that does
      // not parse gives None but is still consumed.
      string token = NextToken(1);
      if (token != null)
      {
        MicrophoneConfigurationToken c;
        if (Enum.TryParse<MicrophoneConfigurationToken>(token, out c))
        {
          MicrophoneConfiguration = (ProductInformationMicrophoneConfiguration)c;
        }
        else
        {
          MicrophoneConfiguration = ProductInformationMicrophoneConfiguration.None;
        }

        ParseWirelessConfiguration();
      }
    }

    private void ParseWirelessConfiguration()
    {
      string token = NextToken(1);
      if (token != null)
      {
        WirelessConfigurationToken w;
        if (Enum.TryParse<WirelessConfigurationToken>(token, out w))
        {
          WirelessConfiguration = (ProductInformationWirelessConfiguration)w;
        }
        else
        {
          WirelessConfiguration = ProductInformationWirelessConfiguration.None;
        }

        ParseExtension();
      }
    }

    private void ParseExtension()
    {
      // Reset first so a name without an extension gives NotPresent and a blank letter.
      ExtensionStatus = ProductInformationExtensionStatus.NotPresent;
      Extension = ' ';
      // An extension letter is read only when more than two characters remain before the next dot:
      // with "LAB.P" left the gap is 3, so L is the extension and AB the device configuration,
      // while with "AB.P" the gap is 2 and AB is the device configuration. With no dot left,
      // IndexOf returns -1 and the difference is negative, so no extension is read.
      if (deviceNameString.IndexOf(".", position) - position > 2)
      {
        Extension = deviceNameString[position];
        // Enum.IsDefined with a string checks member names case-sensitively.
        if (Enum.IsDefined(typeof(ExtensionToken), Extension.ToString()))
        {
          ExtensionStatus = ProductInformationExtensionStatus.PresentKnown;
        }
        else
        {
          ExtensionStatus = ProductInformationExtensionStatus.PresentUnknown;
        }

        position++;
      }

      ParseDeviceConfiguration();
    }

    private void ParseDeviceConfiguration()
    {
      // Reads up to two characters, stopping early at a dot.
      string token = NextToken(2);
      if (token != null)
      {
        DeviceConfigurationToken c;
        if (Enum.TryParse<DeviceConfigurationToken>(token, out c))
        {
          DeviceConfiguration = (ProductInformationDeviceConfiguration)c;
        }
        else
        {
          DeviceConfiguration = ProductInformationDeviceConfiguration.None;
        }

        // Discards the rest of the segment through the next dot so the private-label step starts
        // on the following segment; when the configuration ended right at the dot this read
        // returns an empty string.
        NextToken();

        ParsePrivateLabel();
      }
    }

    private void ParsePrivateLabel()
    {
      string token = NextToken();
      // Only a segment of exactly "P" counts; any other text or a missing segment gives false.
      HasPrivateLabel = token != null && "P".Equals(token);
    }

    /// <summary>
    /// No length limit, so a whole segment up to the next dot is read.
    /// </summary>
    private string NextToken()
    {
      return NextToken(-1);
    }

    /// <summary>
    /// Reads from the cursor until a dot, the end of the string or len characters, whichever comes
    /// first. A dot is consumed but not returned, a stop at len leaves the next character unread,
    /// and null comes back only when the cursor is already at or past the end. With "RS.D1" and
    /// position 0, NextToken() returns "RS" and leaves position at 3, while NextToken(1) returns
    /// "R" and leaves it at 1.
    /// </summary>
    private string NextToken(int len)
    {
      int l = deviceNameString.Length;
      if (position >= l)
      {
        return null;
      }

      tokenBuilder.Clear();
      char c;
      while (position < l)
      {
        c = deviceNameString[position++];
        if (c == '.') break;
        tokenBuilder.Append(c);
        if (tokenBuilder.Length == len) break;
      }

      return tokenBuilder.ToString();
    }

    /// <summary>
    /// Includes the derived price-point values, which are recomputed on each call.
    /// </summary>
    public override string ToString()
    {
      return String.Format("(Brand={0}, Platform={1}, PricePoint={2}, PricePointShortForm={3}, PricePointFamily={4}, Project={5}, FormFactor={6}, BatterySize={7}, MicrophoneConfiguration={8}, WirelessConfiguration={9}, ExtensionStatus={10}, Extension='{11}', HasLedSupport={12}, DeviceConfiguration={13}, HasPrivateLabel={14})", Brand, Platform, PricePoint, PricePointShortForm,PricePointFamily,Project, FormFactor, BatterySize, MicrophoneConfiguration, WirelessConfiguration, ExtensionStatus, Extension, HasLedSupport, DeviceConfiguration, HasPrivateLabel);
    }

    /// <summary>
    /// Only the first call builds the table; later constructor calls reuse it.
    /// </summary>
    private static void InitializePricePointMapping()
    {
      if (pricePointMapping == null)
      {
        pricePointMapping = new Dictionary<PricePointToken, ProductInformationPricePoint>
        {
          {  PricePointToken.None, ProductInformationPricePoint.None },
          {  PricePointToken.Top, ProductInformationPricePoint.TopSegment },
          {  PricePointToken.Prp, ProductInformationPricePoint.PlusSegment },
          {  PricePointToken.Pls, ProductInformationPricePoint.PlusSegment },
          {  PricePointToken.Prm, ProductInformationPricePoint.BasicSegment },
          {  PricePointToken.Bas, ProductInformationPricePoint.BasicSegment },
          {  PricePointToken.Bst, ProductInformationPricePoint.BasicTop },
          {  PricePointToken.Bsp, ProductInformationPricePoint.BasicPlus },
          {  PricePointToken.Bsl, ProductInformationPricePoint.BasicLow },
          {  PricePointToken.Bsb, ProductInformationPricePoint.BasicBudget },
          {  PricePointToken.Bdg, ProductInformationPricePoint.BudgetSegment },
          {  PricePointToken.Bdt, ProductInformationPricePoint.BudgetTop },
          {  PricePointToken.Bdp, ProductInformationPricePoint.BudgetPlus },
          {  PricePointToken.Bdb, ProductInformationPricePoint.BudgetBasic },
          {  PricePointToken.Bdl, ProductInformationPricePoint.BudgetBudgetLow },
          {  PricePointToken.TST, ProductInformationPricePoint.TopSegment },
          {  PricePointToken.TSP, ProductInformationPricePoint.PlusSegment },
          {  PricePointToken.TSB, ProductInformationPricePoint.BasicSegment },
          {  PricePointToken.TBT, ProductInformationPricePoint.BasicTop },
          {  PricePointToken.TBP, ProductInformationPricePoint.BasicPlus },
          {  PricePointToken.TBL, ProductInformationPricePoint.BasicLow },
          {  PricePointToken.TBB, ProductInformationPricePoint.BasicBudget },
          {  PricePointToken.TSL, ProductInformationPricePoint.BudgetSegment },
          {  PricePointToken.TGT, ProductInformationPricePoint.BudgetTop },
          {  PricePointToken.TGP, ProductInformationPricePoint.BudgetPlus },
          {  PricePointToken.TGB, ProductInformationPricePoint.BudgetBasic },
          {  PricePointToken.TGL, ProductInformationPricePoint.BudgetBudgetLow },
          {  PricePointToken.PDT, ProductInformationPricePoint.TopSegment },
          {  PricePointToken.PDP, ProductInformationPricePoint.PlusSegment },
          {  PricePointToken.PDB, ProductInformationPricePoint.BasicSegment },
          {  PricePointToken.PBT, ProductInformationPricePoint.BasicTop },
          {  PricePointToken.PBP, ProductInformationPricePoint.BasicPlus },
          {  PricePointToken.PBL, ProductInformationPricePoint.BasicLow },
          {  PricePointToken.PBB, ProductInformationPricePoint.BasicBudget },
          {  PricePointToken.PDL, ProductInformationPricePoint.BudgetSegment },
          {  PricePointToken.PGT, ProductInformationPricePoint.BudgetTop },
          {  PricePointToken.PGP, ProductInformationPricePoint.BudgetPlus },
          {  PricePointToken.PGB, ProductInformationPricePoint.BudgetBasic },
          {  PricePointToken.PGL, ProductInformationPricePoint.BudgetBudgetLow },
          {  PricePointToken.STO, ProductInformationPricePoint.TopSegment },
          {  PricePointToken.SPL, ProductInformationPricePoint.PlusSegment },
          {  PricePointToken.SBA, ProductInformationPricePoint.BasicSegment },
          {  PricePointToken.SBT, ProductInformationPricePoint.BasicTop },
          {  PricePointToken.SBP, ProductInformationPricePoint.BasicPlus },
          {  PricePointToken.SBL, ProductInformationPricePoint.BasicLow },
          {  PricePointToken.SBB, ProductInformationPricePoint.BasicBudget },
          {  PricePointToken.SBG, ProductInformationPricePoint.BudgetSegment },
          {  PricePointToken.SGT, ProductInformationPricePoint.BudgetTop },
          {  PricePointToken.SGP, ProductInformationPricePoint.BudgetPlus },
          {  PricePointToken.SGB, ProductInformationPricePoint.BudgetBasic },
          {  PricePointToken.SGL, ProductInformationPricePoint.BudgetBudgetLow },
          {  PricePointToken.STT, ProductInformationPricePoint.TopSegment },
          {  PricePointToken.STP, ProductInformationPricePoint.PlusSegment },
          {  PricePointToken.STB, ProductInformationPricePoint.BasicSegment },
          {  PricePointToken.STH, ProductInformationPricePoint.BasicTop },
          {  PricePointToken.STM, ProductInformationPricePoint.BasicPlus },
          {  PricePointToken.STL, ProductInformationPricePoint.BasicLow },
          {  PricePointToken.STV, ProductInformationPricePoint.BasicBudget },
          {  PricePointToken.STG, ProductInformationPricePoint.BudgetSegment },
          {  PricePointToken.SHT, ProductInformationPricePoint.BudgetTop },
          {  PricePointToken.SMT, ProductInformationPricePoint.BudgetPlus },
          {  PricePointToken.SLT, ProductInformationPricePoint.BudgetBasic },
          {  PricePointToken.SVT, ProductInformationPricePoint.BudgetBudgetLow },
          {  PricePointToken.SPT, ProductInformationPricePoint.TopSegment },
          {  PricePointToken.SPP, ProductInformationPricePoint.PlusSegment },
          {  PricePointToken.SPB, ProductInformationPricePoint.BasicSegment },
          {  PricePointToken.PSH, ProductInformationPricePoint.BasicTop },
          {  PricePointToken.PSM, ProductInformationPricePoint.BasicPlus },
          {  PricePointToken.PSL, ProductInformationPricePoint.BasicLow },
          {  PricePointToken.PSV, ProductInformationPricePoint.BasicBudget },
          {  PricePointToken.SPG, ProductInformationPricePoint.BudgetSegment },
          {  PricePointToken.SHP, ProductInformationPricePoint.BudgetTop },
          {  PricePointToken.SMP, ProductInformationPricePoint.BudgetPlus },
          {  PricePointToken.SLP, ProductInformationPricePoint.BudgetBasic },
          {  PricePointToken.SVP, ProductInformationPricePoint.BudgetBudgetLow },
        } ;
      }
    }

    /// <summary>
    /// Tokens of different families can share a segment, e.g. Bst and TBT both give BasicTop.
    /// </summary>
    private ProductInformationPricePoint GetPricePoint()
    {
      return pricePointMapping[pricePointToken];
    }

    private static void InitializePricePointShortFormMapping()
    {
      if (pricePointShortFormMapping == null)
      {
        pricePointShortFormMapping = new Dictionary<ProductInformationPricePoint,ProductInformationPricePointShortForm>
        {
          { ProductInformationPricePoint.None, ProductInformationPricePointShortForm.None },
          { ProductInformationPricePoint.TopSegment, ProductInformationPricePointShortForm.Top },
          { ProductInformationPricePoint.PlusSegment, ProductInformationPricePointShortForm.Plus },
          { ProductInformationPricePoint.BasicSegment, ProductInformationPricePointShortForm.Basic },
          { ProductInformationPricePoint.BasicTop, ProductInformationPricePointShortForm.Basic },
          { ProductInformationPricePoint.BasicPlus, ProductInformationPricePointShortForm.Basic },
          { ProductInformationPricePoint.BasicLow, ProductInformationPricePointShortForm.Basic },
          { ProductInformationPricePoint.BasicBudget, ProductInformationPricePointShortForm.Basic },
          { ProductInformationPricePoint.BudgetSegment, ProductInformationPricePointShortForm.Budget },
          { ProductInformationPricePoint.BudgetTop, ProductInformationPricePointShortForm.Budget },
          { ProductInformationPricePoint.BudgetPlus, ProductInformationPricePointShortForm.Budget },
          { ProductInformationPricePoint.BudgetBasic, ProductInformationPricePointShortForm.Budget },
          { ProductInformationPricePoint.BudgetBudgetLow, ProductInformationPricePointShortForm.Budget },
        } ;
      }
    }

    /// <summary>
    /// Chains through PricePoint, e.g. token TGP gives BudgetPlus and then Budget.
    /// </summary>
    private ProductInformationPricePointShortForm GetPricePointShortForm()
    {
      return pricePointShortFormMapping[PricePoint];
    }

    /// <summary>
    /// Compares the token's underlying value against the first and last token of each family, so
    /// every token of a family must lie numerically between that family's bounds; a value outside
    /// all six ranges gives None.
    /// </summary>
    private ProductInformationPricePointFamily GetPricePointFamily()
    {
      if (pricePointToken >= PricePointToken.Top && pricePointToken <= PricePointToken.Bdl)
      {
         return ProductInformationPricePointFamily.Regular;
      }
      else if (pricePointToken >= PricePointToken.TST && pricePointToken <= PricePointToken.TGL)
      {
         return ProductInformationPricePointFamily.Tinnitus;
      }
      else if (pricePointToken >= PricePointToken.PDT && pricePointToken <= PricePointToken.PGL)
      {
         return ProductInformationPricePointFamily.Pediatric;
      }
      else if (pricePointToken >= PricePointToken.STO && pricePointToken <= PricePointToken.SGL)
      {
         return ProductInformationPricePointFamily.KeyAccountRegular;
      }
      else if (pricePointToken >= PricePointToken.STT && pricePointToken <= PricePointToken.SVT)
      {
         return ProductInformationPricePointFamily.KeyAccountTinnitus;
      }
      else if (pricePointToken >= PricePointToken.SPT && pricePointToken <= PricePointToken.SVP)
      {
         return ProductInformationPricePointFamily.KeyAccountPediatric;
      }

      return ProductInformationPricePointFamily.None;
    }

    /// <summary>
    /// Compares the parsed fields, not the device name, so two different strings that parse alike
    /// are equal; the raw price-point token is compared, so names with Prp and Pls differ even
    /// though both give PlusSegment.
    /// </summary>
    public bool Equals(ProductInformation other)
    {
      if (other == null)
      {
        return false;
      }

      if (ReferenceEquals(this, other))
      {
        return true;
      }

      return Brand == other.Brand && Platform == other.Platform && pricePointToken == other.pricePointToken && Project == other.Project && FormFactor == other.FormFactor && BatterySize == other.BatterySize && MicrophoneConfiguration == other.MicrophoneConfiguration && WirelessConfiguration == other.WirelessConfiguration && ExtensionStatus == other.ExtensionStatus && Extension == other.Extension && DeviceConfiguration == other.DeviceConfiguration && HasPrivateLabel == other.HasPrivateLabel ;
    }

    public override bool Equals(object obj)
    {
      // A null argument or one that is not a ProductInformation gives false.
      ProductInformation t = obj as ProductInformation;
      return t != null && Equals(t);
    }

    public static bool operator ==(ProductInformation lhs, ProductInformation rhs)
    {
      // Casting to object avoids calling this operator recursively; the static object.Equals then
      // returns true when both are null and false when only one is.
      if ((object)lhs == null || (object)rhs == null)
      {
        return Equals(lhs, rhs);
      }

      return lhs.Equals(rhs);
    }

    public static bool operator !=(ProductInformation lhs, ProductInformation rhs)
    {
      if ((object)lhs == null || (object)rhs == null)
      {
        return !Equals(lhs, rhs);
      }

      return !lhs.Equals(rhs);
    }

    public override int GetHashCode()
    {
      // Hashes the same fields that Equals compares, through an anonymous type, so equal instances
      // get equal hash codes.
      return new { Brand, Platform, pricePointToken, Project, FormFactor, BatterySize, MicrophoneConfiguration, WirelessConfiguration, ExtensionStatus, Extension, DeviceConfiguration, HasPrivateLabel }.GetHashCode();
    }
   }
}
