// Stand-in for the maker's web service (app2.bravodex.net), which cannot be had here: answers every call of
// PhoneAppWebService (app/...) on this machine. Every answer is HTTP 200 with {"status":1|0,"warning":"...","result":...}.
// Feature entitlements are a licence check and stay in force: nothing here grants a feature.
// Run: dotnet run --project stubs/WebService -- --urls http://127.0.0.1:5180   (data folder: env BRAVODEX_WS_DATA)
using System.Text;
using System.Text.Json.Nodes;

namespace WebService
{
    public class Program
    {
        public static void Main(string[] args)
        {
            string dataDir = Environment.GetEnvironmentVariable("BRAVODEX_WS_DATA");
            WebApplication app = Build(args, string.IsNullOrEmpty(dataDir) ? Path.Combine(AppContext.BaseDirectory, "data") : dataDir);
            if (string.IsNullOrEmpty(app.Configuration["urls"]))
            {
                app.Urls.Add("http://127.0.0.1:5180");
            }
            app.Run();
        }

        /// <summary>Builds and starts the service on url (port 0: a free one) with its state in dataDir.</summary>
        public static Running Start(string url, string dataDir)
        {
            WebApplication app = Build(new[] { "--urls", url }, dataDir);
            app.Start();
            return new Running(app);
        }

        public class Running : IDisposable
        {
            private readonly WebApplication app;

            public Running(WebApplication app)
            {
                this.app = app;
                Url = app.Urls.First().TrimEnd('/') + "/";
            }

            /// <summary>Base URL with the trailing '/' the client expects.</summary>
            public string Url { get; }

            public void Dispose()
            {
                app.StopAsync().GetAwaiter().GetResult();
                ((IDisposable)app).Dispose();
            }
        }

        private static WebApplication Build(string[] args, string dataDir)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
            WebApplication app = builder.Build();
            Store store = Store.Load(dataDir);

