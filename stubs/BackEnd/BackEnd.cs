// Stand-in for the machine-manager back end, which can't be had here: it logs users in from its
// configuration and keeps one in-memory table a record type, only for the routes Client calls.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Stubs
{
  public static class BackEnd
  {
    public static void Main(string[] args)
    {
      Build(args).Run();
    }

    /// <summary>
    /// Builds the app from its arguments: --urls for the address, --users:NAME PASSWORD for each user.
    /// </summary>
    public static WebApplication Build(string[] args)
    {
      var app = WebApplication.CreateBuilder(args).Build();
      var tokens = new ConcurrentDictionary<string, string>();
      var tables = new ConcurrentDictionary<string, Table>();

      app.Use(async (context, next) =>
      {
        if (context.Request.Path != "/users/login" && !tokens.ContainsKey(context.Request.Headers["access-token"].ToString()))
          context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        else
          await next();
      });

      app.MapPost("users/login", async (HttpRequest request) =>
      {
        var form = await request.ReadFormAsync();
        string name = form["name"], password = form["password"];
        if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(password)) return Results.BadRequest();
        if (app.Configuration["users:" + name] != password) return Results.StatusCode(StatusCodes.Status403Forbidden);
        var token = Guid.NewGuid().ToString("N");
        tokens[token] = name;
        return Results.Text(token);
      });

      Table Table(string type) => tables.GetOrAdd(type, _ => new Table());

      app.MapGet("{type}/index", (string type) =>
      {
        var table = Table(type);
        lock (table) return Results.Json(table.Values.ToList());
      });

      app.MapGet("{type}/{id:int}", (string type, int id) =>
      {
        var table = Table(type);
        lock (table) return table.TryGetValue(id, out var record) ? Results.Json(record) : Results.NotFound();
      });

      app.MapPost("{type}", (string type, JsonObject record) =>
      {
        var table = Table(type);
        lock (table)
        {
          var id = ++table.LastId;
          record["id"] = id;
          table[id] = record;
          return Results.Json(record);
        }
      });

      app.MapPut("{type}/{id:int}", (string type, int id, JsonObject record) =>
      {
        var table = Table(type);
        lock (table)
        {
          if (!table.ContainsKey(id)) return Results.NotFound();
          record["id"] = id;
          table[id] = record;
          return Results.Json(record);
        }
      });

      app.MapDelete("{type}/{id:int}", (string type, int id) =>
      {
        var table = Table(type);
        lock (table) return table.Remove(id) ? Results.NoContent() : Results.NotFound();
      });

      return app;
    }

    private class Table : SortedDictionary<int, JsonObject>
    {
      public int LastId;
    }
  }
}
