<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="EditFieldsFilter.aspx.cs" Inherits="WebSite.EditFieldsFilter" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Fields</title><script src="/Scripts/site.js"></script><script src="/Scripts/fields.js"></script></head>
<body>
    <form id="form1" runat="server">
        <h1><%= GetModuleDescription() %></h1>
        <%= GetData() %>
        <%= GetSaveButton() %>

        <script>var deleteMessage = '<%= GetDeleteMessage() %>';<%= GetModuleScriptCode() %></script>
    </form>
</body>
</html>
