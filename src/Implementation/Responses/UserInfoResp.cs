/*
 * The account answer: the query limit the service gives a key.
 */
namespace ApiApp.Model.Implementation.Responses
{
    public class UserInfoResp
    {
        public int ApiQueryLimit { get; set; }
    }
}
