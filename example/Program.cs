/*
 * Logs in with the URL, name and password from the command line, stopping if the login fails. It
 * then saves two machine groups, renames and resaves the first, reads it back, lists all groups,
 * deletes the second and lists them again, printing each step.
 */
using MachineManager.Helpers;
using MachineManager.RestWrapper;

// Usage: dotnet run --project example -- URL NAME PASSWORD
var client = new Client(args[0]);
if (!await client.Login(args[1], args[2])) return;

var first = await client.Save(new MachineGroup { name = "Assembly" });
var second = await client.Save(new MachineGroup { name = "Packing" });
Log.WL("Saved: {0}, {1}", first, second);

first.name = "Assembly line";
Log.WL("Renamed: {0}", await client.Save(first));
// The tests expect a parameterless Client to go through Client.MainInstance, which is the
// logged-in client, so this needs no URL or login of its own.
Log.WL("Read through the main instance: {0}", await new Client().Get<MachineGroup>(first.id.Value));
Log.WL("Listed: {0}", string.Join(", ", await client.Query<MachineGroup>()));

await client.Delete(second);
Log.WL("Listed after deleting {0}: {1}", second, string.Join(", ", await client.Query<MachineGroup>()));

public class MachineGroup
{
  public int? id { get; set; }
  public string name { get; set; }

  public override string ToString()
  {
    return "#" + id + " " + name;
  }
}
