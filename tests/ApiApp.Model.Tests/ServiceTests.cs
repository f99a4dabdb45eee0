/*
 * Runs MainController against StubServer, hosted in the test process on a free loopback port. The
 * fixture starts the stub once for the class and disposes of it afterwards. Each test's
 * constructor points both Globals addresses at that port and sets the key. LoadTask writes the
 * same four identifiers every time and loads them as a RU task, so the data the stub reads from
 * data.json decides which of them have records or sources. The tests cover the limit check, the
 * parsing of batch answers, the three output formats, and retries against a port with nothing
 * listening.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using ApiApp.Model.Controllers;
using ApiApp.Model.Enums;
using ApiApp.Model.Implementation.Requests;
using ApiApp.Model.Implementation.Responses;
using ApiApp.Model.Implementation.Tasks;
using ApiStub;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using OfficeOpenXml;

namespace ApiApp.Model.Tests
{
    public class StubFixture : IAsyncLifetime
    {
        /// <summary>
        /// Kept so DisposeAsync can stop the host that InitializeAsync started.
        /// </summary>
        WebApplication app;

        public int Port { get; set; }

        public async Task InitializeAsync()
        {
            // Port 0 lets the system pick a free port, and the logging argument keeps test output
            // down to warnings.
            app = StubServer.Create(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
            await app.StartAsync();
            // The real port is read from app.Urls only after StartAsync, once the server has bound
            // its address.
            Port = new Uri(app.Urls.First()).Port;
        }

        public async Task DisposeAsync()
        {
            await app.DisposeAsync();
        }
    }

    public class ServiceTests : IClassFixture<StubFixture>
    {
        readonly MainController controller = new MainController();

        public ServiceTests(StubFixture stub)
        {
            // xUnit builds a new instance for each test, so this runs before every test.
            // UriBuilder swaps only the port and keeps the scheme, host and path. The reset also
            // undoes what earlier tests changed: the key swaps in the limit test and the dead
            // search port in the retry test.
            Globals.UrlAcco = new UriBuilder(Globals.UrlAcco) { Port = stub.Port }.ToString();
            Globals.UrlSearch = new UriBuilder(Globals.UrlSearch) { Port = stub.Port }.ToString();
            Globals.ApiKey = "demo-key";
        }

        Task<FindTask> LoadTask(FindType findType, SaveFormat saveFormat)
        {
            // "77 00" holds a space, which the stub puts into NotValidRequests; 7700000009 passes
            // that check but has no entry in the stub's data.
            var path = FindTaskTests.WriteIds("7700000001", "7700000002", "7700000009", "77 00");
            return controller.GetFindTaskFromFile(new FindTask { Path = path, FindType = findType, CountryType = CountryType.RU, SaveFormat = saveFormat });
        }

        [Fact]
        public async Task CheckFindTaskUser_RefusesTaskOverTheAccountLimit()
        {
            var findTask = await LoadTask(FindType.Detail, SaveFormat.Csv);
            // The stub's data is expected to give demo-key a limit of 1000, enough for the three
            // valid identifiers.
            Assert.Equal(1000, (await controller.CheckFindTaskUser(findTask)).User.ApiQueryLimit);

            foreach (var key in new[] { "small-key", "unknown-key" })
            {
                // Each of these keys is expected to fail the check with the same message,
                // whichever answer the stub gives it.
                Globals.ApiKey = key;
                var error = await Assert.ThrowsAsync<Exception>(() => controller.CheckFindTaskUser(findTask));
                Assert.Equal(ErrorConstants.CountIdentNotAllowToUserRu, error.Message);
            }
        }

        [Fact]
        public async Task FindMass_ParsesTheAnswerOfTheFindType()
        {
            // Detail is expected to come back as FindResp. The stub leaves "77 00" out of
            // Responses, so Single finds the one valid query.
            var detail = Assert.IsType<FindResp>(await controller.FindMass(new FindReq { Requests = new List<string> { "7700000001", "77 00" }, FindType = "Detail", CountryType = "RU" }));
            Assert.Equal(new[] { "ООО Ромашка", "ООО Ромашка-Сервис" }, detail.Responses.Single().Responses.Select(o => o.Name));
            Assert.Equal(new[] { "77 00" }, detail.NotValidRequests);

            // Sources is expected to come back as FindSourceResp.
            var sources = Assert.IsType<FindSourceResp>(await controller.FindMass(new FindReq { Requests = new List<string> { "7700000002" }, FindType = "Sources", CountryType = "RU" }));
            Assert.Equal(new[] { "http://registry.example/7700000002", "http://trade.example/7700000002" }, sources.Responses.Single().Responses.Select(o => o.Url));

            // One identifier more than a batch holds, 101 with the default, is expected to be
            // refused by FindMass with ErrorConstants' message.
            var tooMany = Enumerable.Range(0, Globals.MaxQueryCountInOneQuery + 1).Select(o => "id" + o).ToList();
            var error = await Assert.ThrowsAsync<Exception>(() => controller.FindMass(new FindReq { Requests = tooMany, FindType = "Detail", CountryType = "RU" }));
            Assert.Equal(ErrorConstants.CountIdentNotValidRu, error.Message);
        }

        [Fact]
        public async Task SaveToCsv_WritesRowsInWindows1251()
        {
            var findTask = await LoadTask(FindType.Detail, SaveFormat.Csv);
            await controller.SaveToCsv(findTask);

            // On .NET, Encoding.GetEncoding finds windows-1251 only after
            // CodePagesEncodingProvider has been registered.
            var lines = File.ReadAllLines(findTask.PathResponses, Encoding.GetEncoding("windows-1251"));
            // Five lines: the sep line naming the delimiter for Excel, the quoted header, two
            // records for 7700000001 and one for 7700000002; 7700000009 adds no line.
            Assert.Equal(5, lines.Length);
            Assert.Equal("sep=,", lines[0]);
            Assert.Equal("\"Query\",\"Name\",\"Description\",\"Date\"", lines[1]);
            // Dates appear as dd.MM.yyyy HH:mm:ss, and the comma inside the description stays
            // within its quotes.
            Assert.Equal("\"7700000001\",\"ООО Ромашка\",\"Оптовая торговля цветами, Москва\",\"05.03.2024 14:07:09\"", lines[2]);
            // The second record's description is longer than a cell keeps: 100 characters stay.
            Assert.EndsWith("когда компания занималась доста\",\"20.11.2021 09:30:00\"", lines[3]);
            Assert.StartsWith("\"7700000002\",\"АО Василёк\"", lines[4]);
            Assert.Equal(new[] { "77 00" }, File.ReadAllLines(findTask.PathNotValidRequests));

            // 7700000009 is unknown to the service, which answers it with a null list.
            var sources = await LoadTask(FindType.Sources, SaveFormat.Csv);
            // The Sources run is expected to get through that null list, still writing "77 00" to
            // its own file.
            await controller.SaveToCsv(sources);
            Assert.Equal(new[] { "77 00" }, File.ReadAllLines(sources.PathNotValidRequests));
        }

        [Fact]
        public async Task SaveToXlsx_WritesSheetOfTheFindType()
        {
            var findTask = await LoadTask(FindType.Sources, SaveFormat.Xlsx);
            await controller.SaveToXlsx(findTask);

            using (var package = new ExcelPackage(new FileInfo(findTask.PathResponses)))
            {
                // The sheet is looked up by the FindType's name.
                var sheet = package.Workbook.Worksheets["Sources"];
                Assert.Equal(new[] { "Query", "Name", "Url", "Date" }, Enumerable.Range(1, 4).Select(o => sheet.Cells[1, o].Text));
                // Header plus three source rows: one for 7700000001 and two for 7700000002, with
                // none for 7700000009.
                Assert.Equal(4, sheet.Dimension.End.Row);
                Assert.Equal(new[] { "7700000001", "7700000002", "7700000002" }, Enumerable.Range(2, 3).Select(o => sheet.Cells[o, 1].Text));
                Assert.Equal("http://trade.example/7700000002", sheet.Cells[4, 3].Text);
                Assert.Equal(new DateTime(2022, 1, 10, 8, 15, 0), sheet.Cells[4, 4].GetValue<DateTime>());
                // The cell keeps a DateTime value and shows it with the format that WriteRows in
                // Extensions sets on dates.
                Assert.Equal("dd.MM.yyyy HH:mm:ss", sheet.Cells[4, 4].Style.Numberformat.Format);
            }
            Assert.Equal(new[] { "77 00" }, File.ReadAllLines(findTask.PathNotValidRequests));

            var detail = await LoadTask(FindType.Detail, SaveFormat.Xlsx);
            await controller.SaveToXlsx(detail);
            using (var package = new ExcelPackage(new FileInfo(detail.PathResponses)))
            {
                // Detail also ends at row 4: the header and three records.
                Assert.Equal(4, package.Workbook.Worksheets["Detail"].Dimension.End.Row);
            }
        }

        [Fact]
        public async Task SaveToJson_WritesFirstRecordOfEachQueryForSummary()
        {
            // Summary is expected to write one JSON object per line, one line per valid query.
            var findTask = await LoadTask(FindType.Summary, SaveFormat.Json);
            await controller.SaveToJson(findTask);

            var rows = File.ReadAllLines(findTask.PathResponses).Select(JObject.Parse).ToList();
            Assert.Equal(new[] { "7700000001", "7700000002", "7700000009" }, rows.Select(o => (string)o["Query"]));
            // 7700000009 has no record, so its row has only Query set, and the missing Name casts
            // to null.
            Assert.Equal(new[] { "ООО Ромашка", "АО Василёк", null }, rows.Select(o => (string)o["Name"]));
            Assert.Equal(new[] { "77 00" }, File.ReadAllLines(findTask.PathNotValidRequests));
        }

        [Fact]
        public async Task SaveToJson_WritesPlaceholderRowsWhenEveryAttemptFails()
        {
            // Binding port 0 and then stopping leaves a port that was free a moment ago, so the
            // search address points where nothing listens.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            Globals.UrlSearch = new UriBuilder(Globals.UrlSearch) { Port = ((IPEndPoint)closed.LocalEndpoint).Port }.ToString();
            closed.Stop();
            var findTask = await LoadTask(FindType.Detail, SaveFormat.Json);
            var log = new List<string>();

            // log.Add collects the progress messages that SaveToJson reports.
            await controller.SaveToJson(findTask, log.Add);

            // Even when every request fails, the test expects one row per loaded identifier, in
            // order.
            Assert.Equal(findTask.Requests, File.ReadAllLines(findTask.PathResponses).Select(o => (string)JObject.Parse(o)["Query"]));
            // The test expects exactly the retry messages numbered 2, 3 and 4.
            Assert.Equal(new[] { "Повторный запрос №2", "Повторный запрос №3", "Повторный запрос №4" }, log.Where(o => o.StartsWith("Повторный запрос")));
        }
    }
}
