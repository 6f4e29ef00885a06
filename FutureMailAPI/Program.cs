using FutureMailAPI.Data;
using FutureMailAPI.Filters;
using FutureMailAPI.Helpers;
using FutureMailAPI.Services;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.FileProviders;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddDbContext<FutureMailDbContext>(options =>
    options.UseSqlite(builder.Configuration.GetConnectionString("DefaultConnection")));

builder.Services.AddScoped<IPasswordHelper, PasswordHelper>();
builder.Services.AddScoped<IUserService, UserService>();
builder.Services.AddScoped<IAuthService, AuthService>();
builder.Services.AddScoped<IOAuthService, OAuthService>();
builder.Services.AddScoped<IMailService, MailService>();
builder.Services.AddScoped<ITimeCapsuleService, TimeCapsuleService>();
builder.Services.AddScoped<IPersonalSpaceService, PersonalSpaceService>();
builder.Services.AddScoped<IFileUploadService, FileUploadService>();
builder.Services.AddScoped<IAIAssistantService, AIAssistantService>();
builder.Services.AddScoped<INotificationService, NotificationService>();
builder.Services.AddScoped<IInitializationService, InitializationService>();

// Every action passes OAuthAuthenticationFilter unless it is [AllowAnonymous].
builder.Services.AddControllers(options => options.Filters.Add<OAuthAuthenticationFilter>());

// The filter authenticates; the scheme serves Forbid() with the filter's validation settings.
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
    .AddJwtBearer(options => options.TokenValidationParameters =
        OAuthAuthenticationFilter.CreateValidationParameters(builder.Configuration));

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    await scope.ServiceProvider.GetRequiredService<IInitializationService>().InitializeAsync();
}

// Uploaded files are served from the upload folder at /uploads, where FileUpload:BaseUrl points.
var uploadPath = Path.GetFullPath(app.Configuration["FileUpload:UploadPath"] ?? "uploads");
Directory.CreateDirectory(uploadPath);
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(uploadPath),
    RequestPath = "/uploads"
});

app.MapControllers();

app.Run();

/// <summary>
/// Lets the tests start the program through WebApplicationFactory.
/// </summary>
public partial class Program { }
