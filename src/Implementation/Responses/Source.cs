/*
 * One source of a query's answer: its name, address and date.
 */
namespace ApiApp.Model.Implementation.Responses
{
    public class Source
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public DateTime Date { get; set; }
    }
}
