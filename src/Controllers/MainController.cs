/*
 * Runs a batch lookup of identifiers against a remote HTTP API and saves the results to a file.
 * GetFindTaskFromFile must run first, because it fills the paths, Requests and RequestsList on the
 * FindTask that the other methods read. CheckFindTaskUser compares the id count with the account
 * limit returned by GetUserInfo. Then one of SaveToCsv, SaveToJson or SaveToXlsx sends each page
 * through FindMass and writes one row per result. Ids the service reports as invalid go to a
 * separate text file. Every request goes through the one shared HttpClient and uses the URLs and
 * API key held in Globals.
 */
using ApiApp.Model.Enums;
using ApiApp.Model.Implementation.Requests;
using ApiApp.Model.Implementation.Responses;
using ApiApp.Model.Implementation.Tasks;
using CsvHelper;
using CsvHelper.Configuration;
using System.Globalization;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using ApiApp.Model.Implementation;
using OfficeOpenXml.Style;
using OfficeOpenXml;
using System.Diagnostics;
using CsvHelper.TypeConversion;

namespace ApiApp.Model.Controllers
{
    public class MainController
    {
        /// <summary>
        /// One HttpClient per controller instance, reused by GetUserInfo and by every FindMass
        /// call. Only GetUserInfo adds its own timeout; FindMass relies on the HttpClient default.
        /// </summary>
        HttpClient Client { get; set; }


        public MainController()
        {
            // Registers code-page encodings such as windows-1251 with Encoding.GetEncoding. On
            // .NET Core, SaveToCsv could not obtain that encoding without this registration.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            //для http запроса
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            Client = new HttpClient();
        }


        /// <summary>
        /// Fetches the account record for the configured API key. The ten-second token covers only
        /// the send; when it expires, the cancellation exception reaches the caller, such as
        /// CheckFindTaskUser, instead of a result.
        /// </summary>
        public async Task<UserInfoResp> GetUserInfo()
        {
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
            {
                var reqMessage = new HttpRequestMessage(HttpMethod.Get, Globals.UrlAcco);
                reqMessage.Headers.Add("X-Api-Key", Globals.ApiKey);
                // The raw body is parsed straight into UserInfoResp; CheckFindTaskUser reads its
                // ApiQueryLimit.
                return JsonConvert.DeserializeObject<UserInfoResp>((await Client.SendAsync(reqMessage, cts.Token)).Content.ReadAsStringAsync().Result);
            }

        }



        /// <summary>
        /// Метод запроса ресурса по идентификатору
        /// </summary>
        public async Task<IFind> FindMass(FindReq req)
        {
            // One call may carry at most Globals.MaxQueryCountInOneQuery ids, and a count equal to
            // the limit passes. The Save methods treat this exception like any failed attempt: an
            // oversized page is tried four times and then gets placeholder rows.
            if (req.Requests.Count > Globals.MaxQueryCountInOneQuery)
            {
                throw new Exception(ErrorConstants.CountIdentNotValidRu);
            }

            // POSTs the FindReq serialized as UTF-8 JSON with the API key header. The body's
            // content type comes from the StringContent.
            var message = new HttpRequestMessage()
            {
                RequestUri = new Uri(Globals.UrlSearch),
                Method = HttpMethod.Post,
                Headers =
                {
                    { "X-Api-Key", Globals.ApiKey },
                    { HttpRequestHeader.ContentType.ToString(), "application/json" }
                },
                Content = new StringContent(JsonConvert.SerializeObject(req), Encoding.UTF8, "application/json")




            };
            // The raw text is kept so it can be parsed into whichever reply type the mode needs.
            var resp = (await Client.SendAsync(message)).Content.ReadAsStringAsync().Result;

            // The mode string picks the reply type. "Summary" or "Detail" parse as FindResp; any
            // other string, "Sources" included, parses as FindSourceResp. The comparison is
            // case-sensitive, so the string must match the enum name exactly.
            if (req.FindType == FindType.Summary.ToString() || req.FindType == FindType.Detail.ToString())
            {

                return JsonConvert.DeserializeObject<FindResp>(resp);
            }
            else
            {
                return JsonConvert.DeserializeObject<FindSourceResp>(resp);
            }
        }



