<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="LormerixPrint.aspx.cs" Inherits="WebSite.LormerixPrint" %>
<!DOCTYPE html>
<html>
<head><title>Print</title></head>
<body><form id="form1" runat="server"></form></body>
</html>
