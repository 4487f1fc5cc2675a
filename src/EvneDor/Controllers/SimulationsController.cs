/*
 * Runs two chat-bot conversations that load-test the API whose host is held in LoadTargetApi. Each
 * POST carries a Booti message whose Status names the step the user has reached. The reply carries
 * the prompt text, a question (free-text input or a Si/No list) and the next Status, which the
 * client sends back with its next answer. Answers persist between requests as T_Variables rows
 * keyed by chat, user and variable name, so later steps read what earlier ones saved. Create
 * gathers settings and runs batched user, recharge and purchase calls through the ProcessApi
 * helpers; GenerateUsers only creates anonymous users and returns them as a workbook.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using EvneDor.Classes;
using EvneDor.Models;

namespace EvneDor.Controllers
{
    /// <summary>
    /// The [controller] and [action] tokens give the routes api/Simulations/Create and
    /// api/Simulations/GenerateUsers. Both take a JSON body and answer with a Booti.Return built by
    /// hand in every branch.
    /// </summary>
    [ApiController]
    [Route("api/[controller]")]
    public class SimulationsController : ControllerBase
    {
        #region Public Fields

        /// <summary>
        /// Host of the token, the guest login and GenerateUsers' anonymous users; Program sets it
        /// from the setting LoadTargetApi.
        /// </summary>
        public static string LoadTargetApi = "https://api.staging.load-target.example";

        /// <summary>
        /// OAuth client secret and guest account password; Program sets them from the settings
        /// ClientSecret and Password.
        /// </summary>
        public static string ClientSecret;

        /// <summary>
        /// Being static, the value is shared by every request and is read each time a guest login
        /// body is built in either action.
        /// </summary>
        public static string Password;
        #endregion Public Fields

        /// <summary>
        /// Walks a six-state conversation. Step 0 asks for a user count. Step 1 stores UsersQty,
        /// step 2 stores UsersRecharge and step 3 stores UserCompras and shows a summary. Step 4
        /// runs the test when the answer is Si. Step 5 restarts at step 1 or ends. Errors raised
        /// outside the test run reach the outer catch, which ends the flow with Status -1. Every
        /// path, errors included, returns 200 OK so the bot can still show its message.
        /// </summary>
        [HttpPost("[action]")]
        public async Task<IActionResult> Create([FromBody] Classes.Booti.Message Body)
        {
            using Models.EvneDorContext db = new Models.EvneDorContext();

            // Each element becomes one bubble in the reply; the result step adds a text, three
            // files and a closing question, in that order.
            List<Classes.Booti.Return.Message> Messages = new List<Classes.Booti.Return.Message>();

            // Answers, Parameters and Question are filled per step; Question stays null when the
            // flow ends.
            Classes.Booti.Return Response = new Classes.Booti.Return();

            try
            {
                
                // Status is whatever the client echoes from the previous reply's
                // Parameters.Status, so a client that resends an old value repeats that step.
                switch (Body.Status)
                {
                    // Entry point: nothing is read or stored, only the first question is sent.
                    case 0:

                        Messages.Add(new Classes.Booti.Return.Message()
                        {
                            Text = new Classes.Booti.Return.Message._Text() { Text = "¿Cuántos usuarios anónimos deseas generar?" }
                        });

                        Response.Answers = Messages;
                        // Tells the client that its next message, the user count, must come back
                        // with Status 1.
                        Response.Parameters = new Booti.Return.Options() { Status = 1 };
                        // A free-text input with a placeholder, as opposed to the Si/No list used
                        // at steps 3 and later.
                        Response.Question = new Classes.Booti.Return.Entry()
                        {
                            Input = new Classes.Booti.Return.Entry._Input()
                            { 
                                Text = new Classes.Booti.Return.Entry._Input._Text() 
                                { Placeholder = "Ejemplo 150" } 
                            }
                        };

                        return Ok(Response);

                    case 1:

                        // The row is found by chat, user and name together, so two users in one
                        // chat keep separate settings; an existing row is updated rather than
                        // duplicated.
                        var VariableUsuarios = await db.T_Variables.Where(u => u.Chat == Body.Chatusername && u.User == Body.Username && u.Name == "UsersQty").FirstOrDefaultAsync();

                        if (VariableUsuarios == null)
                        {

                            // First answer for this chat and user, so a row is inserted.
                            // Non-numeric text such as "cien" makes Convert.ToInt32 throw a
                            // FormatException, which the outer catch turns into an ended flow.
                            db.T_Variables.Add(new T_Variables()
                            {
                                Chat = Body.Chatusername,
                                User = Body.Username,
                                Name = "UsersQty",
                                Number = Convert.ToInt32(Body.Text)
                            });
                        }
                        else
                        {
                            // Repeat runs overwrite the earlier count, so only the latest answer
                            // is used at step 4.
                            VariableUsuarios.Number = Convert.ToInt32(Body.Text);
                        }

                        // Saved before replying because the next step arrives as a new request
                        // with a new context and must find this row in the database.
                        await db.SaveChangesAsync();

                        Messages.Add(new Classes.Booti.Return.Message()
                        {
                            Text = new Classes.Booti.Return.Message._Text() { Text = "Escriba el monto de la recarga, si seran multiples estos deberan estar separados por comma" }
                        });

                        Response.Answers = Messages;
                        // Next reply is the recharge amount text, handled as step 2.
                        Response.Parameters = new Booti.Return.Options() { Status = 2 };
                        Response.Question = new Classes.Booti.Return.Entry()
                        {
                            Input = new Classes.Booti.Return.Entry._Input()
                            {
                                Text = new Classes.Booti.Return.Entry._Input._Text()
                                { Placeholder = "Ejemplo 1000,40,500" }
                            }
                        };

                        return Ok(Response);

                    case 2:

                        // The amount is kept as raw text, e.g. "1000,40,500", and is neither split
                        // nor validated here; step 4 passes it unchanged to ProcessRechargeAsync.
                        var VariableRecargasMonto = await db.T_Variables.Where(u => u.Chat == Body.Chatusername && u.User == Body.Username && u.Name == "UsersRecharge").FirstOrDefaultAsync();

                        if (VariableRecargasMonto == null)
                        {

                            db.T_Variables.Add(new T_Variables()
                            {
                                Chat = Body.Chatusername,
                                User = Body.Username,
                                Name = "UsersRecharge",
                                Text = Body.Text
                            });
                        }
                        else
                        {
                            // An existing row gets its Text replaced; its Number column is not
                            // touched.
                            VariableRecargasMonto.Text = Body.Text;
                        }

                        // Persisted so that step 3's summary and step 4's run can read it back.
                        await db.SaveChangesAsync();

                        Messages.Add(new Classes.Booti.Return.Message()
                        {
                            Text = new Classes.Booti.Return.Message._Text() { Text = "¿Cuántos compras se realizaran por usuario?" }
                        });

                        Response.Answers = Messages;
                        // Next reply is the number of purchases per user, handled as step 3.
                        Response.Parameters = new Booti.Return.Options() { Status = 3 };
                        Response.Question = new Classes.Booti.Return.Entry()
                        {
                            Input = new Classes.Booti.Return.Entry._Input()
                            {
                                Text = new Classes.Booti.Return.Entry._Input._Text()
                                { Placeholder = "Ejemplo 3" }
                            }
                        };

                        return Ok(Response);

                    case 3:

                        // Stored in Number, so the same FormatException path as step 1 applies to
                        // non-numeric input.
                        var VariableComprasUsuario = await db.T_Variables.Where(u => u.Chat == Body.Chatusername && u.User == Body.Username && u.Name == "UserCompras").FirstOrDefaultAsync();

                        if (VariableComprasUsuario == null)
                        {

                            db.T_Variables.Add(new T_Variables()
                            {
                                Chat = Body.Chatusername,
                                User = Body.Username,
                                Name = "UserCompras",
                                Number = Convert.ToInt32(Body.Text)
                            });
                        }
                        else
                        {
                            VariableComprasUsuario.Number = Convert.ToInt32(Body.Text);
                        }

                        // Saved before the re-reads below so that this request and step 4 see the
                        // same values.
                        await db.SaveChangesAsync();

                        // Reads back the two earlier answers for the summary. If steps 1 or 2
                        // never ran for this chat and user, a lookup returns null, the property
                        // access throws, and the outer catch ends the flow.
                        var VariableRecargas = await db.T_Variables.Where(u => u.Chat == Body.Chatusername && u.User == Body.Username && u.Name == "UsersRecharge").FirstOrDefaultAsync();
                        VariableUsuarios = await db.T_Variables.Where(u => u.Chat == Body.Chatusername && u.User == Body.Username && u.Name == "UsersQty").FirstOrDefaultAsync();

                        // The text uses <br> for line breaks, so the client renders it as HTML.
                        // The purchase count comes straight from this request's text while the
                        // other two come from stored rows.
                        Messages.Add(new Classes.Booti.Return.Message()
                        {
                            Text = new Classes.Booti.Return.Message._Text()
                            {
                                Text = "🙅‍♂️Muy bien, la prueba de estres se realizara con los siguientes parametros" +
                                "<br><br>" +
                                "Usuarios: " + VariableUsuarios.Number.ToString() +
                                "<br>" +
                                "Recargas: " + VariableRecargas.Text +
                                "<br>" +
                                "Compras: " + Body.Text +
                                "<br><br>" +
                                "⚠️¿Le gustaria iniciar con la prueba ahora?⚠️"
                            }
                        });

                        Response.Answers = Messages;
                        // Status 4 with a Si/No list, so the next reply is the confirmation.
                        Response.Parameters = new Booti.Return.Options() { Status = 4 };
                        Response.Question = new Classes.Booti.Return.Entry()
                        {
                            List = new Classes.Booti.Return.Entry._List()
                            {
                                Options = new List<Classes.Booti.Return.Entry._List._Options>()
                                {
                                    new Classes.Booti.Return.Entry._List._Options()
                                    {
                                        // Option values are sent back verbatim as Body.Text, which
                                        // step 4 compares against.
                                        Value = "Si"
                                    },
                                    new Classes.Booti.Return.Entry._List._Options()
                                    {
                                        Value = "No"
                                    }
                                }
                            }
                        };

                        return Ok(Response);

                    case 4:

                        // Exact, case-sensitive match: only "Si" starts the run; "si", "Sí" or any
                        // other text takes the decline branch.
                        if (Body.Text == "Si")
                        {

                            // Failures during the run are caught by this inner catch, not the
                            // outer one, so the user gets Status 5 and can start another test
                            // instead of the flow ending.
                            try
                            {

                                using HttpClient Client = new HttpClient();

                                // 1200 seconds, i.e. 20 minutes, per request. The limit applies to
                                // every call made through this client, including those made by the
                                // ProcessApi helpers, because they receive the same instance.
                                Client.Timeout = TimeSpan.FromSeconds(1200);

                                // Client-credentials request body, serialized to JSON for the
                                // token endpoint.
                                Classes.Simulation.TokenBody DataToken = new Classes.Simulation.TokenBody()
                                {
                                    grant_type = "client_credentials",
                                    client_id = "<client-id>",
                                    client_secret = ClientSecret
                                };

                                HttpContent content = new StringContent(JsonConvert.SerializeObject(DataToken), Encoding.UTF8, "application/json");
                                // Authentication is two-stage: the client-credentials token
                                // authorizes only the guest login, and the guest login's token
                                // then replaces it.
                                HttpResponseMessage result = await Client.PostAsync(LoadTargetApi + "/oauth/token", content);

                                string jsonResult = await result.Content.ReadAsStringAsync();

                                var TokenOauth = JsonConvert.DeserializeObject<Classes.Simulation.TokenResponse>(jsonResult);

                                var DataPresentation = new Classes.Simulation.PresentationBody()
                                {
                                    email = "demo.user@example.com",
                                    password = Password,
                                    imei = "<device-id>",
                                    device = "android"
                                };

                                // Set as a default header so the guest login call below carries it
                                // without a per-request header.
                                Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", TokenOauth.access_token);

                                content = new StringContent(JsonConvert.SerializeObject(DataPresentation), Encoding.UTF8, "application/json");
                                // Guest login with the configured password; its response holds the
                                // token used for the whole test.
                                result = await Client.PostAsync(LoadTargetApi + "/mobile/es/guest/login", content);

                                jsonResult = await result.Content.ReadAsStringAsync();

                                var ProfilationResult = JsonConvert.DeserializeObject<Classes.Simulation.PresentationResponse>(jsonResult);

                                // From here on every request through Client, including the
                                // concurrent ones the helpers make, sends the guest token. The
                                // header is set once, before any batch starts, and is not changed
                                // while requests are in flight.
                                Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", ProfilationResult.data.token.access_token);

                                // Shared result list: ProcessUserAsync appends to it, and the
                                // recharge and purchase phases then index into it, so its count
                                // drives their sizes.
                                List<Classes.Simulation.ResultadosUsuarios> UsuariosResultados = new List<Classes.Simulation.ResultadosUsuarios>();

                                // All three settings are re-read here because this step runs in
                                // its own request; a missing row gives null and is caught by the
                                // inner catch.
                                VariableUsuarios = await db.T_Variables.Where(u => u.Chat == Body.Chatusername && u.User == Body.Username && u.Name == "UsersQty").FirstOrDefaultAsync();

                                var VariableMontos = await db.T_Variables.Where(u => u.Chat == Body.Chatusername && u.User == Body.Username && u.Name == "UsersRecharge").FirstOrDefaultAsync();
                                var VariableCompras = await db.T_Variables.Where(u => u.Chat == Body.Chatusername && u.User == Body.Username && u.Name == "UserCompras").FirstOrDefaultAsync();

                                List<Classes.Simulation.UserResponse> Usuarios = new List<Classes.Simulation.UserResponse>();

                                // Inicia el cronómetro
                                Stopwatch stopwatch = Stopwatch.StartNew();

                                // Upper bound on how many calls are in flight at once in the user
                                // and recharge phases.
                                int batchSize = 100;

                                int totalUsers = Convert.ToInt32(VariableUsuarios.Number);
                                // Example: 250 users gives ceil(250 / 100) = 3 batches of 100, 100
                                // and 50; a count of 0 gives 0 batches and no calls.
                                int numBatches = (int)Math.Ceiling((double)totalUsers / batchSize);

                                // Procesar usuarios en lotes
                                for (int batchIndex = 0; batchIndex < numBatches; batchIndex++)
                                {
                                    // Start index of this batch: batch 2 of the example covers
                                    // users 200 through 249.
                                    int start = batchIndex * batchSize;
                                    // Clamps the last batch to the total, so 250 users ends at 250
                                    // and not 300.
                                    int end = Math.Min(start + batchSize, totalUsers);

                                    var batchTasks = new List<Task>();

                                    for (int i = start; i < end; i++)
                                    {

                                        // The loop index only counts calls; each task creates one
                                        // user and records its result itself in
                                        // UsuariosResultados.
                                        batchTasks.Add(Classes.Simulation.ProcessApi.ProcessUserAsync(Client, UsuariosResultados ));
                                    }

                                    // Each batch is awaited before the next begins, so at most 100
                                    // user-creation calls run at once.
                                    await Task.WhenAll(batchTasks);
                                }

                                // Filled by ProcessRechargeAsync, one entry per recharge result,
                                // and later written to Recargas.txt.
                                List<Classes.Simulation.RecargasResultados> UsuariosRecargas = new List<Classes.Simulation.RecargasResultados>();

                                // Recomputed from the recorded results rather than the requested
                                // count, so the recharge phase covers exactly the users that
                                // ProcessUserAsync recorded.
                                numBatches = (int)Math.Ceiling((double)(UsuariosResultados.Count) / batchSize);

                                // Inicialización de contador
                                int Counter = 0;

                                // Bucle principal para procesar recargas en lotes
                                for (int batchIndex = 0; batchIndex < numBatches; batchIndex++)
                                {
                                    int start = batchIndex * batchSize;
                                    int end = Math.Min(start + batchSize, UsuariosResultados.Count);

                                    var batchTasks = new List<Task>();

                                    // Counter rises together with i across every batch, so it
                                    // always equals i; each recorded user gets one recharge task
                                    // that receives the full amount text.
                                    for (int i = start; i < end; i++)
                                    {
                                        // Ajuste del contador y llamada a ProcessRechargeAsync
                                        batchTasks.Add(Classes.Simulation.ProcessApi.ProcessRechargeAsync(Client, UsuariosRecargas, UsuariosResultados[Counter], VariableMontos.Text));
                                        Counter++;
                                    }

                                    // Same batching as above: the 100 recharges of one batch
                                    // finish before the next batch starts.
                                    await Task.WhenAll(batchTasks);
                                }

                                // Filled by ProcessBuyAsync and written to Compras.txt.
                                List<Classes.Simulation.ComprasResultados> UsuariosCompras = new List<Classes.Simulation.ComprasResultados>();

                                numBatches = (int)Math.Ceiling((double)(UsuariosResultados.Count) / batchSize);

                                // Reset so the purchase phase walks UsuariosResultados from its
                                // first element again.
                                Counter = 0;

                                for (int batchIndex = 0; batchIndex < numBatches; batchIndex++)
                                {
                                    int start = batchIndex * batchSize;
                                    int end = Math.Min(start + batchSize, UsuariosResultados.Count);

                                    var batchTasks = new List<Task>();

                                    for (int i = start; i < end; i++)
                                    {

                                        // Queues VariableCompras.Number purchase tasks for the
                                        // same user, so a batch of 100 users with 3 purchases each
                                        // runs 300 calls at once. A count of 0 queues no
                                        // purchases.
                                        for (int j = 1; j <= VariableCompras.Number; j++)
                                        {
                                            batchTasks.Add(Classes.Simulation.ProcessApi.ProcessBuyAsync(Client, UsuariosCompras, UsuariosResultados[Counter]));
                                        }
                                        // Advanced once per user, not once per purchase, so every
                                        // purchase for a user targets the same result entry.
                                        Counter++;
                                    }

                                    // Waits for the whole batch, purchases included, before the
                                    // next 100 users start.
                                    await Task.WhenAll(batchTasks);
                                }

                                // Total failures across all three phases, counted from the
                                // recorded results.
                                int CountFailed = 0;
                                // Any Code other than 200 counts as a failure. Example: 2 failed
                                // creations and 5 failed purchases give 7.
                                CountFailed += UsuariosResultados.Where(u => u.Code != 200).Count();
                                CountFailed += UsuariosRecargas.Where(u => u.Code != 200).Count();
                                CountFailed += UsuariosCompras.Where(u => u.Code != 200).Count();

                                #region Write Users

                                // Each report is comma-separated text with one line per recorded
                                // result, encoded as UTF-8 and sent as a .txt file attachment.
                                byte[] Users = null;
                                System.Text.StringBuilder Excel = new System.Text.StringBuilder();

                                foreach (var usuario in UsuariosResultados)
                                {
                                    // Columns are user, code, coin and raw response body, joined
                                    // as they are with no quoting.
                                    Excel.AppendLine(usuario.Usuario + "," + usuario.Code + "," + usuario.Coin + "," + usuario.Response);
                                }

                                // Bytes are attached directly to the file message below, so no
                                // file is written on the server.
                                Users = System.Text.Encoding.UTF8.GetBytes(Excel.ToString());

                                #endregion

                                #region Write Recharge

                                // Same layout as the user report, built from the recharge results.
                                byte[] Recargas = null;
                                Excel = new System.Text.StringBuilder();
                                foreach (var recarga in UsuariosRecargas)
                                {
                                    Excel.AppendLine(recarga.Usuario + "," + recarga.Code + "," + recarga.Coin + "," + recarga.Response);
                                }

                                // The StringBuilder was replaced above so this report holds only
                                // recharge lines.
                                Recargas = System.Text.Encoding.UTF8.GetBytes(Excel.ToString());

                                #endregion

                                #region Write Buys

                                // Purchase report, built in the same way from UsuariosCompras.
                                byte[] Compras = null;
                                Excel = new System.Text.StringBuilder();
                                foreach (var compra in UsuariosCompras)
                                {
                                    Excel.AppendLine(compra.Usuario + "," + compra.Code + "," + compra.Usuario + "," + compra.Response);
                                }

                                // An empty phase yields an empty byte array, and the file is still
                                // attached.
                                Compras = System.Text.Encoding.UTF8.GetBytes(Excel.ToString());

                                #endregion

                                // The success text is shown whenever the run completes, whatever
                                // the failure count; the count is the only sign of failures in the
                                // text.
                                Messages.Add(new Classes.Booti.Return.Message()
                                {
                                    Text = new Classes.Booti.Return.Message._Text() { Text = "✅Prueba realizada con exito✅ " +
                                        "Errores generados: " + CountFailed.ToString() +
                                        "<br><br>" +
                                        "A continuacion podras ver los archivos con los resultados" }
                                });

                                // The three files follow the summary in a fixed order: users,
                                // recharges, purchases.
                                Messages.Add(new Classes.Booti.Return.Message()
                                {
                                    File = new Classes.Booti.Return.Message._File() { Content = Users, FileName="Usuarios.txt" }
                                });

                                Messages.Add(new Classes.Booti.Return.Message()
                                {
                                    File = new Classes.Booti.Return.Message._File() { Content = Recargas, FileName = "Recargas.txt" }
                                });

                                Messages.Add(new Classes.Booti.Return.Message()
                                {
                                    File = new Classes.Booti.Return.Message._File() { Content = Compras, FileName = "Compras.txt" }
                                });

                                // Closing question; its Si/No answer is handled by step 5.
                                Messages.Add(new Classes.Booti.Return.Message()
                                {
                                    Text = new Classes.Booti.Return.Message._Text() { Text = "Te gustaria hacer otra prueba?" }
                                });

                                Response.Answers = Messages;
                                // Status 5 lets the user restart from the user-count question
                                // without going back through step 0.
                                Response.Parameters = new Booti.Return.Options() { Status = 5 };
                                Response.Question = new Classes.Booti.Return.Entry()
                                {
                                    List = new Classes.Booti.Return.Entry._List()
                                    {
                                        Options = new List<Classes.Booti.Return.Entry._List._Options>()
                                    {
                                        new Classes.Booti.Return.Entry._List._Options()
                                        {
                                            Value = "Si"
                                        },
                                        new Classes.Booti.Return.Entry._List._Options()
                                        {
                                            Value = "No"
                                        }
                                    }
                                    }
                                };

                                return Ok(Response);

                            }
                            catch (Exception ex)
                            {

                                // The exception message is shown to the user in the chat; the
                                // settings saved earlier remain for the next run.
                                Messages.Add(new Classes.Booti.Return.Message()
                                {
                                    Text = new Classes.Booti.Return.Message._Text() { Text = "Ocurrio un error general durante las pruebas " + ex.Message + ", te gustaria iniciar otra prueba?" }
                                });

                                Response.Answers = Messages;
                                // Same Status 5 as success, so a failed run can be retried
                                // directly.
                                Response.Parameters = new Booti.Return.Options() { Status = 5 };
                                Response.Question = new Classes.Booti.Return.Entry()
                                {
                                    List = new Classes.Booti.Return.Entry._List()
                                    {
                                        Options = new List<Classes.Booti.Return.Entry._List._Options>()
                                    {
                                        new Classes.Booti.Return.Entry._List._Options()
                                        {
                                            Value = "Si"
                                        },
                                        new Classes.Booti.Return.Entry._List._Options()
                                        {
                                            Value = "No"
                                        }
                                    }
                                    }
                                };

                                return Ok(Response);

                            }
                        }
                        else
                        {

                            // Declining runs no calls and keeps the stored answers; a new run
                            // through step 5 overwrites them.
                            Messages.Add(new Classes.Booti.Return.Message()
                            {
                                Text = new Classes.Booti.Return.Message._Text() { Text = "De acuerdo, la prueba no sera realizada, le gustaria iniciar otra prueba?" }
                            });

                            Response.Answers = Messages;
                            // Both branches of step 4 return, so control never falls through to
                            // case 5.
                            Response.Parameters = new Booti.Return.Options() { Status = 5 };
                            Response.Question = new Classes.Booti.Return.Entry()
                            {
                                List = new Classes.Booti.Return.Entry._List()
                                {
                                    Options = new List<Classes.Booti.Return.Entry._List._Options>()
                                {
                                    new Classes.Booti.Return.Entry._List._Options()
                                    {
                                        Value = "Si"
                                    },
                                    new Classes.Booti.Return.Entry._List._Options()
                                    {
                                        Value = "No"
                                    }
                                }
                                }
                            };

                            return Ok(Response);

                        }

                    // Restart or finish after a test or after declining one.
                    case 5:

                        // Same exact "Si" match as step 4; anything else ends the flow.
                        if (Body.Text == "Si")
                        {

                            Messages.Add(new Classes.Booti.Return.Message()
                            {
                                Text = new Classes.Booti.Return.Message._Text() { Text = "¿Cuántos usuarios anónimos deseas generar?" }
                            });

                            Response.Answers = Messages;
                            // Jumps back to the user-count question, skipping step 0, which would
                            // ask the same thing.
                            Response.Parameters = new Booti.Return.Options() { Status = 1 };
                            Response.Question = new Classes.Booti.Return.Entry()
                            {
                                Input = new Classes.Booti.Return.Entry._Input()
                                {
                                    Text = new Classes.Booti.Return.Entry._Input._Text()
                                    { Placeholder = "Ejemplo 150" }
                                }
                            };

                            return Ok(Response);
                        }
                        else
                        {

                            Messages.Add(new Classes.Booti.Return.Message()
                            {
                                Text = new Classes.Booti.Return.Message._Text() { Text = "Flujo finalizado, puede comenzar de nuevo" }
                            });

                            Response.Answers = Messages;
                            // Status -1 and no Question tell the client the conversation is over.
                            Response.Parameters = new Booti.Return.Options() { Status = -1 };

                            return Ok(Response);
                        }

                    // Any Status other than 0 through 5, including the -1 sent after an ended
                    // flow, lands here.
                    default:

                        Messages.Add(new Classes.Booti.Return.Message()
                        {
                            Text = new Classes.Booti.Return.Message._Text() { Text = "Flujo finalizado, puede comenzar de nuevo" }
                        });

                        Response.Answers = Messages;
                        Response.Parameters = new Booti.Return.Options() { Status = -1 };

                        return Ok(Response);
                }
            }
            catch (Exception ex)
            {
                // Agrega salida para verificar el stack trace
                Console.WriteLine("Stack Trace: " + ex.StackTrace);

                // Catches anything thrown outside the inner try, e.g. bad numbers or a missing row
                // at step 3; the user sees the exception message.
                Messages.Add(new Classes.Booti.Return.Message()
                {
                    Text = new Classes.Booti.Return.Message._Text() { Text = "Ocurrio un error en el flujo" + "<br><br>" + ex.Message + "<br><br>Puede comenzar de nuevo" }
                });

                Response.Answers = Messages;
                Response.Parameters = new Booti.Return.Options() { Status = -1 };

                // Still 200 OK, so the client renders the error as a normal chat reply.
                return Ok(Response);
            }
        }

        /// <summary>
        /// Three-step conversation: 0 asks for a count, 1 stores it and creates that many anonymous
        /// users, and 2 restarts or ends. It writes the same UsersQty row as Create for the same
        /// chat and user, so each action's count overwrites the other's.
        /// </summary>
        [HttpPost("[action]")]
        public async Task<IActionResult> GenerateUsers([FromBody] Classes.Booti.Message Body)
        {
            using Models.EvneDorContext db = new Models.EvneDorContext();

            // Collects the reply bubbles: one text and one workbook file after a successful run.
            List<Classes.Booti.Return.Message> Messages = new List<Classes.Booti.Return.Message>();

            Classes.Booti.Return Response = new Classes.Booti.Return();

            try
            {

                // Steps are numbered independently of Create; here step 2 means restart or finish.
                switch (Body.Status)
                {

                    // Opening step, with no database access.
                    case 0:

                        Messages.Add(new Classes.Booti.Return.Message()
                        {
                            Text = new Classes.Booti.Return.Message._Text() { Text = "¿Cuántos usuarios anónimos deseas generar?" }
                        });

                        Response.Answers = Messages;
                        // The count arrives next with Status 1.
                        Response.Parameters = new Booti.Return.Options() { Status = 1 };
                        Response.Question = new Classes.Booti.Return.Entry()
                        {
                            Input = new Classes.Booti.Return.Entry._Input()
                            {
                                Text = new Classes.Booti.Return.Entry._Input._Text()
                                { Placeholder = "Ejemplo 150" }
                            }
                        };

                        return Ok(Response);

                    // Stores the count and performs all the work within this one request.
                    case 1:

                        // Same lookup-then-upsert pattern as in Create, keyed by chat, user and
                        // name.
                        var VariableUsuarios = await db.T_Variables.Where(u => u.Chat == Body.Chatusername && u.User == Body.Username && u.Name == "UsersQty").FirstOrDefaultAsync();

                        if (VariableUsuarios == null)
                        {

                            // As in Create, non-numeric text throws in Convert.ToInt32 and ends
                            // the flow through the outer catch.
                            db.T_Variables.Add(new T_Variables()
                            {
                                Chat = Body.Chatusername,
                                User = Body.Username,
                                Name = "UsersQty",
                                Number = Convert.ToInt32(Body.Text)
                            });
                        }
                        else
                        {
                            VariableUsuarios.Number = Convert.ToInt32(Body.Text);
                        }

                        // Saved before the re-read further down, which would otherwise not find a
                        // new row.
                        await db.SaveChangesAsync();

                        // Disposed explicitly after every request has completed, since the tasks
                        // below use it until then.
                        HttpClient Client = new HttpClient();

                        // 20-minute timeout for each call through this client.
                        Client.Timeout = TimeSpan.FromSeconds(1200);

                        Classes.Simulation.TokenBody DataToken = new Classes.Simulation.TokenBody()
                        {
                            grant_type = "client_credentials", 
                            client_id = "<client-id>",
                            client_secret = ClientSecret
                        };

                        HttpContent content = new StringContent(JsonConvert.SerializeObject(DataToken), Encoding.UTF8, "application/json");
                        // Obtains the client-credentials token that authorizes the guest login
                        // below.
                        HttpResponseMessage result = await Client.PostAsync(LoadTargetApi + "/oauth/token", content);

                        string jsonResult = await result.Content.ReadAsStringAsync();

                        var TokenOauth = JsonConvert.DeserializeObject<Classes.Simulation.TokenResponse>(jsonResult);

                        var DataPresentation = new Classes.Simulation.PresentationBody()
                        {
                            email = "demo.user@example.com",
                            password = Password,
                            imei = "<device-id>",
                            device = "android"
                        };

                        // The first token is used only for the guest login call.
                        Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", TokenOauth.access_token);

                        content = new StringContent(JsonConvert.SerializeObject(DataPresentation), Encoding.UTF8, "application/json");
                        // Guest login; its token authorizes the anonymous-user calls.
                        result = await Client.PostAsync(LoadTargetApi + "/mobile/es/guest/login", content);

                        jsonResult = await result.Content.ReadAsStringAsync();

                        var ProfilationResult = JsonConvert.DeserializeObject<Classes.Simulation.PresentationResponse>(jsonResult);

                        // Every creation request below sends this guest token through the default
                        // header.
                        Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", ProfilationResult.data.token.access_token);

                        // Re-reads the saved count; Number bounds the loop below.
                        VariableUsuarios = await db.T_Variables.Where(u => u.Chat == Body.Chatusername && u.User == Body.Username && u.Name == "UsersQty").FirstOrDefaultAsync();

                        // Each task returns its elapsed time and raw JSON, so results can be read
                        // in creation order after all of them finish.
                        var tasks = new List<Task<(TimeSpan, string)>>();
                        // Inicia el cronómetro
                        Stopwatch stopwatch = Stopwatch.StartNew();
                        // No batching: every request starts at once, so 150 users means 150
                        // concurrent POSTs on the one client.
                        for (int i = 0; i < VariableUsuarios.Number; i++)
                        {
                            // Task.Run starts the request right away on the thread pool, so the
                            // loop only launches tasks and does not await them one by one.
                            Task<(TimeSpan, string)> task = Task.Run(async () =>
                            {
                                // A separate stopwatch per task times that single request; it
                                // shadows the outer one, which times the whole run.
                                var stopwatch = Stopwatch.StartNew();
                                // POST with no body; the anonymous user is created by the endpoint
                                // itself.
                                var response = await Client.PostAsync(LoadTargetApi + "/mobile/1/auth/user/profile/company/event/recharge-bank/anonymous", null);
                                stopwatch.Stop();
                                Console.WriteLine($"Time taken for request: {stopwatch.ElapsedMilliseconds} ms");
                                // A non-success status throws inside the task; Task.WhenAll
                                // rethrows it, and the outer catch ends the flow, so no workbook
                                // is produced.
                                response.EnsureSuccessStatusCode();
                                string jsonResult = await response.Content.ReadAsStringAsync();
                                // The elapsed time is returned with the body so it can be logged
                                // next to the user it belongs to.
                                return (stopwatch.Elapsed, jsonResult);
                            });
                            tasks.Add(task);
                        }

                        // Waits for every creation request; only after this is Result read without
                        // blocking.
                        await Task.WhenAll(tasks);
                        Client.Dispose();
                        stopwatch.Stop();
                        var totalElapsedMilliseconds = stopwatch.ElapsedMilliseconds;
                        Console.WriteLine($"Total time taken for all requests: {totalElapsedMilliseconds} ms");

                        List<string> resultados = new List<string>();

                        int Linea = 1;

                        // Iterates in task order, i.e. the order requests were launched, not the
                        // order they completed.
                        foreach (var task in tasks.Select(t => t.Result))
                        {
                            var elapsed = task.Item1;
                            var jsonContent = task.Item2;

                            // Parses the user id and coin purse from the response body; a body
                            // missing data throws and ends the flow.
                            var Usuario = JsonConvert.DeserializeObject<Classes.Simulation.UserResponse>(jsonContent);

                            resultados.Add(Linea + "@1," + Usuario.data.user + "," + Usuario.data.coin_purse + ",,,,");

                            // Line numbers start at 1 and follow creation order.
                            Linea++;

                            // Imprime los tiempos de respuesta y el contenido de la respuesta
                            Console.WriteLine($"User {Usuario.data.user} Time taken for request: {elapsed.TotalMilliseconds} ms");
                        }

                        // Holds the finished workbook for the file attachment.
                        byte[] excelBytes;
                        using (var stream = new MemoryStream())
                        {
                            // The EPPlus package writes into the memory stream, which must stay
                            // open until Save has run.
                            using (var package = new ExcelPackage(stream))
                            {
                                var excelWorksheet = package.Workbook.Worksheets.Add("Sheet1");

                                for (int i = 0; i < resultados.Count; i++)
                                {
                                    // Splitting on "@" places the line number in column A and the
                                    // rest, "1,U,P,,,,", as one text cell in column B. EPPlus
                                    // cells are 1-based, so list entry i lands in row i + 1.
                                    var filaDatos = resultados[i].Split("@");
                                    excelWorksheet.Cells[i + 1, 1].Value = filaDatos[0];
                                    excelWorksheet.Cells[i + 1, 2].Value = filaDatos[1];                                   
                                }

                                package.Save();
                            }

                            // Read after the package is disposed, so the stream holds the complete
                            // saved workbook.
                            excelBytes = stream.ToArray();
                        }

                        Messages.Add(new Classes.Booti.Return.Message()
                        {
                            Text = new Classes.Booti.Return.Message._Text() { Text = "Listo, aqui tienes los usuarios en un documento csv, te gustaria generar nuevos usuarios?" }
                        });

                        // The workbook is attached under the name Usuarios.xlsx.
                        Messages.Add(new Classes.Booti.Return.Message()
                        {
                            File = new Classes.Booti.Return.Message._File() { Content = excelBytes, FileName = "Usuarios.xlsx" }
                        });

                        Response.Answers = Messages;
                        // Next reply, Si or No, is handled as step 2.
                        Response.Parameters = new Booti.Return.Options() { Status = 2 };
                        Response.Question = new Classes.Booti.Return.Entry()
                        {
                            List = new Classes.Booti.Return.Entry._List()
                            {
                                Options = new List<Classes.Booti.Return.Entry._List._Options>()
                                {
                                    new Classes.Booti.Return.Entry._List._Options()
                                    {
                                        Value = "Si"
                                    },
                                    new Classes.Booti.Return.Entry._List._Options()
                                    {
                                        Value = "No"
                                    }
                                }
                            }
                        };

                        return Ok(Response);

                    case 2:

                        // Exact "Si" match; any other text ends the flow.
                        if (Body.Text == "Si")
                        {
                            Messages.Add(new Classes.Booti.Return.Message()
                            {
                                Text = new Classes.Booti.Return.Message._Text() { Text = "¿Cuántos usuarios anónimos deseas generar?" }
                            });

                            Response.Answers = Messages;
                            // Back to step 1, where a new count is stored and a new batch of users
                            // is created.
                            Response.Parameters = new Booti.Return.Options() { Status = 1 };
                            Response.Question = new Classes.Booti.Return.Entry()
                            {
                                Input = new Classes.Booti.Return.Entry._Input()
                                {
                                    Text = new Classes.Booti.Return.Entry._Input._Text()
                                    { Placeholder = "Ejemplo 150" }
                                }
                            };

                            return Ok(Response);
                        }
                        else
                        {
                            Messages.Add(new Classes.Booti.Return.Message()
                            {
                                Text = new Classes.Booti.Return.Message._Text() { Text = "Flujo finalizado, puede comenzar de nuevo" }
                            });

                            Response.Answers = Messages;
                            // Status -1 with no Question closes the conversation.
                            Response.Parameters = new Booti.Return.Options() { Status = -1 };

                            return Ok(Response);
                        }

                    // Any other Status, including -1, gets the closing message.
                    default:

                        Messages.Add(new Classes.Booti.Return.Message()
                        {
                            Text = new Classes.Booti.Return.Message._Text() { Text = "Flujo finalizado, puede comenzar de nuevo" }
                        });

                        Response.Answers = Messages;
                        Response.Parameters = new Booti.Return.Options() { Status = -1 };

                        return Ok(Response);
                }
            }
            catch (Exception ex)
            {

                // Errors from any step, including a failed creation request, end the flow with the
                // exception message shown in the chat.
                Messages.Add(new Classes.Booti.Return.Message()
                {
                    Text = new Classes.Booti.Return.Message._Text() { Text = "Ocurrio un error en el flujo" + "<br><br>" + ex.Message + "<br><br>Puede comenzar de nuevo" }
                });

                Response.Answers = Messages;
                Response.Parameters = new Booti.Return.Options() { Status = -1 };

                return Ok(Response);
            }
        }
    }
}
