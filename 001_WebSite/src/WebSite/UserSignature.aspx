<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="UserSignature.aspx.cs" Inherits="WebSite.UserSignature" %>
<%@ Register Assembly="WebStubs" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Signature</title><script src="/Scripts/site.js"></script></head>
<body>
    <form id="form1" runat="server" enctype="multipart/form-data">
        <ajaxToolkit:ToolkitScriptManager ID="scManager" runat="server" />
        <asp:UpdatePanel ID="plMain" runat="server">
            <Triggers><asp:PostBackTrigger ControlID="btnSave" /></Triggers>
            <ContentTemplate>
                <h1>Signature <asp:Literal ID="litUserEmail" runat="server" /></h1>
                <div><%= SIGNATURE_IMAGE %></div>
                <p>Image <ajaxToolkit:AsyncFileUpload ID="afuSignature" runat="server" /></p>
                <p>Typed <asp:TextBox ID="txtSignatureTyped" runat="server" /></p>
                <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </form>
</body>
</html>
