/*
 * Serves a page where a logged-in user starts LINE Notify registration for a client ID chosen in a
 * combo box. On the first request Page_Load checks the Sel and State query values, and it either
 * runs a menu-permission check or shows an alert. btnAuthorize_Click loads the user's SYS_userdat
 * row and checks that the chosen client ID is in its comma-separated Client_ID list. It then
 * refuses if a LineNotify row with a token already exists. Otherwise it AES-encrypts a small JSON
 * state and redirects to LINE's OAuth authorize endpoint. Notification and NotificationImage post
 * messages to the LINE Notify API through HttpPost using a stored access token.
 */
using System;
using System.Data;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Net;
using System.Text;

using System.Data.SqlClient;
using System.Data.SqlTypes;

using mainlib;
using dblib;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class HQ_LineNotify1 : System.Web.UI.Page
{
    /// <summary>
    /// Permission levels kept as strings; only CONST_L1 is read here, converted to Int16 as the
    /// default USER_PREM before the user row is loaded.
    /// </summary>
    private String CONST_L1 = "1";
    private String CONST_L2 = "2";
    private String CONST_L3 = "3";

    private const int CONST_SUCCEED = 0;//執行成功常數
    private const int CONST_FAILURE = 1;//執行失敗常數

    protected DevExpress.Web.ASPxEditors.ASPxComboBox cbClient_ID;
    protected DevExpress.Web.ASPxEditors.ASPxButton btnAuthorize;
    protected DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel1;
    protected System.Web.UI.WebControls.HyperLink HyperLink3;
    protected System.Web.UI.WebControls.Panel Panel1;
    protected DevExpress.Web.ASPxEditors.ASPxTextBox ASPxTextBox1;
    protected DevExpress.Web.ASPxEditors.ASPxTextBox ASPxTextBox2;
    protected DevExpress.Web.ASPxEditors.ASPxTextBox ASPxTextBox3;
    protected DevExpress.Web.ASPxEditors.ASPxTextBox ASPxTextBox4;
    protected System.Web.UI.WebControls.EntityDataSource edsLINE_clientdoc;
    protected DevExpress.Web.ASPxTabControl.ASPxPageControl ASPxPageControl1;

    #region ("解決FindControl尋找控制項時，若尋找的控制項不存在會出現錯誤訊息的方法")
    /// <summary>
    /// 指定所在的容器及控制項ID，來取得特定的控制項參照
    /// </summary>
    /// <typeparam name="T">搜尋的控制項類別</typeparam>
    /// <param name="id">搜尋的控制項ID</param>
    /// <returns>T</returns>
    /// <example>
    /// Label MyLable = this.FindControl<Label>("MyLable");
    /// </example>
    public T FindControl<T>(string id) where T : System.Web.UI.Control
    {
        return FindControl<T>(this.Page, id);
    }

    /// <summary>
    /// 指定所在的容器及控制項ID，來取得特定的控制項參照
    /// </summary>
    /// <typeparam name="T">搜尋的控制項類別</typeparam>
    /// <param name="id">搜尋的控制項ID</param>
    /// <returns>T</returns>
    /// <example>
    /// Label MyLable = this.FindControl<Label>(this.Form.Controls[0], "MyLable");
    /// </example>
    public static T FindControl<T>(System.Web.UI.Control startingControl, string id) where T : System.Web.UI.Control
    {
        // Stays null (default of a reference type) when nothing matches, including when
        // startingControl has no children.
        T found = default(T);
        System.Int32 controlCount = startingControl.Controls.Count;
        if (controlCount > 0)
        {
            for (System.Int32 i = 0; i < controlCount; i++)
            {
                System.Web.UI.Control activeControl = startingControl.Controls[i];

                // A control of type T is only compared by ID, and its children are not searched.
                // Only controls that are not T are descended into, depth-first in Controls order.
                if (activeControl is T)
                {
                    found = startingControl.Controls[i] as T;

                    if (string.Compare(id, found.ID, true) == 0)//不區分大小寫
                    {
                        break;
                    }
                    else
                    {
                        found = default(T);
                    }
                }
                else
                {
                    // The first match found in a subtree ends the whole search. A null result just
                    // moves on to the next sibling.
                    found = FindControl<T>(activeControl, id);
                    if (found != null)
                    {
                        break;
                    }
                }
            }
        }
        return found;
    }
    #endregion

    #region ("showAlert")
    public void showAlert(String mesg)
    {
        // The key "ALERT" is fixed, so if this is called twice in one request, ASP.NET registers
        // the script only once and the first message is shown. JavaScriptStringEncode keeps quotes
        // and newlines in mesg from breaking the script literal.
        ScriptManager.RegisterStartupScript(this, this.GetType(), "ALERT", "alert('" + HttpUtility.JavaScriptStringEncode(mesg) + "');", true);
    }
    #endregion

    #region ("Line Notify")
    #region ("Api")
    /// <summary>
    /// Returns CONST_SUCCEED with the response body in resCode, or CONST_FAILURE with the exception
    /// text in resCode. Any failure is caught here: a null Authorization, a network error, or an
    /// HTTP error status, which makes GetResponse throw a WebException.
    /// </summary>
    private static int HttpPost(String url, String[] paramName, String[] paramVal, ref String resCode, String Authorization)
    {
        try
        {
            HttpWebRequest request = WebRequest.Create(new Uri(url)) as HttpWebRequest;
            request.Credentials = CredentialCache.DefaultCredentials;

            System.Net.WebHeaderCollection hc = request.Headers;
            //Api 驗證 && Api 接收參數大小寫需要注意
            if (Authorization.Length > 0)
            {
                hc.Add("Authorization", Authorization);
            }

            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            StringBuilder builder = new StringBuilder();
            // Builds an x-www-form-urlencoded body. Only values are URL-encoded, so names must
            // already be URL-safe. A trailing '&' is left on, e.g. {"message"} with {"hi there"}
            // gives "message=hi+there&". paramVal must be at least as long as paramName.
            for (int i = 0; i < paramName.Length; i++)
            {
                builder.Append(paramName[i]);//Api 驗證 && Api 接收參數大小寫需要注意
                builder.Append("=");
                builder.Append(HttpUtility.UrlEncode(paramVal[i]));
                builder.Append("&");
            }
            byte[] data = Encoding.UTF8.GetBytes(builder.ToString());
            // ContentLength must be set from the UTF-8 byte count, not the string length, before
            // the request stream is opened.
            request.ContentLength = data.Length;

            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
            {
                System.IO.StreamReader reader = new System.IO.StreamReader(response.GetResponseStream());
                resCode = reader.ReadToEnd();
            }
            return CONST_SUCCEED;
        }
        catch (Exception err)
        {
            resCode = err.ToString();
            return CONST_FAILURE;
        }
    }
    #endregion

    #region ("Notification")
    /// <summary>
    ///發送訊息
    /// </summary>
    private String Notification(String access_token, String sendmessage)
    {
        String resData = String.Empty;
        String resCode = String.Empty;
        String resMessage = String.Empty;
        String resData1 = String.Empty;

        //Api 接收參數
        String[] paramName = { "message" };
        String[] paramVal = { sendmessage };
        // LINE Notify expects the personal access token as a Bearer token in the Authorization
        // header.
        String Authorization = String.Format("Bearer {0}", access_token);

        // Returns an empty string on success. Otherwise it returns an error text: prefix 1 when
        // the API answered with a status other than 200, prefix 2 when HttpPost failed, carrying
        // the exception text.
        if (HttpPost("https://notify-api.line.me/api/notify",
            paramName,
            paramVal,
            ref resData,
            Authorization) == CONST_SUCCEED)
        {
            //回傳值處理
            //{"status":200,"message":"ok"}
            JObject outputTokenInfo = JObject.Parse(resData);
            // Names and values are pulled out as two parallel arrays from the same property order,
            // so index i pairs them. A value such as 200 becomes "200" through string
            // concatenation.
            String[] jsonItemName = outputTokenInfo.Properties().Select(item => item.Name.ToString()).ToArray();
            String[] jsonItemValue = outputTokenInfo.Properties().Select(item => item.Value + "").ToArray();
            if (jsonItemValue != null)
            {
                int cnt = jsonItemName.Length;
                for (int i = 0; i < cnt; i++)
                {
                    String subItemName = jsonItemName[i];
                    String SubItemValue = jsonItemValue[i];
                    //狀態
                    if (subItemName.Equals("status"))
                    {
                        resCode = SubItemValue;
                    }
                    //訊息
                    if (subItemName.Equals("message"))
                    {
                        resMessage = SubItemValue;
                    }
                }
            }

            // Traced: {"status":200,"message":"ok"} sets resCode "200" and resMessage "ok", so the
            // result is "". A non-JSON body makes JObject.Parse throw, and that exception is not
            // caught in this method.
            if (resCode.Equals("200"))
            {
                //notify成功。
                resData1 = "";
            }
            else
            {
                resData1 = String.Format("1.notify錯誤。{0}：{1}", resCode, resMessage);
            }
        }
        else
        {
            //notify錯誤
            resData1 = String.Format("2.notify錯誤。{0}", resData);
        }
        return resData1;
    }

    /// <summary>
    ///發送訊息(圖片)
    /// </summary>
    private String NotificationImage(String access_token, String sendmessage, String imageFullsize)
    {
        String resData = String.Empty;
        String resCode = String.Empty;
        String resMessage = String.Empty;
        String resData1 = String.Empty;

        //Api 接收參數
        String[] paramName = { "message", "imageThumbnail", "imageFullsize" };
        // The same image URL is sent as both imageThumbnail and imageFullsize, so LINE uses one
        // image for both sizes.
        String[] paramVal = { sendmessage, imageFullsize, imageFullsize };
        String Authorization = String.Format("Bearer {0}", access_token);

        // Parsing and the result strings follow the same rules as Notification: an empty string
        // means success.
        if (HttpPost("https://notify-api.line.me/api/notify",
            paramName,
            paramVal,
            ref resData,
            Authorization) == CONST_SUCCEED)
        {
            //回傳值處理
            //{"status":200,"message":"ok"}
            JObject outputTokenInfo = JObject.Parse(resData);
            String[] jsonItemName = outputTokenInfo.Properties().Select(item => item.Name.ToString()).ToArray();
            String[] jsonItemValue = outputTokenInfo.Properties().Select(item => item.Value + "").ToArray();
            if (jsonItemValue != null)
            {
                int cnt = jsonItemName.Length;
                for (int i = 0; i < cnt; i++)
                {
                    String subItemName = jsonItemName[i];
                    String SubItemValue = jsonItemValue[i];
                    //狀態
                    if (subItemName.Equals("status"))
                    {
                        resCode = SubItemValue;
                    }
                    //訊息
                    if (subItemName.Equals("message"))
                    {
                        resMessage = SubItemValue;
                    }
                }
            }

            if (resCode.Equals("200"))
            {
                //notify成功。
                resData1 = "";
            }
            else
            {
                resData1 = String.Format("1.notify錯誤。{0}：{1}", resCode, resMessage);
            }
        }
        else
        {
            //notify錯誤
            resData1 = String.Format("2.notify錯誤。{0}", resData);
        }
        return resData1;
    }
    #endregion
    #endregion

    #region ("Page_Load")
    /// <summary>
    /// mainfunc supplies ISDBNULLT, used here to turn a missing session or query value into a
    /// string that can be checked with Length.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        mainfunc myPGfunc = new mainfunc();
        // Runs only on the first GET, so later postbacks such as the authorize button skip the
        // checks and keep the combo selection.
        if (!Page.IsPostBack)
        {
            String COMID = myPGfunc.ISDBNULLT(Session["LoginUserId"]);
            String Sel = myPGfunc.ISDBNULLT(Request.QueryString["Sel"]);
            String State = myPGfunc.ISDBNULLT(Request.QueryString["State"]);

            // Sel without State is the normal menu entry. When CheckUserMenu returns 0, the user
            // is sent to MainPage with this page as Sel.
            if ((Sel.Length > 0) && (State.Length == 0))
            {
                if (myPGfunc.CheckUserMenu(COMID, Request.QueryString["Sel"]) == 0)
                {
                    Response.Redirect("MainPage.aspx?Sel=HQ_LineNotify1");
                }
            }
            else if ((Sel.Length > 0) && (State.Length > 0))
            {
                //載入錯誤
                Response.Write("<Script language='JavaScript'>alert('" + HttpUtility.JavaScriptStringEncode(State) + "');</Script>");
            }
            else
            {
                // With no Sel, the alert shows the raw session and query values.
                showAlert(String.Format("LoginUserId={0},Sel={1},State={2}", COMID, Sel, State));
            }

            // Preselects the first client ID. This needs at least one item in cbClient_ID.
            this.cbClient_ID.SelectedIndex = 0;
        }
    }
    #endregion
    
    #region ("btnAuthorize_Click")
    protected void btnAuthorize_Click(object sender, EventArgs e)
    {
        mainfunc myPGfunc = new mainfunc();
        // The context is disposed at the end of the click, so both queries below must be
        // enumerated inside this block.
        using (NEWPMSEntities dbContext = new dblib.NEWPMSEntities())
        {
            try
            {
                // The entity acts as a plain holder for the user's row and is never added to the
                // context.
                SYS_userdat SYS_userdat = new SYS_userdat();
                // The query is only built here and runs at the foreach below. The closure reads
                // SYS_userdat.USER_ID at that time, so the session user ID assigned afterwards is
                // the one filtered on.
                var authorizeQuery = from a in dbContext.SYS_userdat
                                     where (a.USER_ID == SYS_userdat.USER_ID)
                                     && (a.CANCEL == "N")
                                     select a;
                //判斷權限
                SYS_userdat.MsgId = "";
                SYS_userdat.USER_ID = myPGfunc.ISDBNULLT(Session["LoginUserId"]);
                SYS_userdat.USER_PASSWD = "";
                SYS_userdat.USER_NAME = "";
                SYS_userdat.USER_DEPT = "";
                SYS_userdat.USER_MEMO = "";
                SYS_userdat.USER_PREM = Convert.ToInt16(CONST_L1);
                SYS_userdat.CREATE_ID = "";
                SYS_userdat.CREATE_DT = System.DateTime.Now;
                SYS_userdat.NO_STORE = "";
                SYS_userdat.CANCEL = "";
                SYS_userdat.TEL1 = "";
                SYS_userdat.TEL2 = "";
                SYS_userdat.EMAIL = "";
                SYS_userdat.IMG = "";
                SYS_userdat.Client_ID = "";
                // If several active rows share the USER_ID, the last one enumerated overwrites the
                // earlier ones.
                foreach (var a in authorizeQuery)
                {
                    SYS_userdat.MsgId = myPGfunc.ISDBNULLT(a.MsgId);
                    SYS_userdat.USER_ID = myPGfunc.ISDBNULLT(a.USER_ID);
                    SYS_userdat.USER_PASSWD = myPGfunc.ISDBNULLT(a.USER_PASSWD);
                    SYS_userdat.USER_NAME = myPGfunc.ISDBNULLT(a.USER_NAME);
                    SYS_userdat.USER_DEPT = myPGfunc.ISDBNULLT(a.USER_DEPT);
                    SYS_userdat.USER_MEMO = myPGfunc.ISDBNULLT(a.USER_MEMO);
                    SYS_userdat.USER_PREM = Convert.ToInt16(a.USER_PREM);
                    SYS_userdat.CREATE_ID = myPGfunc.ISDBNULLT(a.CREATE_ID);
                    SYS_userdat.CREATE_DT = Convert.ToDateTime(a.CREATE_DT);
                    SYS_userdat.NO_STORE = myPGfunc.ISDBNULLT(a.NO_STORE);
                    SYS_userdat.CANCEL = myPGfunc.ISDBNULLT(a.CANCEL);
                    SYS_userdat.TEL1 = myPGfunc.ISDBNULLT(a.TEL1);
                    SYS_userdat.TEL2 = myPGfunc.ISDBNULLT(a.TEL2);
                    SYS_userdat.EMAIL = myPGfunc.ISDBNULLT(a.EMAIL);
                    SYS_userdat.IMG = myPGfunc.ISDBNULLT(a.IMG);
                    SYS_userdat.Client_ID = myPGfunc.ISDBNULLT(a.Client_ID);

                }

                if (SYS_userdat.Client_ID.Length == 0)
                {
                    showAlert(String.Format("通報【{0}】您尚未被授權使用。", cbClient_ID.SelectedItem.Text));
                    return;
                }
                else
                {
                    //使用者訊息處理
                    Boolean isClientID = false;
                    // Client_ID holds a comma-separated list of allowed client IDs, matched
                    // exactly and case-sensitively. For "c1,c2" with selection "c2" the user is
                    // authorized, but "c1, c2" would not match because of the space.
                    String[] cSplitCode = SYS_userdat.Client_ID.Split(',');
                    foreach (String val in cSplitCode)
                    {
                        if (val.Equals(cbClient_ID.SelectedItem.Value))
                        {
                            isClientID = true;
                        }
                    }
                    if (isClientID != true)
                    {
                        showAlert(String.Format("通報【{0}】您尚未被授權使用。", cbClient_ID.SelectedItem.Text));
                        return;
                    }
                    LineNotify LineNotify = new LineNotify();
                    LineNotify.access_token = "";
                    LineNotify.authorize_code = "";
                    LineNotify.Client_ID = cbClient_ID.SelectedItem.Value.ToString();
                    LineNotify.CREATE_ID = myPGfunc.ISDBNULLT(Session["LoginUserId"]);
                    LineNotify.CREATE_DT = System.DateTime.Now;

                    //檢查是否已註冊
                    Int32 countn = 0;
                    // Looks for an existing registration by the same creator for the same client.
                    // Any match with a non-empty access_token blocks a second registration. A row
                    // whose token is empty lets the flow go on.
                    var optionQuery = from b in dbContext.LineNotify
                                      where b.Client_ID == LineNotify.Client_ID
                                      && (b.CREATE_ID == LineNotify.CREATE_ID)
                                      select b;
                    foreach (var b in optionQuery)
                    {
                        LineNotify.access_token = myPGfunc.ISDBNULLT(b.access_token);
                        LineNotify.authorize_code = myPGfunc.ISDBNULLT(b.authorize_code);
                        LineNotify.Client_ID = myPGfunc.ISDBNULLT(b.Client_ID);
                        LineNotify.CREATE_ID = myPGfunc.ISDBNULLT(b.CREATE_ID);
                        LineNotify.CREATE_DT = Convert.ToDateTime(b.CREATE_DT);
                        countn = countn + 1;
                    }

                    if (LineNotify.access_token.Length > 0)
                    {
                        showAlert(String.Format("通報【{0}】您已經被授權使用，請勿重複註冊。", cbClient_ID.SelectedItem.Text));
                        return;
                    }

                    String callbackurl = System.Web.Configuration.WebConfigurationManager.AppSettings["CallbackURL"];
                    String aeskey = System.Web.Configuration.WebConfigurationManager.AppSettings["AesKey"];
                    // Produces JSON by concatenation, e.g.
                    // {"id":"u1","client_id":"c1","type":"A"}. Values are not escaped, so a quote
                    // in the user ID would break the JSON.
                    String tostr = "{";
                    tostr = tostr + "\"" + "id" + "\"" + ":" + "\"" + SYS_userdat.USER_ID + "\"" + ",";
                    tostr = tostr + "\"" + "client_id" + "\"" + ":" + "\"" + cbClient_ID.SelectedItem.Value + "\"" + ",";
                    tostr = tostr + "\"" + "type" + "\"" + ":" + "\"" + "A" + "\"" + "}";
                    //加密
                    String encryptstr = myPGfunc.aesEncryptBase64(tostr, aeskey);
                    ASPxTextBox1.Text = encryptstr;
                    // The Base64 text goes into the URL without encoding, where '+' would be read
                    // as a space. It is swapped for '@', and whoever reads the state must swap it
                    // back, as the next lines show.
                    encryptstr = encryptstr.Replace("+", "@");
                    //解密
                    ASPxTextBox2.Text = encryptstr;
                    ASPxTextBox3.Text = ASPxTextBox2.Text.Replace("@", "+");
                    ASPxTextBox4.Text = myPGfunc.aesDecryptBase64(ASPxTextBox3.Text, aeskey);
                    //中繼
                    string UrlLineLogin = "https://notify-bot.line.me/oauth/authorize?";
                    UrlLineLogin += "response_type=code";
                    UrlLineLogin += "&client_id=" + cbClient_ID.SelectedItem.Value;
                    UrlLineLogin += "&redirect_uri=" + callbackurl;
                    UrlLineLogin += "&scope=notify";
                    UrlLineLogin += "&state=" + encryptstr;
                    // Response.Redirect ends the page here. When it succeeds, the browser leaves
                    // for LINE and no alert is shown.
                    Response.Redirect(UrlLineLogin);
                }
            }
            catch (Exception myex)
            {
                //取得權限失敗
                showAlert(String.Format("註冊失敗({0})。", myex.ToString()));
            }
        }
    }
    #endregion
}
