/*
 * Shared by FindResp and FindSourceResp; rejected ids are appended to a text file.
 */
namespace ApiApp.Model.Implementation.Responses
{
    public interface IFind
    {
        List<string> NotValidRequests { get; set; }
    }
}
