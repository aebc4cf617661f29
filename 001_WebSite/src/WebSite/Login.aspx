<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Login.aspx.cs" Inherits="WebSite.Login" %>
<!DOCTYPE html>
<html>
<head><title>Sign in</title></head>
<body>
    <form id="login" runat="server">
        <h1>Sign in</h1>
        <p><asp:Literal ID="litMessage" runat="server" /></p>
        <p>Email <asp:TextBox ID="txtEmail" runat="server" /></p>
        <p>Password <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></p>
        <asp:Button ID="btnLogin" runat="server" Text="Sign in" OnClick="btnLogin_Click" />
    </form>
</body>
</html>
