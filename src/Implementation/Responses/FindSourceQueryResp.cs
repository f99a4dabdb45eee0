/*
 * Holds one query's text and the sources found for it.
 */
namespace ApiApp.Model.Implementation.Responses
{
    public class FindSourceQueryResp
    {
        public string Query { get; set; }
        public List<Source> Responses { get; set; }
    }
}
