<%@ Application Language="C#" Inherits="WebSite.Global" %>
