/*
 * Integration tests for accounts and authentication against the in-memory host from ApiFactory,
 * with one database shared per class. Each test registers its own users through UserAsync, so no
 * two tests share an account, and the default password is secret1. Replies are read as JSON,
 * mostly the success, message and data members. Some tests change rows through Db to reach states
 * no endpoint sets here, such as a disabled or deleted user. Token acceptance is checked by
 * calling the mail list, which answers 200 for an accepted token and 401 otherwise.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using FutureMailAPI.Models;
using Microsoft.IdentityModel.Tokens;

namespace FutureMailAPI.Tests;

public class AccountTests : IClassFixture<ApiFactory>
{
    private readonly ApiFactory _app;

    public AccountTests(ApiFactory app) => _app = app;

    private Task<HttpResponseMessage> Post(string url, object body, HttpClient? client = null) =>
        (client ?? _app.CreateClient()).PostAsJsonAsync(url, body);

    private async Task<JsonElement> PostJson(string url, object body, HttpClient? client = null) =>
        await ApiFactory.Json(await Post(url, body, client));

    /// <summary>
    /// Password grant using the built-in default client's credentials. loginType is passed through
    /// unchanged; the email case below sends 1.
    /// </summary>
    private Task<JsonElement> Grant(string username, string password, int loginType = 0) =>
        PostJson("/api/v1/auth/token", new { clientId = "futuremail_default_client", clientSecret = "futuremail_default_secret", username, password, loginType });

    [Fact]
    public async Task Register_refuses_a_taken_username_and_a_taken_email()
    {
        var (_, _, name) = await _app.UserAsync();
        var byName = await PostJson("/api/v1/auth/register", new { username = name, email = "other@example.com", password = "secret1" });
        var byEmail = await PostJson("/api/v1/auth/register", new { username = "another", email = $"{name}@example.com", password = "secret1" });

        Assert.False(byName.GetProperty("success").GetBoolean());
        Assert.Equal("用户名已存在", byName.GetProperty("message").GetString());
        Assert.Equal("邮箱已被注册", byEmail.GetProperty("message").GetString());
    }

    [Fact]
    public async Task Login_by_username_and_email_sets_last_login_and_refuses_a_wrong_password()
    {
        var (client, _, name) = await _app.UserAsync();
        // Clearing LastLoginAt first means a non-null value in the profile can only come from the
        // login below.
        _app.Db(db => { db.Users.Single(u => u.Username == name).LastLoginAt = null; return db.SaveChanges(); });

        var byEmail = await PostJson("/api/v1/auth/login", new { usernameOrEmail = $"{name}@example.com", password = "secret1" });
        var wrong = await PostJson("/api/v1/auth/login", new { usernameOrEmail = name, password = "wrong-1" });
        var profile = await ApiFactory.Json(await client.GetAsync("/api/v1/user/profile"));

        Assert.True(byEmail.GetProperty("success").GetBoolean());
        Assert.False(wrong.GetProperty("success").GetBoolean());
        Assert.NotEqual(JsonValueKind.Null, profile.GetProperty("data").GetProperty("lastLoginAt").ValueKind);
    }

    [Fact]
    public async Task Logout_clears_the_refresh_token()
    {
        var (client, id, _) = await _app.UserAsync();
        var response = await client.PostAsync("/api/v1/auth/logout", null);

        Assert.True((await ApiFactory.Json(response)).GetProperty("success").GetBoolean());
        // Read straight from the database, because neither refresh field appears in any user
        // reply.
        var user = _app.Db(db => db.Users.Single(u => u.Id == id));
        Assert.Null(user.RefreshToken);
        Assert.Null(user.RefreshTokenExpiryTime);
    }

    [Fact]
    public async Task Password_grant_gives_a_token_that_user_endpoints_accept()
    {
        var (_, _, name) = await _app.UserAsync();
        var grant = await Grant(name, "secret1");
        var token = grant.GetProperty("data").GetProperty("accessToken").GetString()!;

        // Two grants in a row must give different access tokens.
        Assert.NotEqual(token, (await Grant(name, "secret1")).GetProperty("data").GetProperty("accessToken").GetString());
        Assert.Equal(HttpStatusCode.OK, (await _app.WithToken(token).GetAsync("/api/v1/mails")).StatusCode);
    }

    [Fact]
    public async Task Password_grant_finds_by_email_and_refuses_a_wrong_password_and_a_disabled_user()
    {
        var (_, id, name) = await _app.UserAsync();
        Assert.True((await Grant($"{name}@example.com", "secret1", 1)).GetProperty("success").GetBoolean());
        Assert.Equal("密码错误", (await Grant(name, "wrong-1")).GetProperty("message").GetString());

        // The account is disabled directly in the database, then the same correct password must be
        // refused with the disabled message.
        _app.Db(db => { db.Users.Single(u => u.Id == id).Status = UserStatus.Disabled; return db.SaveChanges(); });
        Assert.Equal("账户已被禁用", (await Grant(name, "secret1")).GetProperty("message").GetString());
    }

    [Fact]
    public async Task Refresh_rotates_the_pair_and_retires_the_old_tokens()
    {
        var (_, _, name) = await _app.UserAsync();
        var old = (await Grant(name, "secret1")).GetProperty("data");
        var request = new { refreshToken = old.GetProperty("refreshToken").GetString(), clientId = "futuremail_default_client", clientSecret = "futuremail_default_secret" };

        // The same refresh token is sent twice. The first use rotates the pair, the second must
        // fail, and the access token from the original grant must then be rejected.
        var renewed = await PostJson("/api/v1/auth/refresh", request);
        var again = await PostJson("/api/v1/auth/refresh", request);

        var fresh = renewed.GetProperty("data").GetProperty("accessToken").GetString()!;
        Assert.Equal(HttpStatusCode.OK, (await _app.WithToken(fresh).GetAsync("/api/v1/mails")).StatusCode);
        Assert.False(again.GetProperty("success").GetBoolean());
        Assert.Equal(HttpStatusCode.Unauthorized, (await _app.WithToken(old.GetProperty("accessToken").GetString()!).GetAsync("/api/v1/mails")).StatusCode);
    }

    [Fact]
    public async Task Revoke_stops_the_token_and_answers_false_for_an_unknown_one()
    {
        var (_, _, name) = await _app.UserAsync();
        var token = (await Grant(name, "secret1")).GetProperty("data").GetProperty("accessToken").GetString()!;

        // The revoke body is a bare JSON string and the reply a bare boolean, not the usual
        // envelope.
        Assert.True((await PostJson("/api/v1/auth/revoke", token)).GetBoolean());
        Assert.False((await PostJson("/api/v1/auth/revoke", "unknown")).GetBoolean());
        Assert.Equal(HttpStatusCode.Unauthorized, (await _app.WithToken(token).GetAsync("/api/v1/mails")).StatusCode);
    }

    [Fact]
    public async Task Userinfo_answers_the_caller_without_secrets()
    {
        var (client, id, _) = await _app.UserAsync();
        // The raw text is searched so that a secret field anywhere in the reply, in any casing,
        // fails the test; the id sits at the root, not under data.
        var text = await (await client.GetAsync("/api/v1/auth/userinfo")).Content.ReadAsStringAsync();

        Assert.Equal(id, JsonDocument.Parse(text).RootElement.GetProperty("id").GetInt32());
        Assert.DoesNotContain("passwordHash", text, StringComparison.OrdinalIgnoreCase);
        Assert.DoesNotContain("salt", text, StringComparison.OrdinalIgnoreCase);
        Assert.DoesNotContain("refreshToken", text, StringComparison.OrdinalIgnoreCase);
    }

    [Fact]
    public async Task A_user_reads_and_updates_only_their_own_record()
    {
        var (client, id, _) = await _app.UserAsync();
        var (_, otherId, _) = await _app.UserAsync();

        await client.PutAsJsonAsync($"/api/v1/users/{id}", new { nickname = "Ali", avatar = "http://x/a.png" });
        // The update reply is not checked; this read shows whether the change was stored.
        var own = await ApiFactory.Json(await client.GetAsync($"/api/v1/users/{id}"));

        Assert.Equal("Ali", own.GetProperty("data").GetProperty("nickname").GetString());
        // Both reading and updating another user's record must give 403.
        Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync($"/api/v1/users/{otherId}")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await client.PutAsJsonAsync($"/api/v1/users/{otherId}", new { nickname = "x" })).StatusCode);
    }

    [Fact]
    public async Task Change_password_checks_the_current_one_and_swaps_the_login()
    {
        var (client, id, name) = await _app.UserAsync();
        var url = $"/api/v1/users/{id}/change-password";

        // A wrong current password gives 400 and leaves the password as it was, so the next
        // request can still send secret1.
        Assert.Equal(HttpStatusCode.BadRequest, (await Post(url, new { currentPassword = "wrong-1", newPassword = "secret2" }, client)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Post(url, new { currentPassword = "secret1", newPassword = "secret2" }, client)).StatusCode);

        Assert.True((await PostJson("/api/v1/auth/login", new { usernameOrEmail = name, password = "secret2" })).GetProperty("success").GetBoolean());
        Assert.False((await PostJson("/api/v1/auth/login", new { usernameOrEmail = name, password = "secret1" })).GetProperty("success").GetBoolean());
    }

    /// <summary>
    /// Builds an HS256 token carrying only a NameIdentifier claim, with the issuer and audience
    /// that the first assertion of the filter test shows the program accepts. NotBefore sits two
    /// hours before Expires so it stays earlier than Expires even for a token that has already
    /// expired.
    /// </summary>
    private static string Jwt(string key, DateTime expires, int userId)
    {
        var handler = new JwtSecurityTokenHandler();
        return handler.WriteToken(handler.CreateToken(new SecurityTokenDescriptor
        {
            Subject = new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, userId.ToString()) }),
            NotBefore = expires.AddHours(-2),
            Expires = expires,
            Issuer = "FutureMailAPI",
            Audience = "FutureMailClient",
            SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.ASCII.GetBytes(key)), SecurityAlgorithms.HmacSha256Signature)
        }));
    }

    [Fact]
    public async Task The_filter_refuses_bad_headers_foreign_expired_and_orphaned_tokens()
    {
        // The first assertion shows that a token signed with this key, for a live user, is
        // accepted.
        const string key = "FutureMailAPI-local-signing-key-change-me-0123456789";
        var (_, id, _) = await _app.UserAsync();
        var orphan = await _app.UserAsync();
        // Deleting the second user leaves its client holding a correctly signed token for an id
        // that no longer exists.
        _app.Db(db => { db.Users.Remove(db.Users.Single(u => u.Id == orphan.Id)); return db.SaveChanges(); });
        Assert.Equal(HttpStatusCode.OK, (await _app.WithToken(Jwt(key, DateTime.UtcNow.AddHours(1), id)).GetAsync("/api/v1/mails")).StatusCode);

        var malformed = _app.CreateClient();
        malformed.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "Token abc");
        // Each client fails in one way: no header, a scheme other than Bearer, a different signing
        // key, expiry one minute ago, and a deleted user.
        foreach (var client in new[]
        {
            _app.CreateClient(),
            malformed,
            _app.WithToken(Jwt("another-signing-key-of-enough-length-0123456789", DateTime.UtcNow.AddHours(1), id)),
            _app.WithToken(Jwt(key, DateTime.UtcNow.AddMinutes(-1), id)),
            orphan.Client,
        })
        {
            Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/v1/mails")).StatusCode);
        }
    }
}
