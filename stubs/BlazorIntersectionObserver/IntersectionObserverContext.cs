// Stand-in for BlazorIntersectionObserver (not served): what IntersectionObserve hands its child
// content; the child captures the element to watch into Ref.Current.
using Microsoft.AspNetCore.Components;

namespace Ljbc1994.Blazor.IntersectionObserver;

public class IntersectionObserverContext
{
    public ElementRef Ref { get; } = new();

    public class ElementRef
    {
        public ElementReference Current { get; set; }
    }
}
