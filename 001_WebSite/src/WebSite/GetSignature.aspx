<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="GetSignature.aspx.cs" Inherits="WebSite.GetSignature" %>
<form id="form1" runat="server"></form>
