/*
 * The start: `dotnet run --project example [-- SCENE]` loads SCENE (Game by default, which opens
 * the main menu) and reads typed commands from standard input, one a line.
 */
using System;

public static class Program {
	public static void Main(string[] args) {
		Host.Boot(args.Length > 0 ? args[0] : "Game");
		string line;
		while ((line = Console.ReadLine()) != null) {
			Console.Write(Host.Run(line));
		}
	}
}
