/*
 * Compile-time constants describing the product and its build; the four integer constants repeat
 * the dotted parts of CLIENT_VERSION, and PRODUCT_VERSION adds one more zero part.
 */
namespace InterSystems
{

///<summary> Build Information for Cache' Library </summary>
///<remarks>
///  It gives Cache'-specific build information.
///</remarks>

  internal class BuildInfo {

    /// <summary>
    /// Because these are const, their values are copied into any code that reads them when that
    /// code is compiled.
    /// </summary>
    internal const System.String PRODUCT_NAME = "Cache'";
    internal const System.String COMPANY_NAME = "InterSystems";
    internal const System.String CLIENT_VERSION = "2015.1.3.705";
    internal const System.String PRODUCT_VERSION = "2015.1.3.705.0";
    internal const System.String TRADEMARK = "Cache' (TM)";

    internal const System.Int32 MAJOR_VERSION = 2015;
    internal const System.Int32 MINOR_VERSION = 1;
    internal const System.Int32 MAINT_VERSION = 3;
    internal const System.Int32 BUILD_NUMBER = 705;
    internal const System.String COMPILED_DATE = "Sun Nov  1 08:14:28 2015";

    internal const System.String COPYRIGHTSYMBOL = "Copyright";
    internal const System.String ENDCOPYRIGHT = "2015";

  }
}
