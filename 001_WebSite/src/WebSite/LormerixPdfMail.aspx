<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="LormerixPdfMail.aspx.cs" Inherits="WebSite.LormerixPdfMail" %>
<!DOCTYPE html>
<html>
<head><title>Mail</title></head>
<body><form id="form1" runat="server"></form></body>
</html>
