/*
 * Eleven two-letter codes; the default value, zero, is RU.
 */
namespace ApiApp.Model.Enums
{
    public enum CountryType
    {
        RU,
        UA,
        BY,
        GE,
        AZ,
        AM,
        KZ,
        UZ,
        KG,
        TJ,
        TM

    }
}