            var posts = new Dictionary<string, Func<JsonObject, HttpContext, JsonObject>>
            {
                ["register_user"] = (j, ctx) =>
                {
                    string email = Str(j, "email").Trim().ToLowerInvariant();
                    string password = Str(j, "password");
                    if (!email.Contains('@') || password.Length == 0)
                    {
                        return Answer(0, "E-mail and password are required");
                    }
                    if (store.FindUser(email) != null)
                    {
                        return Answer(0, "E-mail already registered");
                    }
                    var u = new User
                    {
                        Id = store.NextUserId++, Email = email, Name = Str(j, "name"), Address = Str(j, "address"), Mobile = Str(j, "mobile"),
                        Country = Str(j, "country"), Language = Str(j, "language"), Platform = Str(j, "platform"), PasswordHash = Store.Hash(password)
                    };
                    store.Users.Add(u);
                    SendVerification(store, u, ctx);
                    return Answer(1, "", UserJson(u));
                },
                ["login_user"] = (j, ctx) =>
                {
                    User u = store.FindUser(Str(j, "email"));
                    if (u == null || !Store.Check(Str(j, "password"), u.PasswordHash))
                    {
                        return Answer(0, "Wrong e-mail or password");
                    }
                    var modules = new JsonArray();
                    foreach (Module m in store.Modules.Where(m => m.OwnerId == u.Id))
                    {
                        modules.Add(new JsonObject { ["module_id"] = m.Id, ["serial_no"] = m.SerialNo, ["mac_address"] = m.MacAddress, ["module_name"] = m.ModuleName });
                    }
                    return Answer(1, "", new JsonObject { ["user"] = UserJson(u), ["modules"] = modules });
                },
                ["resend_verification"] = (j, ctx) =>
                {
                    User u = store.FindUser(Str(j, "email"));
                    if (u == null)
                    {
                        return Answer(0, "E-mail not registered");
                    }
                    if (u.IsVerified)
                    {
                        return Answer(0, "E-mail already verified");
                    }
                    SendVerification(store, u, ctx);
                    return Answer(1, "");
                },
                ["reset_user_password"] = (j, ctx) =>
                {
                    User u = store.FindUser(Str(j, "email"));
                    if (u == null)
                    {
                        return Answer(0, "E-mail not registered");
                    }
                    u.ResetToken = Store.Token();
                    store.Save();
                    store.Mail(u.Email, "Bravodex password reset", "Follow this link to get a new password (or add &password=... to choose it):\n"
                        + BaseUrl(ctx) + "app/reset_password?token=" + u.ResetToken);
                    return Answer(1, "");
                },
                ["update_user_detail"] = (j, ctx) =>
                {
                    User u = store.FindUser(Int(j, "user_id"));
                    if (u == null || !Store.Check(Str(j, "password"), u.PasswordHash))
                    {
                        return Answer(0, "Wrong user or password");
                    }
                    string email = Str(j, "email").Trim().ToLowerInvariant();
                    if (email.Contains('@') && email != u.Email)
                    {
                        if (store.FindUser(email) != null)
                        {
                            return Answer(0, "E-mail already registered");
                        }
                        u.Email = email;
                        u.IsVerified = false;
                        SendVerification(store, u, ctx);
                    }
                    u.Name = j.ContainsKey("name") ? Str(j, "name") : u.Name;
                    u.Country = j.ContainsKey("country") ? Str(j, "country") : u.Country;
                    u.Language = j.ContainsKey("language") ? Str(j, "language") : u.Language;
                    store.Save();
                    return Answer(1, "", UserJson(u));
                },
                ["register_module_for_user"] = (j, ctx) =>
                {
                    User u = store.FindUser(Int(j, "user_id"));
                    string serial = Str(j, "serial_no").Trim();
                    string pin = Str(j, "password");
                    if (u == null || serial.Length == 0 || pin.Length == 0)
                    {
                        return Answer(0, "User, serial number and PIN are required");
                    }
                    Module m = store.FindOrAddModule(serial);
                    if (m.IsBlocked)
                    {
                        store.Save();
                        return Answer(0, m.BlockedMessage);
                    }
                    if (m.OwnerId != 0 && m.OwnerId != u.Id)
                    {
                        store.Save();
                        return Answer(0, "Module connected to a User");
                    }
                    m.OwnerId = u.Id;
                    m.PinHash = Store.Hash(pin);
                    m.ModuleName = Str(j, "module_name");
                    store.Save();
                    return Answer(1, "", ModuleJson(m));
                },
                ["use_module"] = (j, ctx) =>
                {
                    Module m = store.FindModule(Str(j, "serial_no").Trim());
                    if (m == null || m.OwnerId == 0)
                    {
                        return Answer(0, "Module not registered");
                    }
                    if (m.IsBlocked)
                    {
                        return Answer(0, m.BlockedMessage);
                    }
                    if (!Store.Check(Str(j, "password"), m.PinHash))
                    {
                        return Answer(0, "Wrong PIN");
                    }
                    return Answer(1, "", ModuleJson(m));
                },
                ["change_module_password"] = (j, ctx) =>
                {
                    Module m = store.FindModule(Str(j, "serial_no").Trim());
                    if (m == null || m.OwnerId == 0 || m.OwnerId != Int(j, "user_id"))
                    {
                        return Answer(0, "Module not registered to this user");
                    }
                    if (Str(j, "password").Length == 0)
                    {
                        return Answer(0, "PIN is required");
                    }
                    m.PinHash = Store.Hash(Str(j, "password"));
                    store.Save();
                    return Answer(1, "", ModuleJson(m));
                },
                ["de_register_module_for_user"] = (j, ctx) =>
                {
                    Module m = store.FindModule(Str(j, "serial_no").Trim());
                    if (m == null || m.OwnerId == 0 || m.OwnerId != Int(j, "user_id"))
                    {
                        return Answer(0, "Module not registered to this user");
                    }
                    m.OwnerId = 0;
                    m.PinHash = "";
                    store.Save();
                    return Answer(1, "");
                },
                ["return_the_calibration"] = (j, ctx) =>
                {
                    Module m = store.FindModule(Str(j, "serial_no").Trim());
                    if (m == null)
                    {
                        return Answer(0, "Module not found");
                    }
                    if (Str(j, "mac_address").Length > 0 && m.MacAddress != Str(j, "mac_address"))
                    {
                        m.MacAddress = Str(j, "mac_address");
                        store.Save();
                    }
                    // The maker's factory calibrations cannot be had here.
                    return Answer(0, "No calibration stored for this module");
                },
                // Entitlements: a licence check, kept in force. Nothing is granted.
                ["get_features_for_user"] = (j, ctx) => Answer(1, "", new JsonArray()),
                ["get_features_for_module"] = (j, ctx) => Answer(1, "", new JsonArray()),
                ["user_had_free_subscription"] = (j, ctx) => Answer(0, "No free trial available", 0),
            };

            app.MapPost("/app/{action}", async (string action, HttpContext ctx) =>
            {
                if (!posts.TryGetValue(action, out var handler))
                {
                    return Results.NotFound();
                }
                JsonObject j = null;
                try
                {
                    j = JsonNode.Parse(await new StreamReader(ctx.Request.Body).ReadToEndAsync()) as JsonObject;
                }
                catch (System.Text.Json.JsonException)
                {
                }
                if (j == null)
                {
                    return Json(new JsonObject { ["status"] = 0, ["warning"] = "bad json" });
                }
                lock (store)
                {
                    return Json(handler(j, ctx));
                }
            });

