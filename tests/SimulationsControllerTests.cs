using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace EvneDor.Tests
{
    public class SimulationsControllerTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly HttpClient _Client;

        public SimulationsControllerTests(WebApplicationFactory<Program> factory)
        {
            _Client = factory.CreateClient();
        }

        private async Task<JsonNode> Post(string action, int status, string text, string chat)
        {
            var response = await _Client.PostAsJsonAsync("api/Simulations/" + action,
                new { Status = status, Text = text, Username = "u", Chatusername = chat });
            response.EnsureSuccessStatusCode();
            return JsonNode.Parse(await response.Content.ReadAsStringAsync());
        }

        private static string FirstText(JsonNode reply) => (string)reply["answers"][0]["text"]["text"];

        private static int Status(JsonNode reply) => (int)reply["parameters"]["status"];

        [Fact]
        public async Task Create_AsksForEachAnswerAndSummarisesWhatWasStored()
        {
            string chat = Guid.NewGuid().ToString();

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
            Assert.Contains("Usuarios: 3<br>Recargas: 100,50<br>Compras: 2", FirstText(reply));
            Assert.Equal("Si", (string)reply["question"]["list"]["options"][0]["value"]);
            Assert.Equal("No", (string)reply["question"]["list"]["options"][1]["value"]);
        }

        [Fact]
        public async Task Create_NonNumericUserCount_EndsTheFlowWithAnError()
        {
            var reply = await Post("Create", 1, "tres", Guid.NewGuid().ToString());

            Assert.Equal(-1, Status(reply));
            Assert.StartsWith("Ocurrio un error en el flujo", FirstText(reply));
        }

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
    }
}
