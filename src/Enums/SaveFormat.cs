/*
 * Output formats; a member's lower-cased name becomes the responses file extension.
 */
namespace ApiApp.Model.Enums
{
    public enum SaveFormat
    {
        Csv,
        Xlsx,
        Json

    }
}
