/*
 * Tests how MainController.GetFindTaskFromFile turns an identifiers file into a FindTask, with no
 * service involved. A helper writes lines to a fresh temporary folder and returns the file path,
 * and ServiceTests reuses it. One test expects blank lines and repeats to be dropped with
 * first-seen order kept, the identifiers paged into batches of Globals.MaxQueryCountInOneQuery,
 * and output paths beside the input named after the file and the FindType. The other expects
 * ErrorConstants messages for a missing file and for a file of blank lines only.
 */
using ApiApp.Model.Controllers;
using ApiApp.Model.Enums;
using ApiApp.Model.Implementation.Tasks;

// Globals is static: the tests that change it must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ApiApp.Model.Tests
{
    public class FindTaskTests
    {
        public static string WriteIds(params string[] lines)
        {
            // Each call gets its own subfolder, so the fixed name ids.txt never collides between
            // calls.
            var path = Path.Combine(Directory.CreateTempSubdirectory("apiapp").FullName, "ids.txt");
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public async Task GetFindTaskFromFile_KeepsDistinctIdentifiersInBatches()
        {
            var ids = Enumerable.Range(1, Globals.MaxQueryCountInOneQuery + 5).Select(o => "id" + o).ToList();
            var path = WriteIds(ids.Concat(new[] { "", "id1" }).ToArray());

            var findTask = await new MainController().GetFindTaskFromFile(new FindTask { Path = path, FindType = FindType.Detail, SaveFormat = SaveFormat.Csv });

            Assert.Equal(ids, findTask.Requests);
            // With the default batch size of 100, the 105 distinct identifiers give batches of 100
            // and 5.
            Assert.Equal(new[] { Globals.MaxQueryCountInOneQuery, 5 }, findTask.RequestsList.Select(o => o.Count));
            Assert.Equal(ids, findTask.RequestsList.SelectMany(o => o));
            Assert.Equal(Path.Combine(Path.GetDirectoryName(path), "ids_Detail_Responses.csv"), findTask.PathResponses);
            Assert.Equal(Path.Combine(Path.GetDirectoryName(path), "ids_Detail_NotValidRequests.txt"), findTask.PathNotValidRequests);
        }

        [Fact]
        public async Task GetFindTaskFromFile_RejectsMissingFileAndFileWithoutIdentifiers()
        {
            var controller = new MainController();

            var missing = await Assert.ThrowsAsync<Exception>(() => controller.GetFindTaskFromFile(new FindTask { Path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt") }));
            Assert.Equal(ErrorConstants.FaileNotFoundRu, missing.Message);

            var empty = await Assert.ThrowsAsync<Exception>(() => controller.GetFindTaskFromFile(new FindTask { Path = WriteIds("", "") }));
            Assert.Equal(ErrorConstants.CountIdentNotValidRu, empty.Message);
        }
    }
}