        /// <summary>
        /// Метод получения списка идентификаторов из файла
        /// </summary>
        public async Task<FindTask> GetFindTaskFromFile(FindTask findTask)
        {
            // Needs Path, SaveFormat and FindType set, and fills PathResponses,
            // PathNotValidRequests, Requests and RequestsList. If the path does not exist as
            // given, it is tried again in decoded form: percent escapes are unescaped and forward
            // slashes become backslashes. For example, "C:/my%20data/ids.txt" becomes "C:\my
            // data\ids.txt".
            if (!File.Exists(findTask.Path))
            {

                findTask.Path = Uri.UnescapeDataString(findTask.Path); // все специальные последовательности символов получают свои нормальные значения
                findTask.Path = findTask.Path.Replace('/', '\\');

                if (!File.Exists(findTask.Path))
                {
                    throw new Exception(ErrorConstants.FaileNotFoundRu);
                }



            }

            // логирование 
            Console.WriteLine($"Начинаем работу с файлом");

            // Output files go next to the input file and are named from its base name and the
            // mode. For example, C:\data\ids.txt with Detail and Csv gives
            // C:\data\ids_Detail_Responses.csv and C:\data\ids_Detail_NotValidRequests.txt.
            var folderPath = Path.GetDirectoryName(findTask.Path);
            string fileName = Path.GetFileNameWithoutExtension(findTask.Path);
            var format = findTask.SaveFormat.ToString();
            findTask.PathResponses = Path.Combine(folderPath, fileName + $"_{findTask.FindType}" + "_Responses." + format.ToLower());
            findTask.PathNotValidRequests = Path.Combine(folderPath, fileName + $"_{findTask.FindType}" + "_NotValidRequests.txt");

            // Lines are deduplicated in first-seen order, then empty lines are dropped.
            // Whitespace-only lines have nonzero length and stay as ids. Lines that differ only in
            // case or in surrounding spaces count as distinct.
            findTask.Requests = (await File.ReadAllLinesAsync(findTask.Path)).Distinct().Where(o => o.Length > 0).ToList();


            if (findTask.Requests?.Count > 0)
            {
                // RequestsList is set only when there is at least one id. Each inner list is later
                // sent whole to FindMass, which rejects any list longer than the same
                // MaxQueryCountInOneQuery passed here.
                findTask.RequestsList = findTask.Requests.ToListOfLists(Globals.MaxQueryCountInOneQuery);
            }

            // логирование 
            Console.WriteLine($"Идентификаторов получено: {findTask.Requests.Count()}");

            // Rejects a file with no usable ids or with more than Globals.MaxQueryCount. By this
            // point findTask already holds the new paths and Requests.
            if (findTask.Requests.Count == 0 || findTask.Requests.Count > Globals.MaxQueryCount)
            {
                throw new Exception(ErrorConstants.CountIdentNotValidRu);
            }

            return findTask;
        }


        /// <summary>
        /// Метод проверки лимита пользователя
        /// </summary>
        public async Task<FindTask> CheckFindTaskUser(FindTask findTask)
        {
            // Needs Requests from GetFindTaskFromFile. Stores the fetched account on findTask,
            // then rejects the task only when ApiQueryLimit is below the id count; 500 ids against
            // a limit of 500 passes. Network failures or a timeout in GetUserInfo reach the caller
            // unchanged.
            findTask.User = await GetUserInfo();

            if (findTask.User.ApiQueryLimit < findTask.Requests.Count)
            {
                throw new Exception(ErrorConstants.CountIdentNotAllowToUserRu);
            }
            return findTask;
        }



        /// <summary>
        /// Writes one CSV file, overwriting any existing one, in windows-1251 with every field
        /// quoted, so characters outside that code page cannot be kept as they are. Pages are
        /// handled one at a time, each after a one-second pause. A failure on one page never stops
        /// the loop.
        /// </summary>
        public async Task SaveToCsv(FindTask findTask, Action<string> addToLog = null)
        {
            var config = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                Delimiter = ",",
                ShouldQuote = (args) => true,
            };

