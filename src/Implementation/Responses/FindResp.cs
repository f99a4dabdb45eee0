namespace ApiApp.Model.Implementation.Responses
{
    /// <summary>
    /// The Summary and Detail answer: the found records of each query.
    /// </summary>
    public class FindResp : IFind
    {
        public List<FindQueryResp> Responses { get; set; }
        public List<string> NotValidRequests { get; set; }
    }
}
