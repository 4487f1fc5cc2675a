/*
 * Sends three kinds of calls to the EventPayApi host and records every outcome as a row in a list
 * the caller supplies. ProcessUserAsync gets an anonymous user with a coin purse.
 * ProcessRechargeAsync tops up that purse once per amount, and ProcessBuyAsync runs a four-step
 * purchase for that user. Each method turns its own exceptions into 500 rows, so parallel callers
 * see rows rather than faults.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace EvneDor.Classes.Simulation
{
    public class ProcessApi
    {
        #region Public Fields

        /// <summary>
        /// Host of the calls below; Program sets it from the setting EventPayApi.
        /// </summary>
        public static string EventPayApi = "https://api.staging.eventpay.example";
        #endregion Public Fields

        #region Public Methods

        /// <summary>
        /// Adds exactly one row. On 200 it holds the user id and coin purse from the JSON. On any
        /// other status Usuario and Coin are empty and the row holds the status and body. On an
        /// exception it holds code 500 and the message.
        /// </summary>
        public static async Task ProcessUserAsync(HttpClient httpClient, List<ResultadosUsuarios> UsuariosResultados)
        {
            try
            {
                // The stopwatch stops before the body is read, so the printed time covers only
                // PostAsync. The recharge timing also includes reading the body.
                Stopwatch stopwatch = Stopwatch.StartNew();
                HttpResponseMessage response = await httpClient.PostAsync(EventPayApi + "/mobile/1/auth/user/profile/company/event/recharge-bank/anonymous", null);

                stopwatch.Stop();
                Console.WriteLine($"Time taken for request: {stopwatch.ElapsedMilliseconds} ms");

                {
                    var responseContent = await response.Content.ReadAsStringAsync();

                    // Only 200 counts as success, so a 201 is also recorded with empty ids.
                    // Recharge or purchase calls given such a row send empty strings.
                    if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        AddRow(UsuariosResultados, new ResultadosUsuarios
                        {
                            Usuario = "",
                            Code = (int)response.StatusCode,
                            Response = responseContent,
                            Coin = ""
                        });
                        return;
                    }

                    // If the body has no data object, or is empty, the next line throws a null
                    // reference. The catch records that as code 500 with the exception message.
                    var responseJson = JsonConvert.DeserializeObject<UserResponse>(responseContent);

                    AddRow(UsuariosResultados, new ResultadosUsuarios
                    {
                        Usuario = responseJson.data.user,
                        Response = responseContent,
                        Code = (int)response.StatusCode,
                        Coin = responseJson.data.coin_purse
                    });


                }
            }
            catch (Exception ex)
            {
                // A 500 here comes from a local exception such as a timeout or a JSON error, so
                // only the Response text tells it apart from a real server 500.
                AddRow(UsuariosResultados, new ResultadosUsuarios
                {
                    Usuario = "",
                    Response = ex.Message,
                    Code = 500,
                    Coin = ""
                });
            }
        }

        /// <summary>
        /// Posts one anchor-cash request per comma-separated entry, one after another. For example,
        /// "10,25" sends "10" then "25" and adds two rows. Entries are not trimmed, so "10, 25"
        /// sends " 25", and an empty string still sends one request with amount "".
        /// </summary>
        public static async Task ProcessRechargeAsync(HttpClient httpClient, List<RecargasResultados> UsuariosRecargas, ResultadosUsuarios UsuariosResultados, string Ammounts)
        {

            // Split runs outside any try, so a null Ammounts throws out of the method instead of
            // becoming a row.
            foreach(string amount in Ammounts.Split(','))
            {
                // The try covers a single amount, so an exception records a 500 row and the loop
                // goes on to the next entry.
                try
                {
                    Stopwatch stopwatch = Stopwatch.StartNew();
                    FoundsBody foundsBody = new FoundsBody
                    {
                        amount = amount,
                        coin_purse_id = UsuariosResultados.Coin,
                        event_id = "2479b285-a373-4946-bfae-2f2c903b3328",
                        user_id = UsuariosResultados.Usuario
                    };
                    HttpContent content = new StringContent(JsonConvert.SerializeObject(foundsBody), Encoding.UTF8, "application/json");


                    HttpResponseMessage response = await httpClient.PostAsync(EventPayApi + "/mobile/1/auth/user/profile/coin_purse/anchor-cash", content);

                    var responseContent = await response.Content.ReadAsStringAsync();

                    stopwatch.Stop();
                    Console.WriteLine($"Time taken for request: {stopwatch.ElapsedMilliseconds} ms");

                    // Success and failure rows carry the same fields; only Code and Response tell
                    // them apart.
                    if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        AddRow(UsuariosRecargas, new RecargasResultados
                        {
                            Code = (int)response.StatusCode,
                            Response = responseContent,
                            Usuario = UsuariosResultados.Usuario,
                            Coin = UsuariosResultados.Coin
                        });
                        continue;
                    }

                    AddRow(UsuariosRecargas, new RecargasResultados
                    {
                        Code = (int)response.StatusCode,
                        Response = responseContent,
                        Usuario = UsuariosResultados.Usuario,
                        Coin = UsuariosResultados.Coin
                    });
                }
                catch (Exception ex)
                {
                    AddRow(UsuariosRecargas, new RecargasResultados
                    {
                        Code = 500,
                        Response = ex.Message,
                        Usuario = UsuariosResultados.Usuario,
                        Coin = UsuariosResultados.Coin
                    });
                }
            }
        }

        /// <summary>
        /// Each step's JSON reply feeds the next. Step one's command id goes to step two. Step
        /// two's command goes to step three together with the user id. Step three's command and
        /// tracking_key go to step four. The first non-200 reply ends the run with that step's code
        /// and body, so each call adds exactly one row.
        /// </summary>
        public static async Task ProcessBuyAsync(HttpClient httpClient, List<ComprasResultados> UsuariosCompras, ResultadosUsuarios UsuariosResultados)
        {
            try
            {
                // The same item id and quantity are sent again in step two, so changing the item
                // means changing both places.
                Step1Body step1body = new Step1Body
                {
                    item = new List<Item>
                    {
                        new Item
                        { id = "40b7ae13-e170-46bf-a727-9c00e5cd65fc",
                        quantity = 1 }
                    }
                };

                HttpContent content = new StringContent(JsonConvert.SerializeObject(step1body), Encoding.UTF8, "application/json");
                HttpResponseMessage response = await httpClient.PostAsync(EventPayApi + "/mobile/1/auth/user/profile/company/event/2479b285-a373-4946-bfae-2f2c903b3328/command/first-step", content);

                var responseContent = await response.Content.ReadAsStringAsync();

                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    AddRow(UsuariosCompras, new ComprasResultados
                    {
                        Code = (int)response.StatusCode,
                        Response = responseContent,
                        Usuario = UsuariosResultados.Usuario
                    });
                    return;
                }

                var step1 = JsonConvert.DeserializeObject<Step1Return>(responseContent);


                // Step two resends the item list along with the command id from step one and a
                // fixed tip of 10.
                Step2Body step2body = new Step2Body
                {
                    command = step1.data.command.id,
                    item = new List<ItemStep2>
                    {
                        new ItemStep2
                        {
                            id = "40b7ae13-e170-46bf-a727-9c00e5cd65fc",
                            quantity = 1
                        }
                    },
                    tip = 10
                };

                content = new StringContent(JsonConvert.SerializeObject(step2body), Encoding.UTF8, "application/json");

                HttpResponseMessage response2 = await httpClient.PostAsync(EventPayApi + "/mobile/1/auth/user/profile/company/event/2479b285-a373-4946-bfae-2f2c903b3328/command/second-step", content);

                var responseContent2 = await response2.Content.ReadAsStringAsync();

                if (response2.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    AddRow(UsuariosCompras, new ComprasResultados
                    {
                        Code = (int)response2.StatusCode,
                        Response = responseContent2,
                        Usuario = UsuariosResultados.Usuario
                    });
                    return;
                }

                var step2 = JsonConvert.DeserializeObject<Step2Return>(responseContent2);

                // Step three takes the user id from the user row, so a row from a failed user call
                // sends an empty user_id.
                Step3Body step3body = new Step3Body
                {
                    command = step2.data.command,
                    user_id = UsuariosResultados.Usuario
                };

                content = new StringContent(JsonConvert.SerializeObject(step3body), Encoding.UTF8, "application/json");

                HttpResponseMessage response3 = await httpClient.PostAsync(EventPayApi + "/mobile/1/auth/user/profile/company/event/2479b285-a373-4946-bfae-2f2c903b3328/command/third-step", content);

                var responseContent3 = await response3.Content.ReadAsStringAsync();

                if (response3.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    AddRow(UsuariosCompras, new ComprasResultados
                    {
                        Code = (int)response3.StatusCode,
                        Response = responseContent3,
                        Usuario = UsuariosResultados.Usuario
                    });
                    return;
                }

                var step3 = JsonConvert.DeserializeObject<Step3Return>(responseContent3);

                Step4Body step4body = new Step4Body
                {
                    command = step3.data.command,
                    tracking_key = step3.data.tracking_key
                };

                content = new StringContent(JsonConvert.SerializeObject(step4body), Encoding.UTF8, "application/json");

                HttpResponseMessage response4 = await httpClient.PostAsync(EventPayApi + "/mobile/1/auth/user/profile/company/event/2479b285-a373-4946-bfae-2f2c903b3328/command/four-step-anonymous", content);

                var responseContent4 = await response4.Content.ReadAsStringAsync();

                if (response4.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    AddRow(UsuariosCompras, new ComprasResultados
                    {
                        Code = (int)response4.StatusCode,
                        Response = responseContent4,
                        Usuario = UsuariosResultados.Usuario
                    });
                    return;
                }


                // The step-four body is stored as raw text and is not parsed.
                AddRow(UsuariosCompras, new ComprasResultados
                {
                    Code = (int)response4.StatusCode,
                    Response = responseContent4,
                    Usuario = UsuariosResultados.Usuario
                });

            }
            catch (Exception ex)
            {
                // An exception at any step, including one thrown while deserializing a reply,
                // skips the remaining steps and adds a single 500 row.
                AddRow(UsuariosCompras, new ComprasResultados
                {
                    Code = 500,
                    Response = ex.Message,
                    Usuario = UsuariosResultados.Usuario
                });
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// The calls of one list run at once, so each row is added under the list's lock.
        /// </summary>
        private static void AddRow<T>(List<T> rows, T row)
        {
            // The lock is taken on the list object itself, so any code that reads or changes the
            // same list while calls are running must take this same lock.
            lock (rows)
            {
                rows.Add(row);
            }
        }
        #endregion Private Methods
    }
}
