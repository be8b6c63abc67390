/*
 * Renders a crowdfunding-style project detail page and handles its postback actions. On the first
 * request, Page_Load reads ProjectID from the request and loads the project. It sends non-owners
 * away from projects in unpublished statuses, then fills the owner, reward, backing, video, FAQ
 * and count sections and the panel for the selected tab. State that later requests need
 * (ProjectID, BackID, ProjectStatus, ADPhoto, ShowWA) is kept in ViewState, so every click handler
 * depends on the first load having stored ProjectID. The handlers add comments together with an
 * activity row in one transaction, send messages to the owner or the editor's admin account, and
 * record email subscriptions.
 */
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using QuasaLia.WAModel.Projects;
using QuasaLia.WAModel.Users;
using QuasaLia.WAModel.Common;
using WACommon.Web;

using QuasaLia.WADAL.Management;
using QuasaLia.WACommon;
using System.Transactions;
using QuasaLia.WACommon.Log;

public partial class Project_ProjectDetail : WACommon.Web.BasePage, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// Returns the "tab" query value only when it equals one of the four keys exactly (ordinal,
    /// case-sensitive ==); anything else, including a missing value or "?tab=Update", yields
    /// "home", so callers always get one of the four keys.
    /// </summary>
    public string CurrentTab
    {
        get
        {
            string currentTab = QueryHelper.QueryString("tab");
            string[] mainPageKeys = new string[] { "home", "update", "supporter", "comments" };

            foreach (string page in mainPageKeys)
            {
                if (page == currentTab)
                {
                    return currentTab;
                }
            }

            return mainPageKeys[0];
        }
    }

    /// <summary>
    /// Returns false with no user. It is true when any backing row with status BackStatus.正常 exists
    /// for this project and user, or when the user owns the project. Each read runs fresh database
    /// queries.
    /// </summary>
    public bool CurrentUserIsBacker
    {
        get
        {
            if (CurrentUser == null)
            {
                return false;
            }

            // Only the row count of the filtered list matters; zero rows fall through to the owner
            // check, which loads the project again by ProjectID.
            if (backDAL.GetList("Status='" + BackStatus.正常 + "' and ProjectID=" + ProjectID + " and  UserID=" + CurrentUser.UserId).Tables[0].Rows.Count <= 0)
            {
                if (projectDAL.GetModel(ProjectID).UserID == CurrentUser.UserId)
                    return true;
                else
                    return false;
            }
            else
            {
                return true;
            }
        }
    }

    /// <summary>
    /// Kept in ViewState; before anything is stored it reports the name of ProjectStatus.审核通过.
    /// </summary>
    public string ProjectStatus
    {
        get
        {
            if (ViewState["ProjectStatus"] != null)
            {
                return ViewState["ProjectStatus"].ToString();
            }

            return QuasaLia.WAModel.Projects.ProjectStatus.审核通过.ToString();
        }
        set
        {
            ViewState["ProjectStatus"] = value;
        }
    }

    /// <summary>
    /// Kept in ViewState; empty string until Page_Load stores the project's ADPhoto.
    /// </summary>
    public string ADPhoto
    {
        get
        {
            if (ViewState["ADPhoto"] != null)
            {
                return ViewState["ADPhoto"].ToString();
            }

            return string.Empty;
        }
        set
        {
            ViewState["ADPhoto"] = value;
        }
    }

    /// <summary>
    /// Stored in ViewState so click handlers can see it after postback; it stays 0 when the first
    /// load never stored it, for example when ProjectID was missing or not numeric. The stored int
    /// round-trips through ToString and int.Parse.
    /// </summary>
    public int ProjectID
    {
        get
        {
            if (ViewState["ProjectID"] != null)
            {
                return int.Parse(ViewState["ProjectID"].ToString());
            }

            return 0;
        }

        set
        {
            ViewState["ProjectID"] = value;
        }
    }

    /// <summary>
    /// Set only when the signed-in user has a backing row for this project; lbtnManageBack_Click
    /// passes it on, so it is 0 otherwise.
    /// </summary>
    private int BackID
    {
        get
        {
            if (ViewState["BackID"] != null)
            {
                return int.Parse(ViewState["BackID"].ToString());
            }

            return 0;
        }

        set
        {
            ViewState["BackID"] = value;
        }
    }

    /// <summary>
    /// False until Page_Load sets it from whether the signed-in user has a backing row with status
    /// BackStatus.正常.
    /// </summary>
    public bool ShowWA
    {
        get
        {
            return ViewState["ShowWA"] != null ? bool.Parse(ViewState["ShowWA"].ToString()) : false;
        }

        set
        {
            ViewState["ShowWA"] = value;
        }
    }

    /// <summary>
    /// One data-access object per page instance, shared by the loaders and handlers below.
    /// </summary>
    public QuasaLia.WADAL.Projects.Project projectDAL = new QuasaLia.WADAL.Projects.Project();
    private QuasaLia.WADAL.Users.User userDAL = new QuasaLia.WADAL.Users.User();
    private QuasaLia.WADAL.Common.Location locDAL = new QuasaLia.WADAL.Common.Location();
    private QuasaLia.WADAL.Projects.ProjectBack backDAL = new QuasaLia.WADAL.Projects.ProjectBack();
    private QuasaLia.WADAL.Projects.ProjectReward rewardDAL = new QuasaLia.WADAL.Projects.ProjectReward();
    private QuasaLia.WADAL.Projects.ProjectUpdate updateDAL = new QuasaLia.WADAL.Projects.ProjectUpdate();
    private QuasaLia.WADAL.Projects.ProjectFAQ faqDAL = new QuasaLia.WADAL.Projects.ProjectFAQ();
    private QuasaLia.WADAL.Projects.ProjectComments commentDAL = new QuasaLia.WADAL.Projects.ProjectComments();
    private QuasaLia.WADAL.Users.Active activeDAL = new QuasaLia.WADAL.Users.Active();
    private QuasaLia.WADAL.Users.Message msgDAL = new QuasaLia.WADAL.Users.Message();

    private QuasaLia.WADAL.Management.Administrators adminDAL = new Administrators();

    /// <summary>
    /// Runs its work only on the first request that carries ProjectID; postbacks skip it and rely
    /// on the values left in ViewState and in the controls.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack && Request["ProjectID"] != null)
        {
            try
            {
                int projectID = 0;

                // A non-numeric ProjectID shows the error alert, leaves ProjectID at 0, and still
                // reaches UpdateAccessCount.
                if (int.TryParse(Request["ProjectID"], out projectID))
                {
                    ProjectID = projectID;

                    Project project = projectDAL.GetModel(projectID);
                    // An unknown ID shows the alert and returns from inside the try, so nothing
                    // else is filled and the access count is not updated.
                    if (project == null)
                    {
                        this.Page.ClientScript.RegisterClientScriptBlock(typeof(System.Web.UI.Page), "erroralert", "<script>alert('页面出错，请联系管理员！');</script>");
                        return;
                    }
                    // Projects in any of these four statuses are visible only to their signed-in
                    // owner; everyone else is redirected to the project's category listing, and
                    // Response.Redirect ends the response so the steps below do not render for
                    // them.
                    if (project.Status == QuasaLia.WAModel.Projects.ProjectStatus.正在审核.ToString() || project.Status == QuasaLia.WAModel.Projects.ProjectStatus.临时保存.ToString() || project.Status == QuasaLia.WAModel.Projects.ProjectStatus.审核未通过.ToString() || project.Status == QuasaLia.WAModel.Projects.ProjectStatus.已经下架.ToString())
                    {
                        if (!CurrentUser.IsAuthenticated || project.UserID != CurrentUser.UserId)
                        {
                            Response.Redirect("../Discover/FCategory.aspx?CategoryID=" + project.CategoryID);
                        }
                    }

                    pt1.Project = project;
                    // Status and photo go to ViewState for later requests; the browser title is
                    // taken from ADContent.
                    ProjectStatus = project.Status;
                    ADPhoto = project.ADPhoto;
                    Title = project.ADContent;

                    User user = userDAL.GetModel(project.UserID);

                    ShowUserInfo(user);

                    ShowRewardList();
                    // Backings with status BackStatus.过期 are excluded; ShowBackList derives the
                    // counts and the sum from this list.
                    ShowBackList(backDAL.GetModelList("Status<>'" + BackStatus.过期.ToString() + "' and ProjectID='" + projectID + "'"));
                    ShowProject(project);
                    ShowFAQ();
                    ShowBasicInfo();

                    // Signed-in users subscribe with their account email in btnRemindMe_Click, so
                    // the email box is hidden for them.
                    if (CurrentUser.IsAuthenticated)
                    {
                        txtEmailSubscribe.Style.Add("display", "none");

                        // If several matching backings exist, only the first one's BackID is kept
                        // for the manage link.
                        List<ProjectBack> backs = backDAL.GetModelList("Status='" + BackStatus.正常.ToString() + "' AND UserID=" + CurrentUser.UserId + " and ProjectID=" + ProjectID);

                        if (backs.Count > 0)
                        {
                            BackID = backs[0].BackID;
                            ibtnBackThisProject.Visible = false;
                            lbtnManageBack.Visible = true;
                            ShowWA = true;
                        }
                        else
                        {
                            ibtnBackThisProject.Visible = true;
                            lbtnManageBack.Visible = false;
                            ShowWA = false;
                        }

                        // Applied after the branch above, so for any status other than 审核通过 both
                        // buttons are hidden, even for an existing backer.
                        if (project.Status != QuasaLia.WAModel.Projects.ProjectStatus.审核通过.ToString())
                        {
                            ibtnBackThisProject.Visible = false;
                            lbtnManageBack.Visible = false;
                        }
                    }
                    else
                    {
                        // Anonymous visitors see the back button; clicking it sends them to the
                        // login page carrying ProjectID.
                        ibtnBackThisProject.Visible = true;
                        lbtnManageBack.Visible = false;

                        ShowWA = false;
                    }

                    // Because CurrentTab always returns one of the four keys, exactly one of these
                    // branches runs.
                    if (CurrentTab == "home")
                    {
                        ShowProjectHome(project);
                    }
                    else if (CurrentTab == "update")
                    {
                        ShowUpdates();

                        pul1.UpdateList = updateDAL.GetUpdateListByProjectID(projectID);
                    }
                    else if (CurrentTab == "supporter")
                    {
                        ShowSupporter();
                    }
                    else if (CurrentTab == "comments")
                    {
                        BindProjectComments();
                    }
                }
                else
                {
                    this.Page.ClientScript.RegisterClientScriptBlock(typeof(System.Web.UI.Page), "erroralert", "<script>alert('页面出错，请联系管理员！');</script>");
                }

                // Reached after a valid or unparsable ID, but not after the null-project return or
                // an exception.
                UpdateAccessCount();
            }
            catch (Exception ex)
            {
                // Any failure is logged and the page renders with whatever controls were filled up
                // to that point.
                Logger.WriteErrorLog("项目详情页面出错:" + ex);
            }
        }
    }

    /// <summary>
    /// Counts the visit against a promotion source only when the "source" query value is non-empty;
    /// a failure is logged and swallowed, so counting never breaks the page.
    /// </summary>
    private void UpdateAccessCount()
    {
        string source = QueryHelper.QueryString("source");

        if (!string.IsNullOrEmpty(source))
        {
            QuasaLia.WADAL.Projects.PopularizeSource popSourceDAL = new QuasaLia.WADAL.Projects.PopularizeSource();
            try
            {
                popSourceDAL.UpdateAccessCount(ProjectID, source);
            }
            catch (Exception ex)
            {
                Logger.WriteErrorLog(ex);
            }
        }
    }

    /// <summary>
    /// Counts updates and comments by fetching their full row sets and taking Rows.Count. Each
    /// number is copied into four labels so the counts match wherever they appear.
    /// </summary>
    private void ShowBasicInfo()
    {
        string updateCount = updateDAL.GetList("ProjectID=" + ProjectID).Tables[0].Rows.Count.ToString();
        lblUpdateCount1.Text = updateCount;
        lblUpdateCount2.Text = updateCount;
        lblUpdateCount3.Text = updateCount;
        lblUpdateCount4.Text = updateCount;
        string projectCommentsCount = commentDAL.GetList("ProjectID=" + ProjectID).Tables[0].Rows.Count.ToString();
        lblProjectCommentsCount1.Text = projectCommentsCount;
        lblProjectCommentsCount2.Text = projectCommentsCount;
        lblProjectCommentsCount3.Text = projectCommentsCount;
        lblProjectCommentsCount4.Text = projectCommentsCount;

        QuasaLia.WADAL.Common.CompanyProject companyproDAL = new QuasaLia.WADAL.Common.CompanyProject();
        QuasaLia.WADAL.Common.Company companyDAL = new QuasaLia.WADAL.Common.Company();

        // Only the first CompanyProject row is used; with no row or no matching company the label
        // keeps its markup default.
        DataTable companyproDT = companyproDAL.GetList("ProjectID=" + ProjectID).Tables[0];
        if (companyproDT != null && companyproDT.Rows.Count > 0)
        {
            Company company = companyDAL.GetModel(int.Parse(companyproDT.Rows[0]["CompanyID"].ToString()));
            if (company != null)
            {
                lblCompanyProjectDesc.Text = "该项目参加了 " + company.CompanyName + " 发现之旅";
            }
        }
    }

    private void ShowFAQ()
    {
        rFAQ.DataSource = faqDAL.GetList("ProjectID=" + ProjectID).Tables[0];
        rFAQ.DataBind();
    }

    private void ShowSupporter()
    {
        rBackUser.DataSource = backDAL.GetBackUserList("ProjectID=" + ProjectID);
        rBackUser.DataBind();
    }

    private void ShowUpdates()
    {

    }

    private void ShowProjectHome(Project project)
    {
        lblEditor.Text = project.Editor;
    }

    /// <summary>
    /// Both counts are list.Count, so one user with two non-expired backings adds 2 to the
    /// supporter count as well as to the backing count.
    /// </summary>
    private void ShowBackList(List<ProjectBack> list)
    {
        string backUserCount = list.Count.ToString();
        string backCount = list.Count.ToString();
        lblBackCount.Text = backCount;
        lblBackUserCount.Text = backUserCount;
        lblBackUserCount2.Text = backUserCount;
        lblBackUserCount3.Text = backUserCount;
        lblBackUserCount4.Text = backUserCount;

        decimal currentSum = 0;
        foreach (ProjectBack back in list)
        {
            // Amount.Value throws InvalidOperationException if any row has a null Amount.
            currentSum += back.Amount.Value;
        }
        // "n0" rounds to whole units with group separators, e.g. 12500.4 shows as 12,500 under an
        // English culture.
        lblCurrentBackSum.Text = currentSum.ToString("n0");
    }

    private void ShowRewardList()
    {
        // The returned rows carry a ProjectStatus column, which rRewards_ItemDataBound reads to
        // choose between the link and the disabled element.
        rRewards.DataSource = rewardDAL.GetListRewardWithBackInfo("pr.ProjectID='" + ProjectID + "'");
        rRewards.DataBind();
    }

    /// <summary>
    /// Owner text fields are HTML-encoded before display; an empty Photo falls back to the default
    /// 220x220 image, otherwise Utility.GetPictureUrl builds the 220x220 variant.
    /// </summary>
    private void ShowUserInfo(User user)
    {
        hylProjectOwner.Text = Server.HtmlEncode(user.NickName);
        hylProjectOwner.NavigateUrl = "../MyAngels/Index.aspx?adr=" + user.HomepageAddress;
        lblOwnerAddr.Text = Server.HtmlEncode(user.Address);
        lblUserInfo.Text = Server.HtmlEncode(user.PersonalIntroduce);

        lblProjectOwnerMessage.Text = Server.HtmlEncode(user.NickName);
        lblProjectOwnerMessage1.Text = Server.HtmlEncode(user.NickName);
        imgOwner80x80.ImageUrl = string.IsNullOrEmpty(user.Photo) ? "../images/User_Default_220_220.jpg" : Utility.GetPictureUrl(user.Photo, "220x220");
    }

    /// <summary>
    /// Builds Flash object and embed markup around the HTML-encoded VideoCode, which is inserted
    /// into the Movie, Src and embed src attributes. The label renders this text as markup.
    /// </summary>
    private void ShowProject(Project project)
    {
        StringBuilder sbFlash = new StringBuilder();
        string videoCode = Server.HtmlEncode(project.VideoCode);

        sbFlash.Append("<OBJECT codeBase='http://fpdownload.macromedia.com/pub/shockwave/cabs/flash/swflash.cab#version=7,0,0,0' height='460px' width='560px' align='right' ");
        sbFlash.Append("            classid='clsid:d27cdb6e-ae6d-11cf-96b8-444553540000'        VIEWASTEXT>  ");
        sbFlash.Append("             <PARAM NAME='_cx' VALUE='2646'>     ");
        sbFlash.Append("             <PARAM NAME='_cy' VALUE='2646'>   ");
        sbFlash.Append("             <PARAM NAME='FlashVars' VALUE=''>     ");
        sbFlash.Append("             <PARAM NAME='Movie' VALUE='" + videoCode + "'>   ");
        sbFlash.Append("         <PARAM NAME='Src' VALUE='" + videoCode + "'>   ");
        sbFlash.Append("            <PARAM NAME='WMode' VALUE='Transparent'>    ");
        sbFlash.Append("         <PARAM NAME='Play' VALUE='-1'>     ");
        sbFlash.Append("            <PARAM NAME='Loop' VALUE='-1'>     ");
        sbFlash.Append("         <PARAM NAME='Quality' VALUE='High'>    ");
        sbFlash.Append("            <PARAM NAME='SAlign' VALUE=''>    ");
        sbFlash.Append("         <PARAM NAME='Menu' VALUE='-1'>     ");
        sbFlash.Append("         <PARAM NAME='Base' VALUE=''>     ");
        sbFlash.Append("            <PARAM NAME='AllowScriptAccess' VALUE='sameDomain'>     ");
        sbFlash.Append("          <PARAM NAME='Scale' VALUE='ShowAll'>     ");
        sbFlash.Append("         <PARAM NAME='DeviceFont' VALUE='0'>     ");
        sbFlash.Append("          <PARAM NAME='EmbedMovie' VALUE='0'>    ");
        sbFlash.Append("           <PARAM NAME='BGColor' VALUE='FFFFFF'>    ");
        sbFlash.Append("          <PARAM NAME='SWRemote' VALUE=''>    ");
        sbFlash.Append("          <PARAM NAME='MovieData' VALUE=''>   ");
        sbFlash.Append("         <PARAM NAME='SeamlessTabbing' VALUE='1'>    ");
        sbFlash.Append("         <embed src='" + videoCode + "' ");
        sbFlash.Append("       quality='high' wmode='transparent' ");
        sbFlash.Append("       bgcolor='#ffffff' width='560px'     height='460px' align='middle' allowscriptaccess='sameDomain' ");
        sbFlash.Append("       type='application/x-shockwave-flash'     pluginspage='http://www.macromedia.com/go/getflashplayer' />    ");
        sbFlash.Append("     </OBJECT>");

        lblProjectAddr2.Text = locDAL.GetLocationByCityID(project.CityCode);
        lblVideoCode.Text = sbFlash.ToString();
        lblProjectDescription.Text = project.DetailDesc;
        lblProjectGoal.Text = project.Goal.Value.ToString("n0");
        lblProjectGoal2.Text = project.Goal.Value.ToString("n0");

        // DueDate.Value throws if the project has no due date. The day difference is computed
        // before the past-date check but is used only when more than 48 hours remain.
        long dueLongDays = WACommon.TimeHelper.DateDiff(WACommon.DateInterval.Day, DateTime.Now, project.DueDate.Value);
        if (project.DueDate.Value < DateTime.Now)
        {
            lblProjectDueDays.Text = "0";
        }
        else
        {
            long dueLongHours = WACommon.TimeHelper.DateDiff(WACommon.DateInterval.Hour, DateTime.Now, project.DueDate.Value);
            // With 48 hours or less remaining the label holds an hour count instead of days, e.g.
            // 30 hours left shows "30". With 72 hours left it shows the day difference from
            // TimeHelper.DateDiff, and a past due date shows "0".
            if (dueLongHours > 48)
            {
                lblProjectDueDays.Text = dueLongDays.ToString();
            }
            else
            {
                lblProjectDueDays.Text = dueLongHours.ToString();
            }
        }

        // Parts are not zero-padded, so a due time of 09:05 displays as "9点5分".
        lblDueMonth.Text = project.DueDate.Value.Month.ToString();
        lblDueDay.Text = project.DueDate.Value.Day.ToString();
        lblDueTime.Text = project.DueDate.Value.Hour.ToString() + "点" + project.DueDate.Value.Minute.ToString() + "分";
        lblProjectCategory.Text = project.CategoryDesc;
    }

    /// <summary>
    /// A signed-in user with a known ProjectID goes to the backing page; otherwise the login page
    /// is opened with ProjectID, which may be 0.
    /// </summary>
    protected void ibtnBackThisProject_Click(object sender, ImageClickEventArgs e)
    {
        if (ProjectID != 0 && CurrentUser.IsAuthenticated)
        {
            Response.Redirect("BackProject.aspx?ProjectID=" + ProjectID);
        }
        else
        {
            Response.Redirect("../Account/LoginFromBack.aspx?ProjectID=" + ProjectID);
        }
    }

    /// <summary>
    /// Signed-in users subscribe with their account email, anonymous users with the trimmed textbox
    /// value. A row is added only when none exists yet for that email and project, so repeated
    /// clicks create no duplicates.
    /// </summary>
    protected void btnRemindMe_Click(object sender, EventArgs e)
    {
        Subscribe sDAL = new Subscribe();
        QuasaLia.WAModel.Management.Subscribe subModel = new QuasaLia.WAModel.Management.Subscribe();

        if (CurrentUser.IsAuthenticated)
        {
            User user = userDAL.GetModel(CurrentUser.UserId);

            QuasaLia.WAModel.Management.Subscribe sResult = sDAL.GetModel(user.Email, ProjectID);

            if (sResult == null)
            {
                subModel.Email = user.Email;
                subModel.ProjectID = ProjectID;
                subModel.CreatedTime = DateTime.Now;
                sDAL.Add(subModel);
            }
            else
            {
                btnRemindMe.CssClass = "email_subcr_button2";
            }
        }
        else
        {
            QuasaLia.WAModel.Management.Subscribe sResult = sDAL.GetModel(txtEmailSubscribe.Text.Trim(), ProjectID);
            if (sResult == null)
            {
                subModel.Email = txtEmailSubscribe.Text.Trim();
                subModel.ProjectID = ProjectID;
                subModel.CreatedTime = DateTime.Now;
                sDAL.Add(subModel);
                txtEmailSubscribe.Visible = false;
            }
            else
            {
                btnRemindMe.CssClass = "email_subcr_button2";
            }
        }

        // Set unconditionally, so every branch ends with the same button style whether a row was
        // added or not.
        btnRemindMe.CssClass = "email_subcr_button2";
    }

    protected void lbtnManageBack_Click(object sender, EventArgs e)
    {
        // BackID comes from ViewState and is 0 when the first load found no backing for this user.
        Response.Redirect("BackProject.aspx?BackID=" + BackID);
    }

    /// <summary>
    /// The comment and its activity row are written in one TransactionScope. If AddActivity throws,
    /// Complete is skipped and disposing the scope rolls back the enlisted work. The exception is
    /// then logged, the list is not rebound, and the textbox keeps the typed text.
    /// </summary>
    protected void btnSubmitComment_Click(object sender, EventArgs e)
    {
        try
        {
            using (TransactionScope tc = new TransactionScope())
            {
                ProjectComments projectCommentModel = new ProjectComments();
                projectCommentModel.Content = txtComment.Text.Trim();
                projectCommentModel.CreatedTime = DateTime.Now;
                projectCommentModel.NickName = CurrentUser.DisplayName;
                projectCommentModel.ProjectID = ProjectID;
                projectCommentModel.UserID = CurrentUser.UserId;
                // The project is loaded again to compare owners; this flag later drives the
                // "hover" class in rProjectComments_ItemDataBound.
                if (CurrentUser.UserId == projectDAL.GetModel(ProjectID).UserID)
                {
                    projectCommentModel.IsProjectOwner = true;
                }
                else
                {
                    projectCommentModel.IsProjectOwner = false;
                }


                int newID = commentDAL.Add(projectCommentModel);
                AddActivity(newID);
                tc.Complete();
            }

            BindProjectComments();
        }
        catch (Exception ex)
        {
            Logger.WriteErrorLog(ex);
        }
    }

    /// <summary>
    /// Records an activity row linking the new comment id, the project and the current user, with
    /// the fixed type id 3.
    /// </summary>
    private void AddActivity(int commentId)
    {
        QuasaLia.WAModel.Users.Active model = new QuasaLia.WAModel.Users.Active();
        model.ActiveTypeId = 3;
        model.OccurDate = DateTime.Now;
        model.ProjectId = ProjectID;
        model.CommentId = commentId;
        model.UserId = CurrentUser.UserId;

        activeDAL.Add(model);
    }

    /// <summary>
    /// Binds comments newest first by CreatedTime, passing 10000 as the first argument. It then
    /// clears the input and calls ShowBasicInfo so the count labels include a comment just added.
    /// </summary>
    private void BindProjectComments()
    {
        rProjectComments.DataSource = commentDAL.GetList(10000, "ProjectID=" + ProjectID, "CreatedTime Desc").Tables[0];
        rProjectComments.DataBind();
        txtComment.Text = string.Empty;

        ShowBasicInfo();
    }

    /// <summary>
    /// Sends the text as an unread message (MessageStatus.未读) from the current user to the project
    /// owner, loaded again by ProjectID; anonymous users are sent to login instead.
    /// </summary>
    protected void btnSendMessage_Click(object sender, EventArgs e)
    {
        if (CurrentUser.IsAuthenticated)
        {
            Message msgModel = new Message();
            msgModel.Content = txtMessageContent.Text;
            msgModel.CreatedBy = CurrentUser.DisplayName;
            msgModel.CreatedTime = DateTime.Now;
            msgModel.From = CurrentUser.UserId;
            msgModel.MsgCategory = MessageCategory.自己发起.ToString();
            msgModel.Status = MessageStatus.未读.ToString();
            msgModel.ProjectId = ProjectID;
            msgModel.To = projectDAL.GetModel(ProjectID).UserID;
            msgDAL.Add(msgModel);

            txtMessageContent.Text = string.Empty;
        }
        else
        {
            Response.Redirect("../Account/Login.aspx?MainTab=UserLogin");
        }
    }

    /// <summary>
    /// Sends a feedback message addressed to the admin account whose LoginName matches the
    /// project's Editor. Anonymous users are redirected to login.
    /// </summary>
    protected void btnFeedBackProject_Click(object sender, EventArgs e)
    {
        if (CurrentUser.IsAuthenticated)
        {
            Message feedBackMsgModel = new Message();
            // Takes the text of the first checked radio button in order 1 to 5. If none is
            // checked, Title stays null and the content below becomes " " plus the feedback,
            // because null concatenates as an empty string.
            if (RadioButton1.Checked)
            {
                feedBackMsgModel.Title = RadioButton1.Text;
            }
            else if (RadioButton2.Checked)
            {
                feedBackMsgModel.Title = RadioButton2.Text;
            }
            else if (RadioButton3.Checked)
            {
                feedBackMsgModel.Title = RadioButton3.Text;
            }
            else if (RadioButton4.Checked)
            {
                feedBackMsgModel.Title = RadioButton4.Text;
            }
            else if (RadioButton5.Checked)
            {
                feedBackMsgModel.Title = RadioButton5.Text;
            }
            feedBackMsgModel.Content = feedBackMsgModel.Title + " " + txtFeedBackText.Text.Trim();
            feedBackMsgModel.CreatedBy = CurrentUser.DisplayName;
            feedBackMsgModel.CreatedTime = DateTime.Now;
            feedBackMsgModel.From = CurrentUser.UserId;
            feedBackMsgModel.MsgCategory = MessageCategory.控制信息.ToString();
            feedBackMsgModel.Status = MessageStatus.未读.ToString();
            feedBackMsgModel.ProjectId = ProjectID;
            // A null Editor becomes an empty string, and single quotes are doubled for the SQL
            // literal, e.g. O'Neil becomes O''Neil.
            string editor = (projectDAL.GetModel(ProjectID).Editor ?? string.Empty).Replace("'", "''");
            DataTable admins = adminDAL.GetList("LoginName='" + editor + "'").Tables[0];
            // With no matching admin, To keeps its default value and the message is still added.
            if (admins.Rows.Count > 0)
            {
                feedBackMsgModel.To = int.Parse(admins.Rows[0]["ID"].ToString());
            }
            msgDAL.Add(feedBackMsgModel);

            txtFeedBackText.Text = string.Empty;
        }
        else
        {
            Response.Redirect("../Account/Login.aspx?MainTab=UserLogin");
        }
    }

    /// <summary>
    /// Comments flagged IsProjectOwner get the "hover" class on their itemLi element. bool.Parse
    /// accepts only "True" or "False" text, so a null column (which gives "") would throw
    /// FormatException.
    /// </summary>
    protected void rProjectComments_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        DataRowView dr = e.Item.DataItem as DataRowView;

        if (bool.Parse(dr["IsProjectOwner"].ToString()))
        {
            HtmlControl li = e.Item.FindControl("itemLi") as HtmlControl;
            li.Attributes.Add("class", "hover");
        }
    }

    /// <summary>
    /// A reward row whose ProjectStatus equals the name of 审核通过 shows a link to BackProject.aspx
    /// carrying RewardID and ProjectID; any other status shows the disabled element instead.
    /// </summary>
    protected void rRewards_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        DataRowView drv = e.Item.DataItem as DataRowView;
        HtmlControl hcDisable = e.Item.FindControl("disableReward") as HtmlControl;
        HyperLink hlAvailableBack = e.Item.FindControl("availableReward") as HyperLink;
        if (drv["ProjectStatus"].ToString() == QuasaLia.WAModel.Projects.ProjectStatus.审核通过.ToString())
        {
            hcDisable.Visible = false;
            hlAvailableBack.Visible = true;
            hlAvailableBack.NavigateUrl = "BackProject.aspx?RewardID=" + drv["RewardID"].ToString() + "&ProjectID=" + ProjectID;
        }
        else
        {
            hcDisable.Visible = true;
            hlAvailableBack.Visible = false;
        }
    }
}
