// Sends the API key typed into the UI's "Authorize" dialog as "Authorization: Tenant-Auth <key>", the header the
// service authenticates tenants by.
(function () {
  var configs = window.ui.getConfigs();
  var nextInterceptor = configs.requestInterceptor;
  configs.requestInterceptor = function (request) {
    var apiKey = window.ui.authSelectors.authorized().getIn(["apiKey", "value"]);
    if (apiKey) {
      request.headers.Authorization = "Tenant-Auth " + apiKey;
    }
    return nextInterceptor(request);
  };
})();
