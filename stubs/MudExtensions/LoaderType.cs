// Stand-in for CodeBeam.MudBlazor.Extensions (not served): the loader kind of MudLoading that the
// callers name.
namespace MudExtensions;

public enum LoaderType
{
    Circular
}
