/*
 * Runs Client over real HTTP against the in-process stub back end, which the class fixture starts
 * once with the single user admin/secret. Each test logs in its own client and checks login, the
 * shared main instance, query, get, save and delete. All tests share the stub's in-memory tables,
 * so the checks look only at records a test made itself, or at counts relative to an earlier
 * query, and never at the whole table.
 */
using MachineManager.RestWrapper;
using Microsoft.AspNetCore.Builder;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace MachineManager.Tests
{
  /// <summary>
  /// Starts the stand-in back end once on a free loopback port.
  /// </summary>
  public class BackEndFixture : IAsyncLifetime
  {
    private WebApplication app;
    /// <summary>
    /// Usable only after InitializeAsync has started the app; with port 0 the server picks a free
    /// port, and Urls reports the address it actually bound.
    /// </summary>
    public string Url => app.Urls.First() + "/";

    public async Task InitializeAsync()
    {
      // The "--users:admin" "secret" pair becomes the configuration key users:admin with the value
      // secret, which the stub's login route compares the posted password against.
      app = Stubs.BackEnd.Build(new[] { "--urls", "http://127.0.0.1:0", "--users:admin", "secret" });
      await app.StartAsync();
    }

    public async Task DisposeAsync()
    {
      await app.DisposeAsync();
    }
  }

  // The tests of one class run one at a time, so they don't race over Client.MainInstance.
  public class BackEndTests : IClassFixture<BackEndFixture>
  {
    private readonly string url;

    public BackEndTests(BackEndFixture fixture)
    {
      url = fixture.Url;
    }

    private async Task<Client> LoggedIn()
    {
      var client = new Client(url);
      Assert.True(await client.Login("admin", "secret"));
      return client;
    }

    [Fact]
    public async Task ParameterlessClientGoesThroughMainInstance()
    {
      // Clears the shared static so that the next client to log in is expected to become the main
      // instance, and the later new Client(url) is expected to leave it unchanged.
      Client.MainInstance = null;
      var main = await LoggedIn();
      new Client(url);
      Assert.Same(main, Client.MainInstance);
      // A non-null list here shows that the parameterless client reached the stub, which answers
      // 401 to any request whose access-token header is missing or unknown.
      Assert.NotNull(await new Client().ExecuteList<MachineGroup>("index"));
    }

    [Fact]
    public async Task LoginKeepsTokenAndLogsRefusals()
    {
      Assert.NotNull(await (await LoggedIn()).ExecuteList<MachineGroup>("index"));

      // Standard error is swapped for a StringWriter to catch the refusals Client is expected to
      // log through Log.Error. The finally block restores it, so a failing assert can't leave
      // later output going into the writer.
      var errors = new StringWriter();
      var standardError = Console.Error;
      Console.SetError(errors);
      var client = new Client(url);
      try
      {
        // The stub answers a wrong password with 403 and an empty one with 400; the test expects
        // both refusals to show up as the two messages checked below.
        Assert.False(await client.Login("admin", "wrong"));
        Assert.False(await client.Login("admin", ""));
      }
      finally
      {
        Console.SetError(standardError);
      }
      Assert.Contains("Access Forbidden", errors.ToString());
      Assert.Contains("Wrong Login Data", errors.ToString());
      Assert.Null(await client.ExecuteList<MachineGroup>("index"));
    }

    [Fact]
    public async Task SecondLoginKeepsRequestsWorking()
    {
      var client = await LoggedIn();
      // The stub gives out a new token on each login and keeps the old one valid, so this checks
      // only that requests still work after a second login.
      await client.Login("admin", "secret");
      Assert.NotNull(await client.ExecuteList<MachineGroup>("index"));
    }

    [Fact]
    public async Task QueryFillsNewOrGivenCollection()
    {
      var client = await LoggedIn();
      await client.Save(new MachineGroup { name = "listed" });
      var all = await client.Query<MachineGroup>();
      Assert.Contains(all, g => g.name == "listed");

      // The given collection starts with one extra record that has no id. Without the flag, Query
      // is expected to add to it; with true, it is expected to replace its contents. If all holds
      // 3 groups, given first holds 4, and then exactly those 3 ids in ascending order, because
      // the stub lists its table sorted by id.
      var given = new ObservableCollection<MachineGroup> { new MachineGroup { name = "kept" } };
      await client.Query(given);
      Assert.Equal(all.Count + 1, given.Count);
      await client.Query(given, true);
      Assert.Equal(all.Select(g => g.id), given.Select(g => g.id));
      await new Client(url).Query(given, true);
      Assert.Equal(all.Select(g => g.id), given.Select(g => g.id));
    }

    [Fact]
    public async Task GetAndActionReadRecord()
    {
      var client = await LoggedIn();
      var saved = await client.Save(new MachineGroup { name = "read" });
      Assert.Equal("read", (await client.Get<MachineGroup>(saved.id.Value)).name);
      Assert.Equal(saved.id, (await client.ExecuteEx<MachineGroup>(saved.id.ToString())).id);
      // The stub numbers records upward from 1 for each type, so this id is far above any record
      // these tests create; the stub answers 404 and Action is expected to give null.
      Assert.Null(await client.Action<MachineGroup>("999999"));
    }

    [Fact]
    public async Task SaveCreatesThenUpdates()
    {
      var client = await LoggedIn();
      // An id of 0 is expected to count as new and create a record; the stub then replaces it with
      // the next value of its counter, which is at least 1.
      var created = await client.Save(new MachineGroup { id = 0, name = "new" });
      Assert.True(created.id > 0);

      created.name = "renamed";
      var updated = await client.Save(created);
      Assert.Equal(created.id, updated.id);
      Assert.Equal("renamed", (await client.Get<MachineGroup>(created.id.Value)).name);
    }

    [Fact]
    public async Task DeleteRemovesRecord()
    {
      var client = await LoggedIn();
      var saved = await client.Save(new MachineGroup { name = "gone" });
      Assert.True(await client.Delete(saved));
      // The record is already gone, so the stub's Remove fails and it answers 404, which Delete is
      // expected to report as false.
      Assert.False(await client.Delete(saved));
      Assert.DoesNotContain(await client.Query<MachineGroup>(), g => g.id == saved.id);
    }

    [Fact]
    public async Task ExecuteExSendsRecordAsJson()
    {
      var client = await LoggedIn();
      var sent = await client.ExecuteEx(string.Empty, new MachineGroup { name = "sent" });
      Assert.Equal("sent", (await client.Get<MachineGroup>(sent.id.Value)).name);
    }
  }
}
