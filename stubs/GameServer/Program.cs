// Stand-in for the game's servers: GameServer <folder> [port, 8080] [KB a second sent per download, 0 for no limit]
using System;
using System.Threading;

GameServer.Start(args[0], args.Length > 1 ? int.Parse(args[1]) : 8080, args.Length > 2 ? int.Parse(args[2]) : 0);
Console.WriteLine("serving " + args[0] + " on 127.0.0.1");
Thread.Sleep(Timeout.Infinite);
