/*
 * Checks startup and authentication: the first host start creates and seeds the database,
 * protected routes refuse calls without a token, and a token from login is accepted.
 */
using System.Net;
using System.Net.Http.Json;

namespace FutureMailAPI.Tests;

public class StartupTests : IClassFixture<ApiFactory>
{
    private readonly ApiFactory _app;

    public StartupTests(ApiFactory app) => _app = app;

    [Fact]
    public void Start_creates_the_database_and_seeds_the_default_client()
    {
        // Creating a client starts the host, which runs database creation and seeding before the
        // query below.
        _app.CreateClient();
        var client = _app.Db(db => db.OAuthClients.Single(c => c.ClientId == "futuremail_default_client"));
        Assert.True(client.IsActive);
    }

    [Fact]
    public async Task A_call_without_token_is_refused_while_an_anonymous_action_passes()
    {
        var client = _app.CreateClient();
        // The profile route requires a token, while the public capsule list allows anonymous
        // callers.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/v1/user/profile")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/api/v1/TimeCapsules/public")).StatusCode);
    }

    [Fact]
    public async Task Register_then_login_give_a_token_that_the_profile_accepts()
    {
        var client = _app.CreateClient();
        // The username "alice" is fixed, so it relies on no other test in this fixture registering
        // it.
        await client.PostAsJsonAsync("/api/v1/auth/register", new { username = "alice", email = "alice@example.com", password = "secret1" });
        var login = await ApiFactory.Json(await client.PostAsJsonAsync("/api/v1/auth/login", new { usernameOrEmail = "alice", password = "secret1" }));
        var token = login.GetProperty("data").GetProperty("token").GetString()!;

        // WithToken gives a client that sends the login token, so success proves the token
        // authenticates.
        var profile = await ApiFactory.Json(await _app.WithToken(token).GetAsync("/api/v1/user/profile"));
        Assert.Equal("alice", profile.GetProperty("data").GetProperty("username").GetString());
    }
}
