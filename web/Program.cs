/*
 * Builds and runs the web host. Castle Windsor is made the service container, and controllers and
 * SignalR share one JSON converter for JToken values. JWT bearer authentication is configured from
 * the Authentication:JwtBearer section. ABP is registered against the builder's services without
 * creating its own service provider. The pipeline then runs in the order ABP, routing,
 * authentication, authorization, and ends by mapping the controllers and the two hubs.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Abp.AspNetCore;
using Abp.AspNetCore.Dependency;
using Abp.Castle.Logging.Log4Net;
using Abp.AspNetCore.SignalR.Hubs;
using Abp.Dependency;
using Castle.Facilities.Logging;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Peltafen.Compliance.Identity;
using Peltafen.Compliance.Web.Chat;
using Peltafen.Compliance.Web.Startup;

namespace Peltafen.Compliance.Web
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            // The container of IocManager.Instance becomes the host's service provider, so ABP
            // modules and ASP.NET Core resolve services from the same container.
            builder.Host.UseCastleWindsor(IocManager.Instance.IocContainer);

            var jwt = builder.Configuration.GetSection("Authentication:JwtBearer");
            builder.Services.AddControllers().AddJsonOptions(options => options.JsonSerializerOptions.Converters.Add(new JTokenJsonConverter()));
            builder.Services.AddSignalR().AddJsonProtocol(options => options.PayloadSerializerOptions.Converters.Add(new JTokenJsonConverter()));
            IdentityRegistrar.Register(builder.Services);
            builder.Services
                .AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
                .AddJwtBearer(options =>
                {
                    options.TokenValidationParameters = new TokenValidationParameters
                    {
                        ValidateIssuerSigningKey = true,
                        IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwt["SecurityKey"])),
                        ValidIssuer = jwt["Issuer"],
                        ValidAudience = jwt["Audience"]
                    };
                    // Browsers cannot set a header on a WebSocket, so the hubs take the token from the query string.
                    options.Events = new JwtBearerEvents
                    {
                        OnMessageReceived = context =>
                        {
                            // The prefix test also matches /signalr-chat, so both mapped hubs take
                            // the query-string token, while requests on other paths leave
                            // context.Token unset and keep the default handling.
                            if (context.HttpContext.Request.Path.Value?.StartsWith("/signalr") == true)
                            {
                                context.Token = context.Request.Query["access_token"];
                            }

                            return Task.CompletedTask;
                        }
                    };
                });
            builder.Services.AddAbpWithoutCreatingServiceProvider<ComplianceWebHostModule>(options =>
                options.IocManager.IocContainer.AddFacility<LoggingFacility>(f => f.LogUsing(new Log4NetLoggerFactory(Path.Combine(AppContext.BaseDirectory, "log4net.config")))));

            var app = builder.Build();
            app.UseAbp(options => options.UseAbpRequestLocalization = false);
            // Authentication and authorization come after UseRouting and before the mappings, so
            // the [AbpMvcAuthorize] checks see the matched endpoint and the authenticated user.
            app.UseRouting();
            app.UseAuthentication();
            app.UseAuthorization();
            app.MapControllers();
            app.MapHub<AbpCommonHub>("/signalr");
            // The chat hub's path shares the /signalr prefix, which is what lets the token hook
            // above serve it too.
            app.MapHub<ChatHub>("/signalr-chat");
            app.Run();
        }
    }
}
