/*
 * Holds a service base URL and name with optional version, credentials, referer and proxy, and
 * builds a capabilities query URL from them.
 */
using System;

public class ServiceEndpoint
  {
    private readonly string baseUrl;
    private readonly string serviceName;
    public string Version;
    public string User;
    public string Password;
    public string Referer;
    public string ProxyUrl;

    public string GetBaseUrl()
    {
      return this.baseUrl;
    }

    public string GetServiceName()
    {
      return this.serviceName;
    }

    internal ServiceEndpoint(string url, string service)
    {
      this.baseUrl = url;
      this.serviceName = service;
    }

    internal string BuildUrl()
    {
      string str = this.GetBaseUrl().Trim();
      if (!str.Contains("?"))
        str += "?";
      else if (!str.EndsWith("?") && !str.EndsWith("&"))
        str += "&";
      string queryString = str + "Service=" + this.GetServiceName();
      // Each optional part is appended only when non-empty, in this fixed order.
      if (!string.IsNullOrEmpty(this.Version))
        queryString = queryString + "&Version=" + this.Version;
      if (!string.IsNullOrEmpty(this.User))
        queryString = queryString + "&User=" + this.User;
      if (!string.IsNullOrEmpty(this.Password))
        queryString = queryString + "&Pass=" + this.Password;
      if (!string.IsNullOrEmpty(this.Referer))
        queryString = queryString + "&Referer=" + this.Referer;
      if (!string.IsNullOrEmpty(this.ProxyUrl))
        queryString = queryString + "&ProxyUrl=" + this.ProxyUrl;
      return queryString;
    }
  }
