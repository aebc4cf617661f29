<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="PDFExport.aspx.cs" Inherits="WebSite.PDFExport" %>
<!DOCTYPE html>
<html>
<head><title>Report</title></head>
<body>
    <h1><asp:Literal ID="litHeader" runat="server" /></h1>
    <asp:Literal ID="litFilter" runat="server" />
    <asp:Literal ID="litTable" runat="server" />
</body>
</html>
