/*
 * Imports HTTP, JSON and Blazor component namespaces; the _Imports class only has an empty Execute
 * method.
 */
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using DwSyncUi;
namespace DwSyncUi
{
    public class _Imports
    {
        protected void Execute()
        {
        }
    }
}
