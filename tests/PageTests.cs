/*
 * Exercises the HQ_LineNotify1 page over HTTP against a running site, covering menu-right
 * redirects, the alert shown for a State parameter, and the Authorize postback, plus a direct call
 * to the page's static FindControl. Each test signs in through a sign-in page that takes an id,
 * then uses the same HttpClient for the page request so the session cookie carries over. The
 * Authorize helper first loads the page to collect its hidden form fields, then posts them back
 * with the chosen service, as a browser postback would. Expected alerts are built by
 * JavaScript-string-encoding the message and then searched for in the response body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI.WebControls;

using mainlib;
using Xunit;

/// <summary>
/// HQ_LineNotify1 的各項工作，經由執行中的網站(run.sh test)與 data.sql 的資料
/// </summary>
public class PageTests
{
    private const String Site = "http://127.0.0.1:8085/";
    private const String Page = Site + "src/HQ_LineNotify1.aspx";
    /// <summary>
    /// Redirects are not followed so tests can assert on the 302 and its Location header; xUnit
    /// creates a new instance per test, so each test starts with its own client and cookies.
    /// </summary>
    private readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

    private HttpResponseMessage Open(String user, String query = "?Sel=HQ_LineNotify1")
    {
        // A null user skips sign-in, so the page is requested without a session.
        if (user != null)
        {
            // Only the cookie set by this response is needed; its body is discarded.
            client.GetAsync(Site + "stubs/SignIn.aspx?id=" + user).Result.Dispose();
        }
        return client.GetAsync(Page + query).Result;
    }

    private static String Body(HttpResponseMessage response)
    {
        return response.Content.ReadAsStringAsync().Result;
    }

    // 如瀏覽器般送回隱藏欄位，選擇通報後按下 Authorize
    private HttpResponseMessage Authorize(String user, String clientId)
    {
        Dictionary<String, String> form = new Dictionary<String, String> { { "cbClient_ID", clientId }, { "btnAuthorize", "Authorize" } };
        // Captures the name and value of every hidden input, such as view state, so the postback
        // restores the page's state; values are HTML-decoded because they appear encoded in the
        // markup.
        foreach (Match m in Regex.Matches(Body(Open(user)), "type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
        {
            form[m.Groups[1].Value] = HttpUtility.HtmlDecode(m.Groups[2].Value);
        }
        return client.PostAsync(Page + "?Sel=HQ_LineNotify1", new FormUrlEncodedContent(form)).Result;
    }

    private static String Alert(String mesg)
    {
        return "alert('" + HttpUtility.JavaScriptStringEncode(mesg) + "')";
    }

    [Fact]
    public void OpenWithMenuRight_ListsServicesFirstSelected()
    {
        String page = Body(Open("t_ok"));
        List<String> options = Regex.Matches(page, "<option[^>]*>[^<]*</option>").Cast<Match>().Select(m => m.Value).ToList();
        // The first option in the list must be the one preselected.
        Assert.StartsWith("<option selected=\"selected\"", options[0]);
        Assert.Contains("<option value=\"TC2\">測試通報二</option>", options);
        Assert.Contains("name=\"btnAuthorize\" value=\"Authorize\"", page);
    }

    [Theory]
    [InlineData("t_nomenu")]
    [InlineData(null)] // 未登入
    public void OpenWithoutMenuRight_RedirectsToMainPage(String user)
    {
        HttpResponseMessage response = Open(user);
        Assert.Equal(HttpStatusCode.Found, response.StatusCode);
        Assert.EndsWith("MainPage.aspx?Sel=HQ_LineNotify1", response.Headers.Location.OriginalString);
    }

    [Fact]
    public void OpenWithState_AlertsIt()
    {
        // The single quote checks that the State value is escaped rather than inserted verbatim.
        Assert.Contains(Alert("授權失敗 'x'"), Body(Open("t_ok", "?Sel=HQ_LineNotify1&State=" + Uri.EscapeDataString("授權失敗 'x'"))));
    }

    [Fact]
    public void OpenWithoutSel_AlertsLoginUserId()
    {
        // An empty query means no Sel, so the page alerts its diagnostic line containing the login
        // id.
        Assert.Contains(Alert("LoginUserId=t_ok,Sel=,State="), Body(Open("t_ok", "")));
    }

    [Fact]
    public void Authorize_RedirectsToLineWithEncryptedState()
    {
        HttpResponseMessage response = Authorize("t_ok", "TC2");
        String url = response.Headers.Location.OriginalString;
        String head = "https://notify-bot.line.me/oauth/authorize?response_type=code&client_id=TC2"
            + "&redirect_uri=http://127.0.0.1:8085/LineNotifyCallback.aspx&scope=notify&state=";
        Assert.StartsWith(head, url);
        // The state in the URL carries '@' where Base64 has '+', so it is swapped back before
        // decrypting. The plaintext is JSON naming the user, the service and type A.
        String state = url.Substring(head.Length).Replace("@", "+");
        Assert.Equal("{\"id\":\"t_ok\",\"client_id\":\"TC2\",\"type\":\"A\"}", new mainfunc().aesDecryptBase64(state, "YOUR_AES_KEY_16B"));
    }

    [Theory]
    [InlineData("t_ok")]    // TC1 不在使用者的清單中
    [InlineData("t_empty")] // 清單為空
    public void AuthorizeNotGranted_Alerts(String user)
    {
        // TC1 is shown by its name 測試通報一, which the alert quotes.
        HttpResponseMessage response = Authorize(user, "TC1");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains(Alert("通報【測試通報一】您尚未被授權使用。"), Body(response));
    }

    [Fact]
    public void AuthorizeWithToken_AlertsAlreadyRegistered()
    {
        HttpResponseMessage response = Authorize("t_token", "TC1");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains(Alert("通報【測試通報一】您已經被授權使用，請勿重複註冊。"), Body(response));
    }

    [Fact]
    public void FindControl_FindsByIdAnyCaseBelowOtherControls()
    {
        Panel root = new Panel();
        PlaceHolder holder = new PlaceHolder();
        Label label = new Label { ID = "MyLabel" };
        root.Controls.Add(new Label { ID = "Other" });
        root.Controls.Add(holder);
        holder.Controls.Add(label);
        // The lookup ignores case and reaches the label nested inside the placeholder, past a
        // sibling label.
        Assert.Same(label, HQ_LineNotify1.FindControl<Label>(root, "mylabel"));
        // An absent id yields null rather than an exception.
        Assert.Null(HQ_LineNotify1.FindControl<Label>(root, "none"));
    }
}
