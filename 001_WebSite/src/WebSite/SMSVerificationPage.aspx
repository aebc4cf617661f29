<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="SMSVerificationPage.aspx.cs" Inherits="WebSite.SMSVerificationPage" %>
<!DOCTYPE html>
<html>
<head><title>Verification</title></head>
<body>
    <form id="login" runat="server">
        <%= GetImage() %>
        <p>Enter the code sent to your phone.</p>
        <asp:TextBox ID="txtVerificationCode" runat="server" />
        <asp:Button ID="btnVerify" runat="server" Text="Verify" OnClick="btnVerify_Click" />
        <p><a href="<%= ConvertRelativeUrlToAbsoluteUrl("~/Login.aspx") %>">Back to sign in</a></p>
    </form>
</body>
</html>
