// Runs one whole task as the program's window does: ApiApp.Example <file> <FindType> <CountryType> <SaveFormat>.
// API_URL (scheme, host and port) and API_KEY, when set, point Globals at the service.
using ApiApp.Model;
using ApiApp.Model.Controllers;
using ApiApp.Model.Enums;
using ApiApp.Model.Implementation.Tasks;

// Exactly four arguments are required; exit code 2 marks a usage error, apart from 1 for a run
// that failed.
if (args.Length != 4)
{
    Console.WriteLine("Usage: ApiApp.Example <identifiers file> <FindType> <CountryType> <SaveFormat>");
    return 2;
}

var url = Environment.GetEnvironmentVariable("API_URL");
if (!string.IsNullOrEmpty(url))
{
    Globals.UrlAcco = new Uri(new Uri(url), new Uri(Globals.UrlAcco).AbsolutePath).ToString();
    Globals.UrlSearch = new Uri(new Uri(url), new Uri(Globals.UrlSearch).AbsolutePath).ToString();
}
// When API_KEY is unset, the key Globals already holds stays.
Globals.ApiKey = Environment.GetEnvironmentVariable("API_KEY") ?? Globals.ApiKey;

try
{
    var controller = new MainController();
    // Enum.Parse throws on an argument that is neither a member name nor a number, and the catch
    // below turns that into exit code 1.
    var findTask = new FindTask
    {
        Path = args[0],
        FindType = Enum.Parse<FindType>(args[1]),
        CountryType = Enum.Parse<CountryType>(args[2]),
        SaveFormat = Enum.Parse<SaveFormat>(args[3])
    };
    // Each controller step hands back a FindTask, and the later steps work on the returned one.
    findTask = await controller.GetFindTaskFromFile(findTask);
    findTask = await controller.CheckFindTaskUser(findTask);

    // Any SaveFormat other than Csv and Xlsx, Json included, takes the JSON branch.
    if (findTask.SaveFormat == SaveFormat.Csv)
    {
        await controller.SaveToCsv(findTask);
    }
    else if (findTask.SaveFormat == SaveFormat.Xlsx)
    {
        await controller.SaveToXlsx(findTask);
    }
    else
    {
        await controller.SaveToJson(findTask);
    }

    Console.WriteLine(findTask.PathResponses);
    Console.WriteLine(findTask.PathNotValidRequests);
    return 0;
}
catch (Exception ex)
{
    // Any failure prints only its message to standard output and exits with 1.
    Console.WriteLine(ex.Message);
    return 1;
}