            app.MapGet("/app/check_module", (HttpContext ctx) =>
            {
                string serial = Query(ctx, "serial_no").Trim();
                if (serial.Length == 0)
                {
                    return Json(Answer(0, "Module not found"));
                }
                int.TryParse(Query(ctx, "user_id"), out int userId);
                lock (store)
                {
                    int known = store.Modules.Count;
                    Module m = store.FindOrAddModule(serial);
                    if (store.Modules.Count != known)
                    {
                        store.Save();
                    }
                    string warning = (m.OwnerId != 0 && m.OwnerId != userId) ? "Module connected to a User" : "";
                    return Json(Answer(1, warning, ModuleJson(m)));
                }
            });

            app.MapGet("/app/subscription_email", (HttpContext ctx) =>
            {
                lock (store)
                {
                    int.TryParse(Query(ctx, "user_id"), out int userId);
                    User u = store.FindUser(userId);
                    if (u == null)
                    {
                        return Json(Answer(0, "User not found"));
                    }
                    string name, terms, pay;
                    try
                    {
                        name = Base64(Query(ctx, "subscription_name"));
                        terms = Base64(Query(ctx, "toc_link"));
                        pay = Base64(Query(ctx, "pay_link"));
                    }
                    catch (FormatException)
                    {
                        return Json(Answer(0, "bad query"));
                    }
                    store.Mail(u.Email, "Subscription: " + name, "Terms and conditions: " + terms + "\nPay here: " + pay);
                    return Json(Answer(1, "", new JsonObject { ["subscription_name"] = name, ["paid"] = false }));
                }
            });

            app.MapGet("/app/verify_email", (HttpContext ctx) =>
            {
                string token = Query(ctx, "token");
                lock (store)
                {
                    User u = token.Length == 0 ? null : store.Users.Find(x => x.VerifyToken == token);
                    if (u == null)
                    {
                        return Json(Answer(0, "Link not valid"));
                    }
                    u.IsVerified = true;
                    u.VerifyToken = null;
                    store.Save();
                    return Json(Answer(1, "", new JsonObject { ["email"] = u.Email, ["is_verified"] = true }));
                }
            });

            app.MapGet("/app/reset_password", (HttpContext ctx) =>
            {
                string token = Query(ctx, "token");
                string password = Query(ctx, "password");
                lock (store)
                {
                    User u = token.Length == 0 ? null : store.Users.Find(x => x.ResetToken == token);
                    if (u == null)
                    {
                        return Json(Answer(0, "Link not valid"));
                    }
                    if (password.Length == 0)
                    {
                        password = Store.Token().Substring(0, 10);
                    }
                    u.PasswordHash = Store.Hash(password);
                    u.ResetToken = null;
                    store.Save();
                    return Json(Answer(1, "", new JsonObject { ["email"] = u.Email, ["password"] = password }));
                }
            });

            return app;
        }

        private static void SendVerification(Store store, User u, HttpContext ctx)
        {
            u.VerifyToken = Store.Token();
            store.Save();
            store.Mail(u.Email, "Verify your Bravodex account", "Follow this link to verify your e-mail:\n"
                + BaseUrl(ctx) + "app/verify_email?token=" + u.VerifyToken);
        }

        private static JsonObject Answer(int status, string warning, JsonNode result = null)
        {
            return new JsonObject { ["status"] = status, ["warning"] = warning, ["result"] = result ?? new JsonObject() };
        }

        private static IResult Json(JsonObject o)
        {
            return Results.Text(o.ToJsonString(), "application/json", Encoding.UTF8);
        }

        private static JsonObject UserJson(User u)
        {
            return new JsonObject
            {
                ["id"] = u.Id, ["name"] = u.Name, ["email"] = u.Email, ["country"] = u.Country, ["language"] = u.Language, ["is_verified"] = u.IsVerified
            };
        }

        private static JsonObject ModuleJson(Module m)
        {
            return new JsonObject
            {
                ["id"] = m.Id, ["serial_no"] = m.SerialNo, ["mac_address"] = m.MacAddress, ["module_name"] = m.ModuleName,
                ["is_blocked"] = m.IsBlocked, ["blocked_message"] = m.BlockedMessage
            };
        }

        private static string Str(JsonObject j, string key)
        {
            return j[key] is JsonValue v ? v.ToString() : "";
        }

        private static int Int(JsonObject j, string key)
        {
            int.TryParse(Str(j, key), out int n);
            return n;
        }

        private static string Query(HttpContext ctx, string key)
        {
            return ctx.Request.Query[key].ToString();
        }

        // The client sends base64 without URL-encoding, so a '+' arrives as a space.
        private static string Base64(string s)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(s.Replace(' ', '+')));
        }

        private static string BaseUrl(HttpContext ctx)
        {
            return ctx.Request.Scheme + "://" + ctx.Request.Host + "/";
        }
    }
}