            using (var writerGood = new StreamWriter(findTask.PathResponses, append: false, encoding: Encoding.GetEncoding("windows-1251")))
            {
                using (var csv = new CsvWriter(writerGood, config))
                {
                    // DateTime fields are written day.month.year, then hour:minute:second on a
                    // 24-hour clock.
                    var options = new TypeConverterOptions { Formats = new[] { "dd.MM.yyyy HH:mm:ss" } };
                    csv.Context.TypeConverterOptionsCache.AddOptions<DateTime>(options);
                    // The first line is the literal sep= hint, left unquoted because the second
                    // argument turns quoting off despite ShouldQuote. Spreadsheet applications
                    // that honour it use a comma as the delimiter; other CSV readers see it as an
                    // extra first row.
                    csv.WriteField("sep=,", false);
                    csv.NextRecord();

                    // An empty typed list makes CsvHelper write only the header row for that row
                    // type. Later rows use WriteRecord plus NextRecord so they line up with these
                    // columns.
                    if (findTask.FindType == FindType.Summary || findTask.FindType == FindType.Detail)
                    {
                        csv.WriteRecords(new List<ResponseItemTableRow>());
                    }
                    else if (findTask.FindType == FindType.Sources)
                    {
                        csv.WriteRecords(new List<SourceTableRow>());
                    }

                    // counter adds up the ids of pages that reach the progress step at the end of
                    // the loop body, and i numbers those pages.
                    int counter = 0;
                    int i = 0;

                    foreach (var page in findTask.RequestsList)
                    {
                        // Null or empty pages are skipped with no delay and no progress line.
                        if (page == null || page.Count == 0) 
                            continue;

                        // A one-second pause comes before every page's first request, so N pages
                        // take at least N seconds.
                        await Task.Delay(1000);
                        var req = new FindReq()
                        {
                            Requests = page,
                            FindType = findTask.FindType.ToString(),
                            CountryType = findTask.CountryType.ToString()
                        };

                        // The timing covers the request, any retries with their pauses, and
                        // writing the rows.
                        var watch = Stopwatch.StartNew();

                        try
                        {
                            IFind find = null;

                            try
                            {
                                find = await FindMass(req);
                            }
                            catch (Exception ex)
                            {
                                // After a failed first call, up to three more attempts follow,
                                // each one second apart, and the loop stops at the first non-null
                                // result. The log numbers them 2 to 4, counting the first call as
                                // attempt 1. Each failed retry logs the message of the first
                                // exception, held in ex.
                                for (int ii = 1; ii < 4 && find == null; ii++)
                                {
                                    try
                                    {
                                        await Task.Delay(1000);
                                        addToLog?.Invoke($"Повторный запрос №{ii + 1}");
                                        Console.WriteLine($"Повторный запрос №{ii + 1}");
                                        find = await FindMass(req);
                                    }
                                    catch (Exception)
                                    {
                                        addToLog?.Invoke(ex.Message);
                                        Console.WriteLine(ex.Message);
                                    }
                                }
                            }

                            // find is null either when all four attempts threw or when FindMass
                            // returned null without throwing. Each id of the page then gets a row
                            // built from an empty item, so the id still appears in the output. The
                            // continue skips the progress step at the end of the loop body, so
                            // this page adds nothing to counter or i.
                            if (find == null)
                            {
                                foreach (var id in page)
                                {
                                    if (findTask.FindType == FindType.Summary || findTask.FindType == FindType.Detail)
                                    {
                                        csv.WriteRecord(new ResponseItemTableRow(new ResponseItem(), id, 100));
                                    }
                                    else if (findTask.FindType == FindType.Sources)
                                    {
                                        csv.WriteRecord(new SourceTableRow(new Source(), id));
                                    }
                                    csv.NextRecord();
                                }
                                continue;
                            }

                            if (find is FindResp findResp)
                            {
                                // A reply with null or empty Responses writes no rows but still
                                // goes on to the invalid-id step below.
                                if (findResp.Responses?.Count > 0)
                                {
                                    if (findTask.FindType == FindType.Summary)
                                    {
                                        foreach (var resp in findResp.Responses)
                                        {
                                            // Summary writes exactly one row per query, built from
                                            // its first item, or from null when the item list is
                                            // null or empty.
                                            csv.WriteRecord(new ResponseItemTableRow(resp.Responses?.FirstOrDefault(), resp.Query, 100));
                                            csv.NextRecord();
                                        }
                                    }
                                    else if (findTask.FindType == FindType.Detail)
                                    {
                                        foreach (var resp in findResp.Responses)
                                        {
                                            // Detail writes one row per item. A query with an
                                            // empty or null item list produces no row.
                                            foreach (var item in resp.Responses ?? new List<ResponseItem>())
                                            {
                                                csv.WriteRecord(new ResponseItemTableRow(item, resp.Query, 100));
                                                csv.NextRecord();
                                            }
                                        }
                                    }
                                }
                            }
                            else if (find is FindSourceResp findSourceResp)
                            {
                                if (findSourceResp.Responses?.Count > 0)
                                {
                                    foreach (var resp in findSourceResp.Responses)
                                    {
                                        // Writes one row per source; a query with no sources
                                        // writes nothing.
                                        foreach (var s in resp.Responses ?? new List<Source>())
                                        {
                                            csv.WriteRecord(new SourceTableRow(s, resp.Query));
                                            csv.NextRecord();
                                        }
                                    }
                                }
                            }

                            // Ids the service returned as invalid are appended one per line. The
                            // file is opened and closed per page, and appending keeps lines from
                            // earlier pages and earlier runs.
                            if (find.NotValidRequests?.Count > 0)
                            {
                                using (var writerBad = new StreamWriter(findTask.PathNotValidRequests, append: true))
                                {
                                    foreach (var item in find.NotValidRequests)
                                    {
                                        writerBad.WriteLine(item);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any other failure in the batch, such as a malformed response, is
                            // logged; the page still counts as processed and the loop moves on.
                            addToLog?.Invoke(ex.Message);
                            Console.WriteLine(ex.Message);
                        }

                        // Reached after success or after an exception caught above, so the page
                        // size is counted even when its rows were lost. For example, pages of 500,
                        // 500 and 120 end with counter 1120 if none took the null path.
                        counter += page.Count;
                        i++;

                        watch.Stop();

                        // The progress line shows the page number, cumulative ids, total unique
                        // ids, this page's size and its elapsed milliseconds.
                        addToLog?.Invoke($"{i}. {counter.ToStringWithSpaces()}/{findTask.Requests.Count.ToStringWithSpaces()} ({page.Count} => {watch.ElapsedMilliseconds}ms)");
                        Console.WriteLine($"{i}. {counter.ToStringWithSpaces()}/{findTask.Requests.Count.ToStringWithSpaces()} ({page.Count} => {watch.ElapsedMilliseconds}ms)");
                    }

                    // The total can be lower than Requests.Count when some pages took the
                    // null-result path.
                    addToLog?.Invoke($"Обработано: {counter.ToStringWithSpaces()}");
                    Console.WriteLine($"Обработано: {counter.ToStringWithSpaces()}");
                }
            }
        }

        /// <summary>
        /// Writes each row as a JSON object on its own line, with the same paging, pause, retry,
        /// placeholder and invalid-id handling as SaveToCsv. The file is opened for appending, so
        /// lines from an earlier run on the same path stay ahead of the new ones, and no header
        /// line is written.
        /// </summary>
        public async Task SaveToJson(FindTask findTask, Action<string> addToLog = null)
        {
            using (var writerGood = new StreamWriter(findTask.PathResponses, append: true))
            {
                int counter = 0;
                int i = 0;

                foreach (var page in findTask.RequestsList)
                {
                    if (page == null || page.Count == 0) 
                        continue;

                    await Task.Delay(1000);
                    var req = new FindReq()
                    {
                        Requests = page,
                        FindType = findTask.FindType.ToString(),
                        CountryType = findTask.CountryType.ToString()
                    };

                    var watch = Stopwatch.StartNew();

                    try
                    {
                        IFind find = null;

                        try
                        {
                            find = await FindMass(req);
                        }
                        catch (Exception ex)
                        {
                            for (int ii = 1; ii < 4 && find == null; ii++)
                            {
                                try
                                {
                                    await Task.Delay(1000);
                                    addToLog?.Invoke($"Повторный запрос №{ii + 1}");
                                    Console.WriteLine($"Повторный запрос №{ii + 1}");
                                    find = await FindMass(req);
                                }
                                catch (Exception)
                                {
                                    addToLog?.Invoke(ex.Message);
                                    Console.WriteLine(ex.Message);
                                }
                            }
                        }

                        // One placeholder object per id of a failed page. As in SaveToCsv, the
                        // continue skips the counter and progress update.
                        if (find == null)
                        {
                            foreach (var id in page)
                            {
                                if (findTask.FindType == FindType.Summary || findTask.FindType == FindType.Detail)
                                {
                                    var responseItemTable = new ResponseItemTableRow(new ResponseItem(), id, 100);
                                    writerGood.WriteLine(JsonConvert.SerializeObject(responseItemTable));
                                }
                                else if (findTask.FindType == FindType.Sources)
                                {
                                    var sourceTable = new SourceTableRow(new Source(), id);
                                    writerGood.WriteLine(JsonConvert.SerializeObject(sourceTable));
                                }
                            }
                            continue;
                        }

                        if (find is FindResp findResp)
                        {
                            if (findResp.Responses?.Count > 0)
                            {
                                if (findTask.FindType == FindType.Summary)
                                {
                                    foreach (var resp in findResp.Responses)
                                    {
                                        // Same rule as the Summary branch in SaveToCsv: one object
                                        // per query from its first item or from null.
                                        var respItemTable = new ResponseItemTableRow(resp.Responses?.FirstOrDefault(), resp.Query, 100);
                                        writerGood.WriteLine(JsonConvert.SerializeObject(respItemTable));
                                    }
                                }
                                else if (findTask.FindType == FindType.Detail)
                                {
                                    foreach (var resp in findResp.Responses)
                                    {
                                        foreach (var item in resp.Responses ?? new List<ResponseItem>())
                                        {
                                            var respItemTable = new ResponseItemTableRow(item, resp.Query, 100);
                                            writerGood.WriteLine(JsonConvert.SerializeObject(respItemTable));
                                        }
                                    }
                                }
                            }
                        }
                        else if (find is FindSourceResp findSourceResp)
                        {
                            if (findSourceResp.Responses?.Count > 0)
                            {
                                foreach (var resp in findSourceResp.Responses)
                                {
                                    foreach (var s in resp.Responses ?? new List<Source>())
                                    {
                                        var sourceTable = new SourceTableRow(s, resp.Query);
                                        writerGood.WriteLine(JsonConvert.SerializeObject(sourceTable));
                                    }
                                }
                            }
                        }

                        // Invalid ids go to the same text file, and in the same way, as in
                        // SaveToCsv.
                        if (find.NotValidRequests?.Count > 0)
                        {
                            using (var writerBad = new StreamWriter(findTask.PathNotValidRequests, append: true))
                            {
                                foreach (var item in find.NotValidRequests)
                                {
                                    writerBad.WriteLine(item);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        addToLog?.Invoke(ex.Message);
                        Console.WriteLine(ex.Message);
                    }

                    counter += page.Count;
                    i++;

                    watch.Stop();

                    addToLog?.Invoke($"{i}. {counter.ToStringWithSpaces()}/{findTask.Requests.Count.ToStringWithSpaces()} ({page.Count} => {watch.ElapsedMilliseconds}ms)");
                    Console.WriteLine($"{i}. {counter.ToStringWithSpaces()}/{findTask.Requests.Count.ToStringWithSpaces()} ({page.Count} => {watch.ElapsedMilliseconds}ms)");
                }

                addToLog?.Invoke($"Обработано: {counter.ToStringWithSpaces()}");
                Console.WriteLine($"Обработано: {counter.ToStringWithSpaces()}");
            }
        }

        /// <summary>
        /// First creates the workbook through Extensions.ExcelFileCreate with an empty row list and
        /// the mode name. Then each page's rows are collected into one list and added with a single
        /// ExcelFileAppendData call. Unlike the CSV and JSON paths, this one drops null ids, null
        /// items and, under Summary, queries whose item list is null.
        /// </summary>
        public async Task SaveToXlsx(FindTask findTask, Action<string> addToLog = null)
        {
            if (findTask.FindType == FindType.Summary || findTask.FindType == FindType.Detail)
            {
                await Extensions.ExcelFileCreate(new List<ResponseItemTableRow>(), findTask.PathResponses, findTask.FindType.ToString());
            }
            else if (findTask.FindType == FindType.Sources)
            {
                await Extensions.ExcelFileCreate(new List<SourceTableRow>(), findTask.PathResponses, findTask.FindType.ToString());
            }

            int counter = 0;
            int i = 0;

            foreach (var page in findTask.RequestsList)
            {
                if (page == null || page.Count == 0) 
                    continue;

                await Task.Delay(1000);
                var req = new FindReq()
                {
                    Requests = page,
                    FindType = findTask.FindType.ToString(),
                    CountryType = findTask.CountryType.ToString(),
                };

                var watch = Stopwatch.StartNew();
                try
                {
                    IFind find = null;

                    try
                    {
                        find = await FindMass(req);
                    }
                    catch (Exception ex)
                    {
                        for (int ii = 1; ii < 4 && find == null; ii++)
                        {
                            try
                            {
                                await Task.Delay(1000);
                                addToLog?.Invoke($"Повторный запрос №{ii + 1}");
                                Console.WriteLine($"Повторный запрос №{ii + 1}");
                                find = await FindMass(req);
                            }
                            catch (Exception)
                            {
                                addToLog?.Invoke(ex.Message);
                                Console.WriteLine(ex.Message);
                            }
                        }
                    }

                    // Any mode other than Summary or Detail gets Source placeholder rows here,
                    // while the CSV and JSON paths write nothing for such a mode. The continue
                    // again skips the progress count.
                    if (find == null)
                    {
                        if (findTask.FindType == FindType.Summary || findTask.FindType == FindType.Detail)
                        {
                            var responseItemTables = new List<ResponseItemTableRow>();
                            foreach (var id in page)
                            {
                                if (id != null)
                                {
                                    responseItemTables.Add(new ResponseItemTableRow(new ResponseItem(), id, 100));
                                }
                            }
                            await Extensions.ExcelFileAppendData(responseItemTables, findTask.PathResponses, findTask.FindType.ToString());
                        }
                        else
                        {
                            var sourceResults = new List<SourceTableRow>();
                            foreach (var id in page)
                            {
                                if (id != null)
                                {
                                    sourceResults.Add(new SourceTableRow(new Source(), id));
                                }
                            }
                            await Extensions.ExcelFileAppendData(sourceResults, findTask.PathResponses, findTask.FindType.ToString());
                        }
                        continue;
                    }

                    if (find is FindResp findResp)
                    {
                        if (findResp.Responses?.Count > 0)
                        {
                            if (findTask.FindType == FindType.Summary)
                            {
                                var responseItemTables = new List<ResponseItemTableRow>();
                                foreach (var resp in findResp.Responses)
                                {
                                    // A query with a null item list gets no row, while an empty
                                    // list still yields one row built from FirstOrDefault's null.
                                    if (resp.Responses != null)
                                    {
                                        responseItemTables.Add(new ResponseItemTableRow(resp.Responses.FirstOrDefault(), resp.Query, 100));
                                    }
                                }
                                await Extensions.ExcelFileAppendData(responseItemTables, findTask.PathResponses, findTask.FindType.ToString());
                            }
                            else if (findTask.FindType == FindType.Detail)
                            {
                                var responseItemTables = new List<ResponseItemTableRow>();
                                foreach (var resp in findResp.Responses)
                                {
                                    foreach (var item in resp.Responses ?? new List<ResponseItem>())
                                    {
                                        if (item != null)
                                        {
                                            responseItemTables.Add(new ResponseItemTableRow(item, resp.Query, 100));
                                        }
                                    }
                                }
                                await Extensions.ExcelFileAppendData(responseItemTables, findTask.PathResponses, findTask.FindType.ToString());
                            }
                        }
                    }
                    else if (find is FindSourceResp findSourceResp)
                    {
                        if (findSourceResp.Responses?.Count > 0)
                        {
                            var sourceResults = new List<SourceTableRow>();
                            foreach (var resp in findSourceResp.Responses)
                            {
                                foreach (var s in resp.Responses ?? new List<Source>())
                                {
                                    if (s != null)
                                    {
                                        sourceResults.Add(new SourceTableRow(s, resp.Query));
                                    }
                                }
                            }
                            await Extensions.ExcelFileAppendData(sourceResults, findTask.PathResponses, findTask.FindType.ToString());
                        }
                    }

                    // Invalid ids are appended to the text file exactly as in the other save
                    // methods.
                    if (find.NotValidRequests?.Count > 0)
                    {
                        using (var writerBad = new StreamWriter(findTask.PathNotValidRequests, append: true))
                        {
                            foreach (var item in find.NotValidRequests)
                            {
                                writerBad.WriteLine(item);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    addToLog?.Invoke(ex.Message);
                    Console.WriteLine(ex.Message);
                }

                // As in SaveToCsv, this counts pages that ended in a caught exception but not
                // pages that took the null-result path above.
                counter += page.Count;
                i++;

                watch.Stop();

                addToLog?.Invoke($"{i}. {counter.ToStringWithSpaces()}/{findTask.Requests.Count.ToStringWithSpaces()} ({page.Count} => {watch.ElapsedMilliseconds}ms)");

                Console.WriteLine($"{i}. {counter.ToStringWithSpaces()}/{findTask.Requests.Count.ToStringWithSpaces()} ({page.Count} => {watch.ElapsedMilliseconds}ms)");
            }

            addToLog?.Invoke($"Обработано: {counter.ToStringWithSpaces()}");
            Console.WriteLine($"Обработано: {counter.ToStringWithSpaces()}");
        }

    }





}
