/*
 * Checks file uploads sent as multipart forms: generic attachments, and avatars that also get a
 * thumbnail. The Form helper builds the request with a "file" part and an optional "type" field.
 * Stored files are fetched back by the path of their returned URL, using a client with no token,
 * so they are readable without signing in. The file-info and delete routes resolve a fileId only
 * for its owner and answer 404 or 400 for an unknown id.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using static FutureMailAPI.Tests.MailTests;

namespace FutureMailAPI.Tests;

public class UploadTests : IClassFixture<ApiFactory>
{
    private readonly ApiFactory _app;

    public UploadTests(ApiFactory app) => _app = app;

    /// <summary>
    /// The text is sent as UTF-8 bytes under the given content type and file name. The "type" field
    /// is added only when one is passed.
    /// </summary>
    private static MultipartFormDataContent Form(string fileName, string contentType, string text, string? type = null)
    {
        var file = new ByteArrayContent(Encoding.UTF8.GetBytes(text));
        file.Headers.ContentType = new MediaTypeHeaderValue(contentType);
        var form = new MultipartFormDataContent { { file, "file", fileName } };
        if (type != null) form.Add(new StringContent(type), "type");
        return form;
    }

    [Fact]
    public async Task An_attachment_is_stored_by_user_and_can_be_fetched()
    {
        var (client, id, _) = await _app.UserAsync();
        var form = Form("note.pdf", "application/pdf", "hello attachment", "DOCUMENT");
        // The category value becomes a folder in the stored path.
        form.Add(new StringContent("docs"), "category");

        var file = await ResultData(await client.PostAsync("/api/v1/upload/attachment", form));
        var url = new Uri(file.GetProperty("fileUrl").GetString()!);
        // The path is the user id, then the category, then the file id with the original
        // extension. The size is the UTF-8 byte count of "hello attachment", 16. The type string
        // DOCUMENT comes back as the number 3.
        Assert.Equal(($"/uploads/{id}/docs/{file.GetProperty("fileId").GetString()}.pdf", "note.pdf", 16L, "application/pdf", 3),
            (url.AbsolutePath, file.GetProperty("fileName").GetString(), file.GetProperty("fileSize").GetInt64(), file.GetProperty("contentType").GetString(), file.GetProperty("type").GetInt32()));
        // Only the path of the URL is used, so the test host's client can fetch the stored bytes.
        Assert.Equal("hello attachment", await _app.CreateClient().GetStringAsync(url.AbsolutePath));
    }

    [Fact]
    public async Task An_attachment_of_a_disallowed_type_or_empty_is_refused()
    {
        var (client, _, _) = await _app.UserAsync();
        var wrongType = await client.PostAsync("/api/v1/upload/attachment", Form("note.pdf", "application/pdf", "x", "IMAGE"));
        var empty = await client.PostAsync("/api/v1/upload/attachment", Form("note.pdf", "application/pdf", "", "DOCUMENT"));
        // A .txt name is refused even with an image content type, so the file name's extension is
        // checked as well as the declared type.
        var misnamed = await client.PostAsync("/api/v1/upload/attachment", Form("photo.txt", "image/png", "x", "IMAGE"));

        Assert.Equal("不支持的文件类型", (await ApiFactory.Json(wrongType)).GetProperty("message").GetString());
        Assert.Equal("不支持的文件类型", (await ApiFactory.Json(misnamed)).GetProperty("message").GetString());
        // An empty file gives 400.
        Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
    }

    private async Task<(HttpClient Client, int Id, JsonElement File)> AvatarAsync()
    {
        var (client, id, _) = await _app.UserAsync();
        // The form says DOCUMENT, but the avatar route stores the file as an image regardless.
        return (client, id, await ResultData(await client.PostAsync("/api/v1/FileUpload/avatar", Form("me.png", "image/png", "png bytes", "DOCUMENT"))));
    }

    [Fact]
    public async Task An_avatar_is_an_image_stored_under_avatar_with_a_thumbnail()
    {
        var (client, id, file) = await AvatarAsync();
        var fileId = file.GetProperty("fileId").GetString();

        // Avatars come back with type 0 whatever type the form sent.
        Assert.Equal(0, file.GetProperty("type").GetInt32());
        Assert.Equal($"/uploads/{id}/avatar/{fileId}.png", new Uri(file.GetProperty("fileUrl").GetString()!).AbsolutePath);
        // The thumbnail holds the same bytes as the upload, so fetching it returns the original
        // text.
        Assert.Equal("png bytes", await _app.CreateClient().GetStringAsync(new Uri(file.GetProperty("thumbnailUrl").GetString()!).AbsolutePath));
        var pdf = await ApiFactory.Json(await client.PostAsync("/api/v1/FileUpload/avatar", Form("me.pdf", "application/pdf", "x")));
        // A PDF sent as an avatar fails, with success set to false in the envelope.
        Assert.False(pdf.GetProperty("success").GetBoolean());
    }

    [Fact]
    public async Task File_info_answers_the_callers_file_and_404_for_an_unknown_id()
    {
        var (client, _, file) = await AvatarAsync();
        var fileId = file.GetProperty("fileId").GetString();

        var info = await ResultData(await client.GetAsync($"/api/v1/FileUpload/info/{fileId}"));
        // The size 9 is the byte count of "png bytes".
        Assert.Equal((fileId, "image/png", 9L), (info.GetProperty("fileId").GetString(), info.GetProperty("contentType").GetString(), info.GetProperty("fileSize").GetInt64()));
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/v1/FileUpload/info/unknown")).StatusCode);
    }

    [Fact]
    public async Task Delete_removes_the_file_and_its_thumbnail_and_refuses_an_unknown_id()
    {
        var (client, _, file) = await AvatarAsync();
        var fileId = file.GetProperty("fileId").GetString();

        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"/api/v1/FileUpload/{fileId}")).StatusCode);
        // After deletion, both the file and its thumbnail return 404 from the static path.
        Assert.Equal(HttpStatusCode.NotFound, (await _app.CreateClient().GetAsync(new Uri(file.GetProperty("fileUrl").GetString()!).AbsolutePath)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _app.CreateClient().GetAsync(new Uri(file.GetProperty("thumbnailUrl").GetString()!).AbsolutePath)).StatusCode);
        // Deleting the same id again gives 400, not 404.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.DeleteAsync($"/api/v1/FileUpload/{fileId}")).StatusCode);
    }
}
