/*
 * Registers this client's hub message handlers on top of the base connection setup. A
 * parameterless "Hello" message shows an information toast with localized text. A WorkReported
 * message carrying a list of ProductionWork is handed straight to BusinessContent.Default.
 */
using Garveno.Client;
using Microsoft.AspNetCore.SignalR.Client;
using Garveno.Client.Dialogs;
using Garveno.ProductionClient.Models;

namespace Garveno.ProductionClient
{
  public class ProductionClientSignalRHandler : SignalRHandler
  {
    public ProductionClientSignalRHandler(string hubUrl, string bearer) : base(hubUrl, bearer) { }

    public ProductionClientSignalRHandler(string hubUrl, string userName, string password) : base(hubUrl, userName, password) { }

    #region Interface

    protected override void InitializeConnection(Microsoft.AspNetCore.SignalR.Client.HubConnection connection)
    {
      base.InitializeConnection(connection);

      // Basic
      connection.On("Hello", SayHello);

      // BackOffice
      connection.On<System.Collections.Generic.List<ProductionWork>>(nameof(WorkReported), WorkReported);
    }

    #endregion

    // Basic

    private void SayHello()
    {
      Toast.Default.Information(Lang.Current.GetText("Hello"));
    }

    // BackOffice

    private void WorkReported(System.Collections.Generic.List<ProductionWork> productionWorks)
    {
      // Passes the received list on unchanged. The method name doubles as the hub message name,
      // because the registration uses nameof.
      BusinessContent.Default.OnRemoteWorkReported(productionWorks);
    }
  }
}
