using System;
using System.Threading.Tasks;
using TelsaNo;

// Starts the NorleRio broker on 127.0.0.1 (port from the command line, 1883 by default) and prints the
// clients, subscriptions and NorleRio reply topics it sees until Enter is pressed.
var broker = new NorleRioBrokerManager((topic, msg) =>
{
    Console.WriteLine($"{topic}: {msg.GetType().Name}");
    return Task.CompletedTask;
});
broker.ManagerConfig.InfoMsg = Console.WriteLine;
broker.ManagerConfig.ErrorMsg = Console.WriteLine;
if (args.Length > 0)
{
    broker.ManagerConfig.BrokerPort = int.Parse(args[0]);
}
if (!await broker.LaunchMqttBroker())
{
    return 1;
}
Console.ReadLine();
await broker.StopMqttBroker();
return 0;
