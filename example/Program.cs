// Starts the game: reads words from standard input, one key or level click each, and prints the
// screen after each.
using System;

using (var scene = new Scene())
{
	scene.Frames(60);
	Console.Write(scene.Screen());
	string line;
	while ((line = Console.ReadLine()) != null)
	{
		foreach (string word in line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
		{
			if (scene.Word(word))
			{
				Console.Write("\n> " + word + "\n" + scene.Screen());
			}
			else
			{
				Console.WriteLine("Unknown word, ignored: " + word);
			}
		}
	}
}
