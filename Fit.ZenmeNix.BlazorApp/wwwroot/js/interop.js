// Messages to the desktop shell that hosts this page (WebView2 on Windows); App.razor loads this
// file on every system but macOS. The shell answers with a POST to api/HostMessage/Post.
window.interopFunctions = {
    // json: a serialised Fit.ZenmeNix.Shared.HostMessage (HostMessageManager.Send).
    postMessage: function (json) {
        if (window.chrome && window.chrome.webview) {
            window.chrome.webview.postMessage(json);
        } else {
            console.warn('No desktop shell hosts this page; the message is not sent:', json);
        }
    }
};
