// Stand-in for the event-payment API that EvneDor's stress test and GenerateUsers call (one server for
// both of its hosts), for machines that can't reach it. It serves only the routes EvneDor calls, keeps
// tokens, users, coin purses and commands in memory and does each call's work. Sign-in is a plain
// stand-in: any credentials pass. Listens on 127.0.0.1:5001 unless --urls says otherwise.
using System.Collections.Concurrent;
using System.Globalization;

namespace EventApi
{
    public static class Server
    {
        #region Public Fields

        public const string EventId = "2479b285-a373-4946-bfae-2f2c903b3328";

        /// <summary>
        /// The catalog of the one event: item id, name and price.
        /// </summary>
        public static readonly Dictionary<string, (string Name, decimal Price)> Items = new Dictionary<string, (string Name, decimal Price)>
        {
            { "40b7ae13-e170-46bf-a727-9c00e5cd65fc", ("Cerveza", 100.00m) }
        };
        #endregion Public Fields

        #region Request Bodies

        public record TokenBody(string grant_type, string client_id, string client_secret);

        public record PresentationBody(string email, string password, string imei, string device);

        public record FoundsBody(string user_id, string event_id, string coin_purse_id, string amount);

        public record Item(string id, int quantity);

        public record StepBody(List<Item> item, string command, int tip, string user_id, string tracking_key);
        #endregion Request Bodies

        #region State

        class User
        {
            public string Id, Name, Purse;
            public decimal Balance;
        }

        class Command
        {
            public string Id, UserId, TrackingKey;
            public List<Item> Items;
            public decimal Subtotal, Iva, Total;
            public DateTime Created;
            public bool Paid;
        }
        #endregion State

        public static void Main(string[] args) => Create(args).Run();

        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (builder.Configuration["urls"] == null)
            {
                builder.WebHost.UseUrls("http://127.0.0.1:5001");
            }
            var app = builder.Build();

            var clientTokens = new ConcurrentDictionary<string, bool>();
            var userTokens = new ConcurrentDictionary<string, bool>();
            var users = new Dictionary<string, User>();
            var commands = new Dictionary<string, Command>();
            var gate = new object();
            var info = new { id = EventId, logo = "", name = "Evento" };

            IResult Fail(int code, string message) => Results.Json(new { message, status = code }, statusCode: code);
            bool Bearer(HttpContext http, ConcurrentDictionary<string, bool> tokens) =>
                tokens.ContainsKey(http.Request.Headers.Authorization.ToString().Replace("Bearer ", ""));
            string Money(decimal value) => value.ToString("0.00", CultureInfo.InvariantCulture);
            string NewId() => Guid.NewGuid().ToString();

            app.MapPost("/oauth/token", (TokenBody body) =>
            {
                if (body?.grant_type != "client_credentials")
                {
                    return Fail(400, "unsupported_grant_type");
                }
                string token = NewId();
                clientTokens[token] = true;
                return Results.Json(new { token_type = "Bearer", expires_in = 3600, access_token = token });
            });

            app.MapPost("/mobile/es/guest/login", (HttpContext http, PresentationBody body) =>
            {
                if (!Bearer(http, clientTokens))
                {
                    return Fail(401, "Unauthenticated.");
                }
                string token = NewId();
                userTokens[token] = true;
                var profile = new { id = NewId(), body.email, name = "Invitado" };
                return Results.Json(new
                {
                    data = new { profile, token = new { token_type = "Bearer", expires_in = 3600, access_token = token } },
                    status = 200
                });
            });

            var api = app.MapGroup("/mobile/1/auth/user/profile");
            api.AddEndpointFilter(async (context, next) =>
                Bearer(context.HttpContext, userTokens) ? await next(context) : Fail(401, "Unauthenticated."));

            api.MapPost("/company/event/recharge-bank/anonymous", () =>
            {
                lock (gate)
                {
                    var user = new User { Id = NewId(), Name = "Anonimo " + (users.Count + 1), Purse = NewId() };
                    users[user.Id] = user;
                    return Results.Json(new { data = new { user = user.Id, coin_purse = user.Purse, anonymous = 1 }, status = 200 });
                }
            });

