<%@ Page Language="C#" Inherits="HQ_LineNotify1" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>LINE Notify</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <dx:ASPxPageControl ID="ASPxPageControl1" runat="server">
            <asp:Panel ID="Panel1" runat="server">
                <dx:ASPxLabel ID="ASPxLabel1" runat="server" Text="LINE Notify 通報" />
                <dx:ASPxComboBox ID="cbClient_ID" runat="server" DataSourceID="edsLINE_clientdoc"
                    DataTextField="Client_Name" DataValueField="Client_ID" />
                <dx:ASPxButton ID="btnAuthorize" runat="server" Text="Authorize" OnClick="btnAuthorize_Click" />
                <asp:HyperLink ID="HyperLink3" runat="server" />
                <dx:ASPxTextBox ID="ASPxTextBox1" runat="server" />
                <dx:ASPxTextBox ID="ASPxTextBox2" runat="server" />
                <dx:ASPxTextBox ID="ASPxTextBox3" runat="server" />
                <dx:ASPxTextBox ID="ASPxTextBox4" runat="server" />
            </asp:Panel>
        </dx:ASPxPageControl>
        <asp:EntityDataSource ID="edsLINE_clientdoc" runat="server" ContextTypeName="dblib.NEWPMSEntities"
            EntitySetName="LINE_clientdoc" />
    </form>
</body>
</html>
