namespace ApiApp.Model
{
    /// <summary>
    /// Settings read by MainController. The addresses default to the stand-in service of
    /// stubs/ApiStub on this machine; a caller sets the real ones and the key.
    /// </summary>
    public static class Globals
    {
        public static string UrlAcco { get; set; } = "http://127.0.0.1:5080/api/account";
        public static string UrlSearch { get; set; } = "http://127.0.0.1:5080/api/search";
        public static string ApiKey { get; set; } = "";

        public static int MaxQueryCountInOneQuery { get; set; } = 100;
        public static int MaxQueryCount { get; set; } = 100000;
    }
}
