using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace PhoneControl;

/// <summary>
/// A status answer for whoever sits in front of this computer, bound to the
/// 127.0.0.1 interface only.
/// </summary>
internal sealed class ServiceApi
{
    readonly IWebHost _app;

    ServiceApi(IWebHost app) => _app = app;

    public static ServiceApi Start(int port, string version, MainForm window, HidLink hid,
                                   ScreenGrabber grabber, AutoRestart autoRestart, Settings settings,
                                   Action<string> log)
    {
        var builder = new WebHostBuilder().UseContentRoot(AppContext.BaseDirectory);
        // The framework logs nothing; the service's own messages go through log.
        builder.ConfigureLogging(logging => logging.ClearProviders());
        builder.UseShutdownTimeout(TimeSpan.FromSeconds(2));

        // 127.0.0.1 and nothing else: from the LAN you do not even reach that far.
        builder.UseKestrel(options =>
        {
            options.AddServerHeader = false;
            options.Listen(System.Net.IPAddress.Loopback, port);
        });

        // Local names only. IsLoopback on the remote address is not enough: a request
        // forwarded through a proxy would arrive on loopback with a hostname of the
        // attacker's choosing, so the Host header has to be the address itself.
        var allowedHosts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            $"localhost:{port}",
            $"127.0.0.1:{port}"
        };
        // Compared whole, scheme and port included: an https origin, or one without the port, does
        // not match.
        var allowedOrigins = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            $"http://localhost:{port}",
            $"http://127.0.0.1:{port}"
        };

        builder.Configure(app => {
        // Registered before the endpoint, so it runs before it on every request.
        app.Use(async (HttpContext context, Func<Task> next) =>
        {
            var remote = context.Connection.RemoteIpAddress;
            bool local = remote != null && System.Net.IPAddress.IsLoopback(remote);
            // The port is part of the comparison, so a bare "localhost" Host is refused.
            bool rightHost = allowedHosts.Contains(context.Request.Host.Value ?? string.Empty);

            // A request without an Origin is accepted only for GET; with one, the
            // origin must be this service itself.
            string origin = context.Request.Headers["Origin"].ToString();
            bool write = !HttpMethods.IsGet(context.Request.Method);
            // A POST without an Origin gets false and is refused; a GET without one passes.
            bool sameSite = origin.Length == 0 ? !write : allowedOrigins.Contains(origin);

            // Browsers send this header: only same-origin requests and direct
            // navigation pass. Without it, the checks above decide.
            string fetchSite = context.Request.Headers["Sec-Fetch-Site"].ToString();
            // "none" is what a browser sends for an address typed by the user; "same-site" and
            // "cross-site" are refused.
            bool fetchSiteOk = fetchSite.Length == 0 || fetchSite is "same-origin" or "none";

            if (!local || !rightHost || !sameSite || !fetchSiteOk)
            {
                context.Response.StatusCode = StatusCodes.Status403Forbidden;
                // Returning without calling next ends the request with an empty 403.
                return;
            }

            context.Response.Headers["Cache-Control"] = "no-store";
            context.Response.Headers["X-Content-Type-Options"] = "nosniff";
            await next();
        });

        // The anonymous object is serialized under its property names; ui is null while the window
        // is closing.
        app.Run(async context =>
        {
            if (!HttpMethods.IsGet(context.Request.Method) || context.Request.Path != "/api/status")
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                return;
            }
            context.Response.ContentType = "application/json; charset=utf-8";
            await context.Response.WriteAsync(JsonSerializer.Serialize(new
            {
                version,
                bluetooth = hid.GetStatus(),
                screen = grabber.GetStatus(),
                autoRestart = autoRestart.GetStatus(),
                ui = OnWindow<Dictionary<string, object>>(window, window.Describe),
            }, new JsonSerializerOptions(JsonSerializerDefaults.Web)));
        });
        });
        var app = builder.Build();

        // Blocks until the host has started, so the log line below follows a running listener.
        app.StartAsync().GetAwaiter().GetResult();
        log($"[service] answering on http://127.0.0.1:{port}/api/status (this computer only)");
        return new ServiceApi(app);
    }

    /// <summary>
    /// The window may be closing: a call queued for it then has nothing to invoke
    /// on. Whoever asks gets `whenClosing` back.
    /// </summary>
    static T? OnWindow<T>(MainForm window, Func<T> what, T? whenClosing = default)
    {
        try
        {
            // Invoke runs Describe on the window's UI thread and holds the request until it
            // returns; if the handle goes away between the check and the call, the catch below
            // answers instead.
            return window.IsDisposed || !window.IsHandleCreated ? whenClosing : (T?)window.Invoke(what);
        }
        catch (InvalidOperationException)
        {
            return whenClosing;
        }
    }

    public void Stop()
    {
        // Waits up to 2 s; the listed exceptions from an already stopping or disposed host are
        // ignored.
        try { _app.StopAsync(TimeSpan.FromSeconds(2)).GetAwaiter().GetResult(); }
        catch (Exception ex) when (ex is OperationCanceledException or ObjectDisposedException or AggregateException) { }
    }
}
