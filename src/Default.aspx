<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="WFT.Default" %>
<!DOCTYPE html>
<html>
<head><title>WFT</title></head>
<body>
<form id="form1" runat="server">
<asp:Panel ID="Panel1" runat="server">
Month (MM-yyyy): <asp:TextBox ID="dpMonthYear" runat="server" />
CR pattern: <asp:TextBox ID="CRPattern" runat="server" />
<asp:Button ID="btnRefresh" runat="server" Text="Refresh" OnClick="btnRefresh_Click" />
<asp:LinkButton ID="ln" runat="server" Text="Link" OnClick="ln_Click" />
</asp:Panel>
<asp:Panel ID="Panel3" runat="server">
<asp:Label ID="lblNoData" runat="server" />
</asp:Panel>
<asp:Panel ID="Panel4" runat="server">
<asp:GridView ID="dataMonthly" runat="server" OnRowDataBound="ChangeRowColor" />
</asp:Panel>
</form>
</body>
</html>
