namespace ApiApp.Model.Implementation.Responses
{
    /// <summary>
    /// The Sources answer: the sources of each query.
    /// </summary>
    public class FindSourceResp : IFind
    {
        public List<FindSourceQueryResp> Responses { get; set; }
        public List<string> NotValidRequests { get; set; }
    }
}
