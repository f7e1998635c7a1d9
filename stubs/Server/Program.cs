// Stand-in for the air-quality API, the app's backend and the station-list file (none reachable here): dotnet run --project stubs/Server -- PORT
using Microsoft.Extensions.Hosting;
Server.ServerApp.Start(args.Length > 0 ? int.Parse(args[0]) : 5080).WaitForShutdown();
