using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using MudBlazor.Interfaces;
using MudBlazor.State;

namespace MudBlazor
{
    /// <summary>
    /// User interface for uploading files to your blazor app.
    /// </summary>
    public class MudFileUpload<T> : MudFormComponent<T?, string>, IActivatable
    {
        /// <summary>
        /// Bind to the activator event.
        /// </summary>
        public void Activate(object _, MouseEventArgs _2) { }
    }
}
