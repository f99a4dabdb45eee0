namespace ApiApp.Model.Implementation.Requests
{
    /// <summary>
    /// The JSON body of one batch lookup; FindType and CountryType carry enum names.
    /// </summary>
    public class FindReq
    {
        public List<string> Requests { get; set; }
        public string FindType { get; set; }
        public string CountryType { get; set; }
    }
}
