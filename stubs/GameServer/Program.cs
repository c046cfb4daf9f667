// Stand-in for the game's server: `dotnet run --project stubs/GameServer -- --urls http://127.0.0.1:5080`.
GameServer.Server.Build(args).Run();
