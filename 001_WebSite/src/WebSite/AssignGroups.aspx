<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="AssignGroups.aspx.cs" Inherits="WebSite.AssignGroups" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Assign groups</title><script src="/Scripts/site.js"></script></head>
<body>
    <form id="form1" runat="server">
        <asp:Panel ID="plContent" runat="server">
            <h1>Groups of <asp:Literal ID="litUserEmail" runat="server" /></h1>
            <h2>Assigned</h2>
            <asp:ListBox ID="lbAssignedGroups" runat="server" DataTextField="Name" DataValueField="ID" Rows="8" />
            <asp:Button ID="btnRemove" runat="server" Text="Remove" OnClick="btnRemove_Click" />
            <h2>Available</h2>
            <asp:ListBox ID="lbAvailableGroups" runat="server" DataTextField="Name" DataValueField="ID" Rows="8" />
            <asp:Button ID="btnAdd" runat="server" Text="Add" OnClick="btnAdd_Click" />
        </asp:Panel>
    </form>
</body>
</html>
