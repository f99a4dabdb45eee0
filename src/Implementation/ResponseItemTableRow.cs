using ApiApp.Model.Implementation.Responses;

namespace ApiApp.Model.Implementation
{
    /// <summary>
    /// One output row of a found record, its property names being the header. A null item (a
    /// Summary query with no records) sets only Query; texts longer than maxLength are cut to it.
    /// </summary>
    public class ResponseItemTableRow
    {
        public string Query { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime Date { get; set; }

        public ResponseItemTableRow(ResponseItem item, string query, int maxLength)
        {
            Query = query;
            if (item != null)
            {
                Name = Cut(item.Name, maxLength);
                Description = Cut(item.Description, maxLength);
                Date = item.Date;
            }
        }

        static string Cut(string text, int maxLength)
        {
            return text?.Length > maxLength ? text.Substring(0, maxLength) : text;
        }
    }
}
