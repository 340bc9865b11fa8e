// Stand-in of the back-end web services: runs alone on 127.0.0.1, port MELBETRA_SERVER_PORT (default 5080).
using System;
using MELBETRA.Server;
using Microsoft.Extensions.Hosting;

var (app, url) = StandInServer.Start(int.Parse(Environment.GetEnvironmentVariable("MELBETRA_SERVER_PORT") ?? "5080"));
Console.WriteLine($"Stand-in server listening on {url}");
app.WaitForShutdown();
