// Stand-in for BlazorIntersectionObserver's script: watches one element and tells .NET whether it
// is in the viewport. The returned observer is kept by .NET, which calls disconnect() on it.
export function observe(element, dotNetReference) {
    const observer = new IntersectionObserver(entries => {
        for (const entry of entries) {
            dotNetReference.invokeMethodAsync('OnIntersectionChanged', entry.isIntersecting);
        }
    });
    observer.observe(element);
    return observer;
}
