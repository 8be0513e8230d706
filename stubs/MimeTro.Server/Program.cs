// Stand-in for the MimeTro backend: its start, e.g. dotnet run --project stubs/MimeTro.Server -- --urls http://127.0.0.1:5080
MimeTro.Server.ServerApp.Build(args).Run();
