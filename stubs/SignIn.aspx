<%-- Stand-in for the larger program's sign-in: sets Session["LoginUserId"] to ?id= and opens the page.
     It checks no password; the page's own checks (menu right, CANCEL, Client_ID) stay in force. --%>
<%@ Page Language="C#" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        Session["LoginUserId"] = Request.QueryString["id"];
        Response.Redirect("~/src/HQ_LineNotify1.aspx?Sel=HQ_LineNotify1");
    }
</script>
