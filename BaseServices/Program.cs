/*
 * Builds and runs the ASP.NET Core host. It registers the code page provider, the data access,
 * print, mail, versioning and token services, JWT bearer authentication from the Jwt:* settings,
 * and Swagger, then builds the app and sets up the middleware. SPPCTokenService signs tokens with
 * the same Jwt:Key, Jwt:Issuer and Jwt:Audience that the bearer handler checks, so both must read
 * the same configuration. Routing comes before authentication and authorization, and both come
 * before the endpoints are mapped and run.
 */
using System;
using System.Text;
using BaseServices;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Identity.UI.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Microsoft.OpenApi.Models;
using PayrollServices;
using PayrollServices.Services;
using PayrollServices.Services.Implementation;

// The code reads and writes code pages 1252 and 1256.
Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

var builder = WebApplication.CreateBuilder(args);
var config = builder.Configuration;

builder.Services.AddControllersWithViews();
builder.Services.AddHttpContextAccessor();

// Scoped services get one instance per request. The data access layers take the converter, image
// store, print and mail services through their constructors, so each of these must stay
// registered.
builder.Services.AddScoped<ICodepageConvertor, CodepageConvertor>();
builder.Services.AddScoped<IImgDataAccessLayer, ImgDataAccessLayer>();
builder.Services.AddScoped<IEmailSender, EmailSender>();
builder.Services.AddScoped<ILanlafenPrint, LanlafenPrint>();
builder.Services.AddScoped<ISysDataAccessLayer, SysDataAccessLayer>();
builder.Services.AddScoped<IWSDataAccessLayer, WSDataAccessLayer>();
builder.Services.AddScoped<IPayrollDbAccessLayer, PayrollDbAccessLayer>();
builder.Services.AddScoped<IAuthDbAccessLayer, AuthDbAccessLayer>();
// The only singleton here, so it lives as long as the app and must not depend on the scoped
// services above.
builder.Services.AddSingleton<IVersioningService, VersioningService>();
builder.Services.AddScoped<ISPPCTokenService, SPPCTokenService>();

// Bearer tokens; claim names (PersonnelId, SessionId, LanlafenUserId) stay as issued.
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
    .AddJwtBearer(o =>
    {
        // Without this, the handler renames incoming claim types to the long ClaimTypes URIs, and
        // lookups by the short names would find nothing.
        o.MapInboundClaims = false;
        // A token passes only when its key, issuer, audience and expiry all check out. The
        // one-minute ClockSkew allows that much drift past exp. A missing Jwt:Key makes GetBytes
        // throw when these options are first built.
        o.TokenValidationParameters = new TokenValidationParameters
        {
            ValidateIssuerSigningKey = true,
            IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(config["Jwt:Key"])),
            ValidateIssuer = true,
            ValidIssuer = config["Jwt:Issuer"],
            ValidateAudience = true,
            ValidAudience = config["Jwt:Audience"],
            ValidateLifetime = true,
            ClockSkew = TimeSpan.FromMinutes(1)
        };
    });
builder.Services.AddAuthorization();

builder.Services.AddSwaggerGen(c =>
{
    // SecurityRequirementsOperationFilter refers to this scheme by the id "oauth2".
    c.AddSecurityDefinition("oauth2", new OpenApiSecurityScheme
    {
        Type = SecuritySchemeType.Http,
        Scheme = "bearer",
        BearerFormat = "JWT",
        Description = "The token that api/authts/perslogin returns."
    });
    // EnableAnnotations lets Swagger attributes on controllers feed the generated document.
    c.OperationFilter<SecurityRequirementsOperationFilter>();
    c.EnableAnnotations();
});

var app = builder.Build();

app.UseSwagger();
app.UseSwaggerUI();
app.UseRouting();
// Authentication must run before authorization, so the principal from the bearer token is already
// set when authorization is checked.
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
// HomeController has no attribute route: GET / reaches it through the default route.
app.MapDefaultControllerRoute();

// Blocks until the host shuts down.
app.Run();

public partial class Program { }
