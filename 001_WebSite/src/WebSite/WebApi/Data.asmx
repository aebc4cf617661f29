<%@ WebService Language="C#" Class="WebSite.WebAPI.Data" %>
