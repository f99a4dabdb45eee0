/*
 * Holds one query's text and the records found for it.
 */
namespace ApiApp.Model.Implementation.Responses
{
    public class FindQueryResp
    {
        public string Query { get; set; }
        public List<ResponseItem> Responses { get; set; }
    }
}
