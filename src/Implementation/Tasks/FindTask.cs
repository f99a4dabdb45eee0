using ApiApp.Model.Enums;
using ApiApp.Model.Implementation.Responses;

namespace ApiApp.Model.Implementation.Tasks
{
    /// <summary>
    /// One run over an identifiers file: its settings, the identifiers paged into batches, and the
    /// output paths.
    /// </summary>
    public class FindTask
    {
        public string Path { get; set; }
        public FindType FindType { get; set; }
        public CountryType CountryType { get; set; }
        public SaveFormat SaveFormat { get; set; }
        public List<string> Requests { get; set; }
        public List<List<string>> RequestsList { get; set; }
        public string PathResponses { get; set; }
        public string PathNotValidRequests { get; set; }
        public UserInfoResp User { get; set; }
    }
}
