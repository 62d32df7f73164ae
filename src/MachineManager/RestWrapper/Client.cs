/*
 * Wraps a RestSharp client for a REST API whose resource paths come from the record type's name.
 * Login puts a token header on the underlying RestClient, while Query, Get, Save and Delete build
 * a request through PrepareRequest and mostly run it through the shared Execute, which logs and
 * returns the deserialized body. The first client built with an address becomes the static main
 * instance. Clients made without an address borrow its RestClient, so an addressed client must
 * exist before they send anything.
 */
using MachineManager.Helpers;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace MachineManager.RestWrapper
{
  public class Client
  {
    private static Client _mainInstance {get; set;}

    /// <summary>
    /// When no main instance has been set, the getter logs an error but still returns null.
    /// </summary>
    public static Client MainInstance
    {
      get { if (_mainInstance == null)  Log.Error("Client main instance not set!");  return _mainInstance; }
      set { _mainInstance = value; }
    }

    private string apiUrl { get; set; }

    private RestClient _restClient { get; set; }

    /// <summary>
    /// Falls back to the main instance's RestClient, so a client from the parameterless constructor
    /// shares that client's address and login token.
    /// </summary>
    private RestClient restClient
    {
      get
      {
        if (_restClient == null)
          return MainInstance._restClient;
        return _restClient;
      }

      set { _restClient = value; }
    }

    public Client() { }
    public Client(string apiUrl) {
      this.apiUrl = apiUrl;
      restClient = new RestClient(apiUrl);

      // Only the first addressed client claims the main slot; later ones keep their own RestClient
      // and leave the main instance unchanged.
      if (_mainInstance == null) _mainInstance = this;
    }

    public async Task<bool> Login(string username, string password)
    {
      // Name and password go as parameters on the POST, and only a 200 reply counts as a
      // successful login and sets the token.
      var request = new RestRequest("users/login", Method.POST);

      request.AddParameter("name", username);
      request.AddParameter("password", password);

      var response = await restClient.ExecuteTaskAsync(request);
      Console.WriteLine("Login request complete, status: {0}", response.StatusCode);

      if (response.StatusCode == HttpStatusCode.OK)
      {
        // The whole response body is stored as the access-token header, so every later request on
        // this client sends it; a repeated login replaces the token of the one before.
        restClient.RemoveDefaultParameter("access-token");
        restClient.AddDefaultParameter("access-token", response.Content, ParameterType.HttpHeader);
      }
      else if (response.StatusCode == HttpStatusCode.Forbidden)
      {
        Log.Error("Access Forbidden", response.StatusCode);
      }
      else if (response.StatusCode == HttpStatusCode.BadRequest)
      {
        Log.Error("Wrong Login Data", response.StatusCode);
      }
      else
      {
        Log.Error("Error code: '{0}'", response.StatusCode);
      }
      return response.StatusCode == HttpStatusCode.OK;
    }


    public async Task<ObservableCollection<T>> Query<T>(bool clear=false)
    {
      var collection = new ObservableCollection<T>();
      await Query(collection, clear);
      return collection;
    }

    public async Task Query<T>(ObservableCollection<T> collection, bool clear=false)
    {
      // A null list leaves the collection untouched even when clear is set; otherwise clear
      // empties it before the new items are appended.
      var res = await ExecuteList<T>("index");
      if (res == null) return;
      if (clear) collection.Clear();
      foreach (var item in res) collection.Add(item);
    }

    public async Task<T> Get<T>(int id)
    {
      return await Action<T>(id.ToString());
    }

    public async Task<T> Action<T>(string action)
    {
      return await Execute<T>(action, Method.GET);
    }

    /// <summary>
    /// GetId only logs an unset or non-positive id, so the DELETE is still sent, to type/0 when the
    /// id is missing.
    /// </summary>
    public async Task<bool> Delete<T>(T obj)
    {
      int id = GetId(obj);

      var response = await restClient.ExecuteTaskAsync(PrepareRequest<T>(id.ToString(), Method.DELETE));
      return response.IsSuccessful;
    }

    public async Task<T> Save<T>(T obj)
    {
      // allowZero lets new records with id 0 or no id pass without logging; for example id 7 on a
      // Machine sends PUT machine/7, while 0 sends POST to the bare type path.
      int id = GetId(obj, true);

      var action = String.Empty;
      Method method = Method.GET;
      if (id > 0)
      {  
        method = Method.PUT;
        action = id.ToString();
      }
      else
      {   
        action = string.Empty;
        method = Method.POST;        
      }

      return await this.Execute<T>(action, obj, method);
    }

    public async Task<T> ExecuteEx<T>(string action)
    {
      return await Execute<T>(action, Method.GET);
    }

    public async Task<T> Execute<T>(string action, Method method = Method.GET)
    {
      var request = PrepareRequest<T>(action, method);
      return await Execute<T>(request);
    }

    public async Task<List<T>> ExecuteList<T> (string action, Method method = Method.GET)
    {
      var request = PrepareRequest<T>(action, method);
      return await Execute<List<T>>(request);
    }

    public async Task<T> ExecuteEx<T>(string action, T Data)
    {      
      return await Execute<T>(action, Data, Method.POST);
    }

    public async Task<T> Execute<T>(string action, T Data, Method method = Method.POST)
    {
      var request = PrepareRequest<T>(action, method);
      request.AddJsonBody(Data);
      return await Execute<T>(request);
    }

    /// <summary>
    /// Failures are logged except for DELETE and 204 replies, and response.Data is returned whether
    /// or not the request succeeded, so callers must check the value themselves.
    /// </summary>
    public async Task<T> Execute<T>(RestRequest request)
    {
      var response = await restClient.ExecuteTaskAsync<T>(request);
      if (!response.IsSuccessful && request.Method != Method.DELETE 
        && response.StatusCode != HttpStatusCode.NoContent)
      {
        Log.Error("Error: Request to '{0}' returned status code '{1}'. ErrorMessage: '{2}'. Content: {3}", response.ResponseUri, response.StatusCode, response.ErrorMessage, response.Content);
      }
      Log.WL("Request to '{0}' complete. Content: {1}", response.ResponseUri, response.Content);
      return response.Data;
    }

    public int? GetIdNullable<T>(T obj)
    {
      PropertyInfo property = null;
      try
      {
        // Looks up a property named exactly id on the runtime type; the cast below unboxes it, so
        // it has to be an int or int? property.
        property = obj.GetType().GetProperty("id");
      }
      catch (Exception) { Log.Error("The property 'id' must be available."); }

      if (property == null || property.GetValue(obj) == null) return null;
      return (int)property.GetValue(obj);
    }

    public int GetId<T>(T obj, bool allowZero = false)
    {
      int? idValue = GetIdNullable(obj);

      if (!allowZero)
      {
        if (idValue == null) Log.Error("ID is not set.");
        // With a null id only the first message is logged, because a lifted comparison with null
        // is false.
        if (idValue < 1) Log.Error("ID is not valid.");
      }

      return idValue ?? 0;
    }




    public RestRequest PrepareRequest<T>(string action, Method method = Method.GET)
    {

      Log.WL("PrepareRequest '{0}', method '{1}'", action, method);

      // The address comes from the record's type name, for example a MachineGroup type with action
      // "5" gives "machine-group/5", as ToDashCase splits on capitals.
      var url = typeof(T).Name.ToDashCase();
      // An empty action yields just the type path, which Save relies on for its POST.
      if (action != String.Empty) url += "/" + action;

      var request = new RestRequest(url)
      {
        Method = method
      };

      Log.WL("API.Controller.Request: '{0}' ('{1}')", url, method);
      return request;

    }


  }
}
