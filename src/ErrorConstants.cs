/*
 * Holds error texts in pairs: an English text and a Russian one marked by the Ru suffix.
 * MainController throws FaileNotFoundRu, CountIdentNotValidRu and CountIdentNotAllowToUserRu
 * inside plain Exception objects, so only the message text tells these cases apart for a caller.
 */
namespace ApiApp.Model
{
    public static class ErrorConstants
    {
        public const string FaileNotFound = "File not found";
        public const string FaileNotFoundRu = "Файл не найден";

        public const string CountIdentNotValid = "Incorrect number of identifiers in the request";
        public const string CountIdentNotValidRu = "Некорректное число идентификаторов в запросе";

        public const string CountIdentNotAllowToUser = "Incorrect number of identifiers in the request";
        public const string CountIdentNotAllowToUserRu = "Число идентификаторов в запросе больше чем доступно пользователю";

        public const string UserHaveNotQueryForThisActoin = "The user does not have the required number of requests to perform this action.";
        public const string UserHaveNotQueryForThisActoinRu = "Пользователь не имеет необходимого числа запросов для выполнения данного действия";
    }
}
