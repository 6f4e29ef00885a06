/*
 * Hosts the real program in memory for integration tests, pointing its database and upload folder
 * into a temporary directory. Through IClassFixture, each test class gets its own files. Tests
 * register users through the public API with UserAsync, send authenticated calls with WithToken,
 * read replies with Json and reach stored rows directly with Db.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using FutureMailAPI.Data;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace FutureMailAPI.Tests;

/// <summary>
/// The real program on a temporary SQLite file and upload folder, fresh for each test class.
/// </summary>
public class ApiFactory : WebApplicationFactory<Program>
{
    /// <summary>
    /// Created with the factory, before the host starts, so ConfigureWebHost can already point into
    /// it.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("futuremail-tests-").FullName;
    /// <summary>
    /// Counter for unique user names within this factory; Interlocked keeps it unique when tests
    /// run at the same time.
    /// </summary>
    private int _users;

    protected override void ConfigureWebHost(Microsoft.AspNetCore.Hosting.IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:DefaultConnection", $"Data Source={Path.Combine(_dir, "test.db")}");
        builder.UseSetting("FileUpload:UploadPath", Path.Combine(_dir, "uploads"));
    }

    /// <summary>Runs work against the program's own database.</summary>
    public T Db<T>(Func<FutureMailDbContext, T> work)
    {
        // A fresh scope gives a context separate from those serving requests, so it sees only
        // saved changes. The scope is disposed as soon as work returns, so work must return
        // results, not queries that would run later.
        using var scope = Services.CreateScope();
        return work(scope.ServiceProvider.GetRequiredService<FutureMailDbContext>());
    }

    /// <summary>The capsule of a mail, as stored.</summary>
    public Models.TimeCapsule CapsuleOf(int mailId) => Db(db => db.TimeCapsules.Single(c => c.SentMailId == mailId));

    /// <summary>Registers a new user; returns a client carrying its token, and its id.</summary>
    public async Task<(HttpClient Client, int Id, string Name)> UserAsync(string password = "secret1")
    {
        // Names run user1, user2 and so on, and the email is the name at example.com, which tests
        // use to log in by email.
        var name = $"user{Interlocked.Increment(ref _users)}";
        var body = await Json(await CreateClient().PostAsJsonAsync("/api/v1/auth/register",
            new { username = name, email = $"{name}@example.com", password }));
        return (WithToken(body.GetProperty("data").GetProperty("token").GetString()!),
            body.GetProperty("data").GetProperty("user").GetProperty("id").GetInt32(), name);
    }

    public HttpClient WithToken(string token)
    {
        var client = CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }

    public static async Task<JsonElement> Json(HttpResponseMessage response)
    {
        var text = await response.Content.ReadAsStringAsync();
        // An empty body gives default(JsonElement), whose ValueKind is Undefined. Clone detaches
        // the root from its JsonDocument.
        return text.Length == 0 ? default : JsonDocument.Parse(text).RootElement.Clone();
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        // Pooled SQLite connections keep the file open; clearing the pools lets the directory be
        // deleted, and a delete that still fails with IOException is ignored.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        try { Directory.Delete(_dir, true); } catch (IOException) { }
    }
}
