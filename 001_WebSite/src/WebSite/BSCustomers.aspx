<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="BSCustomers.aspx.cs" Inherits="WebSite.BSCustomers" %>
<!DOCTYPE html>
<html>
<head><title>Customers</title></head>
<body>
    <form id="form1" runat="server">
        <asp:HyperLink ID="hlBrand" runat="server" NavigateUrl="~/BSCustomers.aspx"><%= GetImage() %></asp:HyperLink>
        <h1>Customers</h1>
        <asp:Panel ID="containerSearchResults" runat="server" />
        <%= GetWebServicePath() %>
        <script src="<%= ConvertRelativeUrlToAbsoluteUrl("~/Scripts/site.js") %>"></script>
    </form>
</body>
</html>
