/*
 * One found record as the service sends it: name, description, date.
 */
namespace ApiApp.Model.Implementation.Responses
{
    public class ResponseItem
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime Date { get; set; }
    }
}
