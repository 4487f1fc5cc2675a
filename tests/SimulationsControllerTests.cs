using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using OfficeOpenXml;
using Xunit;

namespace EvneDor.Tests
{
    /// <summary>
    /// The app as Program starts it, with both API hosts pointed at the event API's stand-in on loopback.
    /// </summary>
    public class AppFixture : IAsyncLifetime
    {
        private WebApplication _Stub;

        public WebApplicationFactory<Program> Factory { get; private set; }

        public async Task InitializeAsync()
        {
            _Stub = EventApi.Server.Create(new[] { "--urls", "http://127.0.0.1:0" });
            await _Stub.StartAsync();
            // With port 0 the OS picks a free port, so the bound address is known only after
            // StartAsync has run.
            string url = _Stub.Urls.First();
            Factory = new WebApplicationFactory<Program>().WithWebHostBuilder(b => b
                .UseSetting("LoadTargetApi", url)
                .UseSetting("EventPayApi", url));
        }

        public async Task DisposeAsync()
        {
            Factory.Dispose();
            await _Stub.DisposeAsync();
        }
    }

    public class SimulationsControllerTests : IClassFixture<AppFixture>
    {
        private readonly HttpClient _Client;

        public SimulationsControllerTests(AppFixture fixture)
        {
            _Client = fixture.Factory.CreateClient();
        }

