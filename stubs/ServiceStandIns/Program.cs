using ServiceStandIns;

var port = args.Select(a => a.StartsWith("--port=") ? int.Parse(a["--port=".Length..]) : (int?)null).FirstOrDefault(p => p != null) ?? 5199;
var app = await StandInServer.StartAsync(port);
Console.WriteLine($"Service stand-ins listening on {app.Address()}");
await app.WaitForShutdownAsync();
