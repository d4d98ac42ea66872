using System;

// One command a line on standard input; see Player and the README.
var player = new Player();
string line;
while ((line = Console.ReadLine()) != null)
{
    player.Run(line);
}
