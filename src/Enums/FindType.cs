/*
 * Search modes; Summary and Detail get FindResp replies, Sources others.
 */
namespace ApiApp.Model.Enums
{
    public enum FindType
    {
        Summary,
        Detail,
        Sources

    }
}