        /// <summary>
        /// Username is always "u". EnsureSuccessStatusCode throws on a non-2xx reply, so any reply
        /// a test reads also came back as a success.
        /// </summary>
        private async Task<JsonNode> Post(string action, int status, string text, string chat)
        {
            var response = await _Client.PostAsJsonAsync("api/Simulations/" + action,
                new { Status = status, Text = text, Username = "u", Chatusername = chat });
            response.EnsureSuccessStatusCode();
            return JsonNode.Parse(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Names are read in camelCase, the form in which the app's JSON output writes Return's
        /// members (Answers becomes answers).
        /// </summary>
        private static string FirstText(JsonNode reply) => (string)reply["answers"][0]["text"]["text"];

        private static int Status(JsonNode reply) => (int)reply["parameters"]["status"];

        /// <summary>
        /// The byte[] content arrives base64-encoded, as System.Text.Json writes byte arrays. The
        /// name is checked first, so a wrong answer index fails on the name.
        /// </summary>
        private static byte[] File(JsonNode reply, int answer, string fileName)
        {
            Assert.Equal(fileName, (string)reply["answers"][answer]["file"]["fileName"]);
            return Convert.FromBase64String((string)reply["answers"][answer]["file"]["content"]);
        }

        /// <summary>
        /// Reads a text file as comma-separated lines, dropping empty ones so that a trailing
        /// newline adds no row. The tests read index 1 as an HTTP status and index 2 as a user id.
        /// </summary>
        private static string[][] Rows(JsonNode reply, int answer, string fileName) =>
            System.Text.Encoding.UTF8.GetString(File(reply, answer, fileName))
                .Split('\n', StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Split(','))
                .ToArray();

        [Fact]
        public async Task Create_AsksForEachAnswerAndSummarisesWhatWasStored()
        {
            string chat = Guid.NewGuid().ToString();

            // Status 0 starts the flow. Each reply's status is the one to send with the next
            // answer, as the following calls do.
            var reply = await Post("Create", 0, null, chat);
            Assert.Equal(1, Status(reply));
            Assert.Equal("¿Cuántos usuarios anónimos deseas generar?", FirstText(reply));
            Assert.Equal("Ejemplo 150", (string)reply["question"]["input"]["text"]["placeholder"]);

            reply = await Post("Create", 1, "3", chat);
            Assert.Equal(2, Status(reply));
            Assert.StartsWith("Escriba el monto de la recarga", FirstText(reply));
            Assert.Equal("Ejemplo 1000,40,500", (string)reply["question"]["input"]["text"]["placeholder"]);

            reply = await Post("Create", 2, "100,50", chat);
            Assert.Equal(3, Status(reply));
            Assert.Equal("¿Cuántos compras se realizaran por usuario?", FirstText(reply));

            reply = await Post("Create", 3, "2", chat);
            Assert.Equal(4, Status(reply));
            // After step 3 the reply sums up the three stored answers and offers Si or No before
            // anything runs.
            Assert.Contains("Usuarios: 3<br>Recargas: 100,50<br>Compras: 2", FirstText(reply));
            Assert.Equal("Si", (string)reply["question"]["list"]["options"][0]["value"]);
            Assert.Equal("No", (string)reply["question"]["list"]["options"][1]["value"]);
        }

        [Fact]
        public async Task Create_NonNumericUserCount_EndsTheFlowWithAnError()
        {
            // A non-numeric count ends the flow with status -1 inside a successful reply, not with
            // an HTTP error.
            var reply = await Post("Create", 1, "tres", Guid.NewGuid().ToString());

            Assert.Equal(-1, Status(reply));
            Assert.StartsWith("Ocurrio un error en el flujo", FirstText(reply));
        }

        /// <summary>
        /// Status 9 lies past Create's steps and ends the flow, just as answering No at step 5
        /// does.
        /// </summary>
        [Theory]
        [InlineData("Create", 4, "No", 5, "De acuerdo, la prueba no sera realizada")]
        [InlineData("Create", 5, "Si", 1, "¿Cuántos usuarios anónimos deseas generar?")]
        [InlineData("Create", 5, "No", -1, "Flujo finalizado")]
        [InlineData("Create", 9, null, -1, "Flujo finalizado")]
        [InlineData("GenerateUsers", 0, null, 1, "¿Cuántos usuarios anónimos deseas generar?")]
        [InlineData("GenerateUsers", 2, "Si", 1, "¿Cuántos usuarios anónimos deseas generar?")]
        [InlineData("GenerateUsers", 2, "No", -1, "Flujo finalizado")]
        public async Task Steps_WithoutCallsOut_AnswerAsTheFlowSays(string action, int status, string text, int nextStatus, string answer)
        {
            var reply = await Post(action, status, text, Guid.NewGuid().ToString());

            Assert.Equal(nextStatus, Status(reply));
            Assert.StartsWith(answer, FirstText(reply));
        }

        [Theory]
        [InlineData("500", 0, 3, 200)]
        [InlineData("100", 6, 3, 422)]
        [InlineData("500,40", 0, 6, 200)]
        public async Task Create_StressTest_AnswersTheResultFilesAndTheErrorCount(string amounts, int errors, int recharges, int purchaseCode)
        {
            string chat = Guid.NewGuid().ToString();
            // Steps 1 to 3 store the answers for this chat, and the step-4 "Si" then runs the
            // stress test with them.
            await Post("Create", 1, "3", chat);
            await Post("Create", 2, amounts, chat);
            await Post("Create", 3, "2", chat);

            var reply = await Post("Create", 4, "Si", chat);

            // Answer 0 is the summary text and answers 1 to 3 are the result files.
            Assert.Contains("Errores generados: " + errors + "<br>", FirstText(reply));
            Assert.Equal(5, Status(reply));
            var users = Rows(reply, 1, "Usuarios.txt");
            Assert.Equal(3, users.Length);
            Assert.All(users, u => Assert.Equal("200", u[1]));
            var recargas = Rows(reply, 2, "Recargas.txt");
            Assert.Equal(recharges, recargas.Length);
            Assert.All(recargas, r => Assert.Equal("200", r[1]));
            // Each recharge row names one of the users created in the same run.
            Assert.All(recargas, r => Assert.Contains(users, u => u[2] == r[2]));
            var compras = Rows(reply, 3, "Compras.txt");
            Assert.Equal(6, compras.Length);
            Assert.All(compras, c => Assert.Equal(purchaseCode.ToString(), c[1]));
        }

        [Fact]
        public async Task GenerateUsers_AnswersOneSpreadsheetRowPerCreatedUser()
        {
            // Status 1 with "3" creates three users in one step and sends the spreadsheet as the
            // second answer.
            var reply = await Post("GenerateUsers", 1, "3", Guid.NewGuid().ToString());

            Assert.Equal(2, Status(reply));
            using (var package = new ExcelPackage(new MemoryStream(File(reply, 1, "Usuarios.xlsx"))))
            {
                var sheet = package.Workbook.Worksheets.First();
                // Dimension.End.Row is the last used row, so the sheet has no header and row n
                // holds user n.
                Assert.Equal(3, sheet.Dimension.End.Row);
                var created = Enumerable.Range(1, 3).Select(row =>
                {
                    Assert.Equal(row.ToString(), sheet.Cells[row, 1].Value);
                    string[] columns = ((string)sheet.Cells[row, 2].Value).Split(',');
                    Assert.True(Guid.TryParse(columns[1], out _));
                    return columns[1];
                }).ToList();
                // Three distinct ids show that each row came from a separate anonymous-user call.
                Assert.Equal(3, created.Distinct().Count());
            }
        }
    }
}