            api.MapPost("/coin_purse/anchor-cash", (FoundsBody body) =>
            {
                lock (gate)
                {
                    if (!users.TryGetValue(body.user_id ?? "", out var user) || user.Purse != body.coin_purse_id || body.event_id != EventId)
                    {
                        return Fail(404, "Monedero no encontrado");
                    }
                    if (!int.TryParse(body.amount, NumberStyles.Integer, CultureInfo.InvariantCulture, out int amount) || amount <= 0)
                    {
                        return Fail(422, "El monto debe ser un numero entero mayor a 0");
                    }
                    user.Balance += amount;
                    var anchor = new { id_user = user.Id, user_name = user.Name, amount = user.Balance, coin = user.Purse };
                    return Results.Json(new { data = new { main_msg = "Recarga realizada", anchor }, status = 200 });
                }
            });

            var command = api.MapGroup("/company/event/{eventId}/command");

            command.MapPost("/first-step", (string eventId, StepBody body) =>
            {
                if (eventId != EventId || body.item == null || body.item.Any(i => !Items.ContainsKey(i.id)))
                {
                    return Fail(404, "Evento o articulo no encontrado");
                }
                var list_items = body.item.Select(i => new
                {
                    i.id,
                    i.quantity,
                    photo = "",
                    Items[i.id].Name,
                    price = Money(Items[i.id].Price),
                    amount = Money(Items[i.id].Price * i.quantity),
                    iva = Money(Items[i.id].Price * i.quantity * 0.16m),
                    coin = "MXN"
                }).ToList();
                decimal subtotal = body.item.Sum(i => Items[i.id].Price * i.quantity);
                var opened = new Command
                {
                    Id = NewId(),
                    Items = body.item,
                    Subtotal = subtotal,
                    Iva = subtotal * 0.16m,
                    Total = subtotal * 1.16m,
                    Created = DateTime.UtcNow
                };
                lock (gate)
                {
                    commands[opened.Id] = opened;
                }
                return Results.Json(new
                {
                    data = new
                    {
                        @event = info,
                        list_items,
                        command = new
                        {
                            user_sale = (string)null,
                            coin_id = "MXN",
                            subtotal = Money(opened.Subtotal),
                            iva = Money(opened.Iva),
                            total = Money(opened.Total),
                            event_id = EventId,
                            id = opened.Id,
                            updated_at = opened.Created,
                            created_at = opened.Created
                        }
                    },
                    status = 200
                });
            });

            command.MapPost("/second-step", (StepBody body) =>
            {
                lock (gate)
                {
                    if (!commands.TryGetValue(body.command ?? "", out var open) || body.item == null
                        || !open.Items.OrderBy(i => i.id).SequenceEqual(body.item.OrderBy(i => i.id)))
                    {
                        return Fail(422, "La comanda no coincide con el primer paso");
                    }
                    open.Total += body.tip;
                    return Results.Json(new { data = new { @event = info, command = open.Id }, status = 200 });
                }
            });

            command.MapPost("/third-step", (StepBody body) =>
            {
                lock (gate)
                {
                    if (!users.TryGetValue(body.user_id ?? "", out var user) || !commands.TryGetValue(body.command ?? "", out var open))
                    {
                        return Fail(404, "Usuario o comanda no encontrado");
                    }
                    open.UserId = user.Id;
                    open.TrackingKey = NewId();
                    return Results.Json(new
                    {
                        data = new
                        {
                            @event = info,
                            total = new { total = Money(open.Total), iso = "MXN" },
                            user_paymenth = new { id = user.Id, name = user.Name, image = "" },
                            tracking_key = open.TrackingKey,
                            command = open.Id
                        },
                        status = 200
                    });
                }
            });

            command.MapPost("/four-step-anonymous", (StepBody body) =>
            {
                lock (gate)
                {
                    if (!commands.TryGetValue(body.command ?? "", out var open) || open.TrackingKey == null
                        || open.TrackingKey != body.tracking_key || open.Paid)
                    {
                        return Fail(409, "Clave de rastreo invalida o comanda ya pagada");
                    }
                    var user = users[open.UserId];
                    if (user.Balance < open.Total)
                    {
                        return Fail(422, "Saldo insuficiente");
                    }
                    user.Balance -= open.Total;
                    open.Paid = true;
                    return Results.Json(new
                    {
                        data = new
                        {
                            user_info = new { id = user.Id, name = user.Name, amount = Money(user.Balance), iso = "MXN", tracking_key = open.TrackingKey }
                        },
                        status = 200
                    });
                }
            });

            return app;
        }
    }
}
