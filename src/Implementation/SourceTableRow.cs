using ApiApp.Model.Implementation.Responses;

namespace ApiApp.Model.Implementation
{
    /// <summary>
    /// One output row of a source, its property names being the header.
    /// </summary>
    public class SourceTableRow
    {
        public string Query { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public DateTime Date { get; set; }

        public SourceTableRow(Source source, string query)
        {
            Query = query;
            Name = source.Name;
            Url = source.Url;
            Date = source.Date;
        }
    }
}
