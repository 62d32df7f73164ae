/*
 * Checks Client's request building and id reading without any server: the resource is the type
 * name in dash case, followed by a slash and the action when there is one. The MachineGroup class
 * here is also the record type that BackEndTests uses.
 */
using MachineManager.RestWrapper;
using RestSharp;
using Xunit;

namespace MachineManager.Tests
{
  public class MachineGroup
  {
    public int? id { get; set; }
    public string name { get; set; }
  }

  public class RequestTests
  {
    [Fact]
    public void PrepareRequestBuildsTypeAndActionInDashCase()
    {
      var client = new Client();
      var request = client.PrepareRequest<MachineGroup>("5", Method.PUT);
      Assert.Equal("machine-group/5", request.Resource);
      Assert.Equal(Method.PUT, request.Method);
      Assert.Equal("machine-group", client.PrepareRequest<MachineGroup>(string.Empty).Resource);
    }

    [Fact]
    public void GetIdReadsIdOrFallsBack()
    {
      var client = new Client();
      // The anonymous object has no id property at all, unlike a MachineGroup, whose id property
      // is present but null.
      var withoutId = new { name = "x" };
      Assert.Null(client.GetIdNullable(withoutId));
      Assert.Equal(0, client.GetId(withoutId, true));
      Assert.Null(client.GetIdNullable(new MachineGroup()));
    }
  }
}
