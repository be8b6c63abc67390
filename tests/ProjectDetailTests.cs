/*
 * Tests the project detail page end to end. Tests seed users, projects, backs and related rows
 * with direct SQL, request the page over HTTP, and check the returned HTML, the redirect target or
 * the rows the page wrote. Signing in is a request to the login page that yields an AUTH cookie,
 * which is then passed by hand on each request. Post imitates postbacks by first GETting the page
 * to copy its hidden state fields and checked radio buttons. Fresh users and projects per call
 * keep the tests from depending on each other's rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Npgsql;
using Xunit;

// Runs against the site that run.sh starts; each test seeds its own rows.
public class ProjectDetailTests
{
    private const string Page = "http://127.0.0.1:8080/Project/ProjectDetail.aspx?ProjectID=";
    /// <summary>
    /// Redirects are not followed, so Location can assert the 302 and read its target. Cookies are
    /// not kept, so one shared client can act as different users, with each request carrying only
    /// the cookie given to Send.
    /// </summary>
    private static readonly HttpClient Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false });

    private static object Sql(string sql, params object[] values)
    {
        using (NpgsqlConnection conn = new NpgsqlConnection("Host=127.0.0.1;Database=wa;Username=wa;Password=wa"))
        {
            conn.Open();
            NpgsqlCommand cmd = new NpgsqlCommand(sql, conn);
            for (int i = 0; i < values.Length; i++)
            {
                cmd.Parameters.AddWithValue("p" + i, values[i]);
            }

            // Returns the first column of the first row, or null. A string with several statements
            // runs them all. count(*) comes back as a long, hence the 1L in assertions.
            return cmd.ExecuteScalar();
        }
    }

    private static int NewUser()
    {
        // The nickname and homepage are "u" plus 32 hex digits, unique per call, which page
        // assertions match as u\w+.
        return (int)Sql("insert into users (nickname, homepageaddress, email) values (@p0, @p0, @p0 || '@example.com') returning userid", "u" + Guid.NewGuid().ToString("N"));
    }

    // A project of a new owner, due in dueHours; returns its id and its owner's.
    private static (int ProjectID, int UserId) NewProject(string status, double dueHours = 241)
    {
        int owner = NewUser();
        // dueHours becomes seconds: the default 241 hours is 10 days and 1 hour, which the page
        // shows as 10 days. Category 7 and editor1 are what later assertions expect.
        return ((int)Sql("insert into project (userid, categoryid, status, adcontent, editor, goal, duedate) values (@p0, 7, @p1, '第一张专辑', 'editor1', 1000, now() + make_interval(secs => @p2)) returning projectid", owner, status, dueHours * 3600), owner);
    }

    private static int NewBack(int projectID, int userId, int amount, string status = "正常")
    {
        return (int)Sql("insert into projectback (projectid, userid, amount, status) values (@p0, @p1, @p2, @p3) returning backid", projectID, userId, amount, status);
    }

    private static string SignIn(int userId)
    {
        HttpResponseMessage response = Http.GetAsync("http://127.0.0.1:8080/Account/Login.aspx?UserId=" + userId).Result;
        // Keeps the name=value part of each Set-Cookie and picks the last one containing AUTH=. It
        // throws when the response sets none.
        return response.Headers.GetValues("Set-Cookie").Select(c => c.Split(';')[0]).Last(c => c.Contains("AUTH="));
    }

    private static HttpResponseMessage Send(string url, string cookie, Dictionary<string, string> form = null)
    {
        // A form makes the request a POST with url-encoded content; without one it is a GET.
        HttpRequestMessage request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, url);
        request.Content = form == null ? null : new FormUrlEncodedContent(form);
        if (cookie != null)
        {
            request.Headers.Add("Cookie", cookie);
        }

        return Http.SendAsync(request).Result;
    }

    private static string Html(string url, string cookie = null)
    {
        return Send(url, cookie).Content.ReadAsStringAsync().Result;
    }

    // Posts the page back as a browser does: its hidden fields and checked radio buttons, then the given names and values.
    private static HttpResponseMessage Post(string url, string cookie, params string[] fields)
    {
        Dictionary<string, string> form = new Dictionary<string, string>();
        // The first alternative captures ASP.NET hidden fields named with a leading __, and the
        // second captures a checked radio button's name and value. Groups of the alternative that
        // did not match are empty, so concatenating them gives the matched pair. For example,
        // name="__VIEWSTATE" id="__VIEWSTATE" value="x" sets form["__VIEWSTATE"] = "x".
        foreach (Match field in Regex.Matches(Html(url, cookie), "name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\"|name=\"(\\w+)\" value=\"(\\w+)\" checked"))
        {
            form[field.Groups[1].Value + field.Groups[3].Value] = field.Groups[2].Value + field.Groups[4].Value;
        }

        // Names and values alternate, and they overwrite scraped fields of the same name.
        for (int i = 0; i < fields.Length; i += 2)
        {
            form[fields[i]] = fields[i + 1];
        }

        return Send(url, cookie, form);
    }

    private static string Location(HttpResponseMessage response)
    {
        // Fails the test unless the response is a 302 redirect.
        Assert.Equal(302, (int)response.StatusCode);
        return response.Headers.Location.ToString();
    }

    [Fact]
    public void ApprovedProjectShowsItsDetails()
    {
        (int projectID, int ownerID) = NewProject("审核通过");
        // on conflict do nothing lets tests share the category and location rows.
        Sql("insert into category values (7, '音乐') on conflict do nothing; insert into location values ('0755', '深圳', '广东') on conflict do nothing");
        Sql("update project set citycode = '0755', videocode = 'v.swf', detaildesc = '<p>详情</p>' where projectid = @p0", projectID);
        int rewardID = (int)Sql("insert into projectreward (projectid, amount) values (@p0, 50) returning rewardid", projectID);
        // The two backs of status 正常 total 80 and count 2. The 过期 back of 20 must be left out of
        // both figures.
        NewBack(projectID, ownerID, 50);
        NewBack(projectID, ownerID, 30);
        NewBack(projectID, ownerID, 20, "过期");
        Sql("insert into projectfaq (projectid, question) values (@p0, '何时发货'); insert into projectupdate (projectid) values (@p0)", projectID);
        // Inserts a company and links it to the project in one statement.
        Sql("with c as (insert into company (companyname) values ('某公司') returning companyid) insert into companyproject select companyid, @p0 from c", projectID);

        string html = Html(Page + projectID);

        Assert.Matches("<title>\\s*第一张专辑\\s*</title>", html);
        Assert.Matches("href=\"../MyAngels/Index.aspx\\?adr=(u\\w+)\">\\1</a>", html);
        Assert.Contains("src=\"../images/User_Default_220_220.jpg\"", html);
        Assert.Contains("lblProjectGoal\">1,000<", html);
        Assert.Contains("lblCurrentBackSum\">80<", html);
        Assert.Contains("lblBackCount\">2<", html);
        Assert.Contains("lblProjectDueDays\">10<", html);
        Assert.Contains("lblProjectCategory\">音乐<", html);
        Assert.Contains("lblProjectAddr2\">广东 深圳<", html);
        Assert.Contains("<p>详情</p>", html);
        Assert.Contains("<embed src='v.swf'", html);
        Assert.Contains("<dt>何时发货</dt>", html);
        Assert.Contains("lblUpdateCount1\">1<", html);
        Assert.Contains("lblProjectCommentsCount1\">0<", html);
        Assert.Contains("该项目参加了 某公司 发现之旅", html);
        Assert.Contains("href=\"BackProject.aspx?RewardID=" + rewardID + "&amp;ProjectID=" + projectID + "\"", html);
    }

    [Fact]
    public void DueDaysTurnToHoursThenZero()
    {
        // With 30.5 hours left the page shows 30, because under a day the figure counts whole
        // hours.
        Assert.Contains("lblProjectDueDays\">30<", Html(Page + NewProject("审核通过", 30.5).ProjectID));

        int pastID = NewProject("审核通过").ProjectID;
        Sql("update project set duedate = '2020-03-05 14:07' where projectid = @p0", pastID);
        // A past due date shows 0, followed by the due month, day and time.
        Assert.Contains("\">0</span>，\n    截止 <span id=\"lblDueMonth\">3</span>月<span id=\"lblDueDay\">5</span>日 <span id=\"lblDueTime\">14点7分<", Html(Page + pastID));
    }

    [Fact]
    public void UnapprovedProjectIsShownOnlyToItsOwner()
    {
        (int projectID, int ownerID) = NewProject("正在审核");
        Sql("insert into projectreward (projectid, amount) values (@p0, 50)", projectID);

        // Another signed-in user is redirected to the listing of the project's category.
        Assert.EndsWith("Discover/FCategory.aspx?CategoryID=7", Location(Send(Page + projectID, SignIn(NewUser()))));

        string html = Html(Page + projectID, SignIn(ownerID));
        // The owner still sees the page, with rewards disabled and neither the back nor the
        // manage-back control.
        Assert.Contains("disableReward", html);
        Assert.DoesNotContain("availableReward", html);
        Assert.DoesNotContain("ibtnBackThisProject", html);
        Assert.DoesNotContain("lbtnManageBack", html);
    }

    [Fact]
    public void TabsShowTheirParts()
    {
        int projectID = NewProject("审核通过").ProjectID;
        NewBack(projectID, NewUser(), 60);
        Sql("insert into projectupdate (projectid, title) values (@p0, '开始录音')", projectID);
        Sql("insert into projectcomments (projectid, nickname, content, isprojectowner, createdtime) values (@p0, 'a', '旧', false, now() - interval '1 day'), (@p0, 'b', '新', true, now())", projectID);

        // An unknown tab falls back to the part showing the editor.
        Assert.Contains("lblEditor\">editor1<", Html(Page + projectID + "&tab=nothing"));
        Assert.Contains("<h3>开始录音</h3>", Html(Page + projectID + "&tab=update"));
        Assert.Matches(">u\\w+</a> ￥60", Html(Page + projectID + "&tab=supporter"));
        // Comments appear newest first, and the owner's comment carries class hover.
        Assert.Matches("<li id=\"\\w+\" class=\"hover\">b：新 .*\\s*<li id=\"\\w+\">a：旧 ", Html(Page + projectID + "&tab=comments"));
    }

    [Fact]
    public void BackerSeesManageBackInsteadOfBack()
    {
        int projectID = NewProject("审核通过").ProjectID;
        int backer = NewUser();
        NewBack(projectID, backer, 60);

        // Only a user who has backed the project gets the manage-back link.
        Assert.Matches("id=\"lbtnManageBack\"(.|\\n)*class=\"wa\"", Html(Page + projectID, SignIn(backer)));
        Assert.DoesNotContain("lbtnManageBack", Html(Page + projectID, SignIn(NewUser())));
    }

    [Fact]
    public void SourceCountsAccesses()
    {
        int projectID = NewProject("审核通过").ProjectID;
        Html(Page + projectID + "&source=xyz");
        Html(Page + projectID + "&source=xyz");
        // Two visits with the same source leave one row counting 2.
        Assert.Equal(2, Sql("select accesscount from popularizesource where projectid = @p0 and source = 'xyz'", projectID));
    }

    [Fact]
    public void ProjectIDThatIsNotANumberShowsTheAlert()
    {
        Assert.Contains("alert('页面出错，请联系管理员！')", Html(Page + "abc"));
    }

    [Fact]
    public void BackThisProjectGoesToBackingOrToSignIn()
    {
        int projectID = NewProject("审核通过").ProjectID;
        // An image button posts its click coordinates as .x and .y. Signed out, it leads to the
        // sign-in page for backing; signed in, it leads to the back page.
        Assert.EndsWith("/Account/LoginFromBack.aspx?ProjectID=" + projectID, Location(Post(Page + projectID, null, "ibtnBackThisProject.x", "1", "ibtnBackThisProject.y", "1")));
        Assert.EndsWith("/Project/BackProject.aspx?ProjectID=" + projectID, Location(Post(Page + projectID, SignIn(NewUser()), "ibtnBackThisProject.x", "1", "ibtnBackThisProject.y", "1")));
    }

    [Fact]
    public void ManageBackGoesToTheBackersBack()
    {
        int projectID = NewProject("审核通过").ProjectID;
        int backer = NewUser();
        int backID = NewBack(projectID, backer, 60);
        // __EVENTTARGET names the link button whose postback the page handles.
        Assert.EndsWith("/Project/BackProject.aspx?BackID=" + backID, Location(Post(Page + projectID, SignIn(backer), "__EVENTTARGET", "lbtnManageBack")));
    }

    [Fact]
    public void RemindMeSubscribesEachEmailOnce()
    {
        int projectID = NewProject("审核通过").ProjectID;
        int userId = NewUser();
        // Posts the same email twice, then the signed-in user's own email twice. Exactly one
        // subscription per email is expected, in that order.
        string html = Post(Page + projectID, null, "txtEmailSubscribe", "a@example.com", "btnRemindMe", "提醒我").Content.ReadAsStringAsync().Result;
        Post(Page + projectID, null, "txtEmailSubscribe", "a@example.com", "btnRemindMe", "提醒我");
        Post(Page + projectID, SignIn(userId), "btnRemindMe", "提醒我");
        Post(Page + projectID, SignIn(userId), "btnRemindMe", "提醒我");

        // After subscribing, the email box is gone and the button's class changes.
        Assert.DoesNotContain("txtEmailSubscribe", html);
        Assert.Contains("class=\"email_subcr_button2\"", html);
        Assert.Equal("a@example.com " + Sql("select email from users where userid = @p0", userId), Sql("select string_agg(email, ' ' order by subscribeid) from subscribe where projectid = @p0", projectID));
    }

    [Fact]
    public void CommentIsStoredWithItsActivityAndShownFirst()
    {
        (int projectID, int ownerID) = NewProject("审核通过");
        int backer = NewUser();
        NewBack(projectID, backer, 60);
        Sql("insert into projectcomments (projectid, nickname, content, isprojectowner, createdtime) values (@p0, 'a', '旧', false, now() - interval '1 day')", projectID);
        string url = Page + projectID + "&tab=comments";

        // The backer's comment shows above the older one in the response, with the box emptied and
        // a count of 2 that includes the seeded comment.
        string html = Post(url, SignIn(backer), "txtComment", "支持", "btnSubmitComment", "发表评论").Content.ReadAsStringAsync().Result;
        Post(url, SignIn(ownerID), "txtComment", "谢谢", "btnSubmitComment", "发表评论");

        Assert.Matches("<li id=\"\\w+\">u\\w+：支持 .*\\s*<li id=\"\\w+\">a：旧 ", html);
        Assert.Matches("id=\"txtComment\">\\s*</textarea>", html);
        Assert.Contains("lblProjectCommentsCount1\">2<", html);
        // Counts comments joined to an active row of type 3 with the same user and project. Each
        // poster should have exactly one, flagged as owner or not.
        string stored = "select count(*) from projectcomments c join active a on a.commentid = c.commentid and a.activetypeid = 3 and a.userid = c.userid and a.projectid = c.projectid where c.projectid = @p0 and c.userid = @p1 and c.isprojectowner = @p2";
        Assert.Equal(1L, Sql(stored, projectID, backer, false));
        Assert.Equal(1L, Sql(stored, projectID, ownerID, true));
    }

    [Fact]
    public void CommentIsNotStoredWhenItsActivityFails()
    {
        (int projectID, int ownerID) = NewProject("审核通过");
        Sql("create or replace function fail_activity() returns trigger as 'begin raise exception ''no activity''; end' language plpgsql");
        // The trigger fires only for this project's rows, so other tests can still record
        // activity. No comment may then remain.
        Sql("create or replace trigger fail_activity before insert on active for each row when (new.projectid = " + projectID + ") execute function fail_activity()");
        Post(Page + projectID + "&tab=comments", SignIn(ownerID), "txtComment", "谢谢", "btnSubmitComment", "发表评论");
        Assert.Equal(0L, Sql("select count(*) from projectcomments where projectid = @p0", projectID));
    }

    [Fact]
    public void MessageGoesToTheOwner()
    {
        (int projectID, int ownerID) = NewProject("审核通过");
        int userId = NewUser();
        string html = Post(Page + projectID, SignIn(userId), "txtMessageContent", "你好", "btnSendMessage", "发送").Content.ReadAsStringAsync().Result;
        Assert.Matches("id=\"txtMessageContent\">\\s*</textarea>", html);
        // The message must name the sender by nickname in createdby and carry the 自己发起 category
        // and 未读 status.
        Assert.Equal(1L, Sql("select count(*) from message m join users u on u.nickname = m.createdby where m.\"from\" = @p0 and u.userid = @p0 and m.\"to\" = @p1 and m.projectid = @p2 and m.content = '你好' and m.msgcategory = '自己发起' and m.status = '未读'", userId, ownerID, projectID));
    }

    [Fact]
    public void ReportGoesToTheEditor()
    {
        int projectID = NewProject("审核通过").ProjectID;
        // A per-test editor name keeps the administrator lookup from matching another test's row.
        Sql("update project set editor = 'editor' || @p0 where projectid = @p0", projectID);
        string cookie = SignIn(NewUser());
        Post(Page + projectID, cookie, "FeedBack", "RadioButton3", "txtFeedBackText", "假的", "btnFeedBackProject", "举报");
        int adminID = (int)Sql("insert into administrators (loginname) values ('editor' || @p0) returning id", projectID);
        // The report is posted before and after an administrator with the editor's login name
        // exists. Both reports are expected to be stored, with one of them addressed to that
        // administrator.
        Post(Page + projectID, cookie, "FeedBack", "RadioButton3", "txtFeedBackText", "假的", "btnFeedBackProject", "举报");
        // The content is the title, a space and the typed text.
        Assert.Equal(1L, Sql("select count(*) from message where \"to\" = @p0 and projectid = @p1 and title = '违法违规' and content = '违法违规 假的' and msgcategory = '控制信息'", adminID, projectID));
        Assert.Equal(2L, Sql("select count(*) from message where projectid = @p0", projectID));
    }

    [Fact]
    public void SignedOutMessageAndReportGoToSignIn()
    {
        int projectID = NewProject("审核通过").ProjectID;
        // Signed out, sending a message or a report redirects to the user login tab.
        Assert.EndsWith("/Account/Login.aspx?MainTab=UserLogin", Location(Post(Page + projectID, null, "btnSendMessage", "发送")));
        Assert.EndsWith("/Account/Login.aspx?MainTab=UserLogin", Location(Post(Page + projectID, null, "btnFeedBackProject", "举报")));
    }
}
