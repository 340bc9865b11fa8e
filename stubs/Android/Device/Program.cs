// The stand-in device program: boots the app, prints the screen, then runs one command a line from standard input.
using System;
using System.Reflection;

StandIn.Device.Boot(Assembly.Load("MELBETRA.DROID"));
StandIn.Device.WaitIdle(TimeSpan.FromSeconds(30));
Console.Write(StandIn.Device.Screen());
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    Console.WriteLine("> " + line);
    Console.Write(StandIn.Device.Execute(line));
}
StandIn.Device.Shutdown();
