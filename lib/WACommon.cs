/*
 * Shared web helpers: a date difference that truncates, the signed-in user read from the
 * forms-authentication identity, query-string access through the current request, a sized picture
 * path, and an error log appended under App_Data.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Web;
using System.Web.Security;

namespace WACommon
{
    public enum DateInterval
    {
        Day,
        Hour
    }

    public static class TimeHelper
    {
        public static long DateDiff(DateInterval interval, DateTime startDate, DateTime endDate)
        {
            TimeSpan span = endDate - startDate;
            // The cast truncates toward zero. For example, 30.5 hours gives 30 for Hour and 1 for
            // Day, and a span of minus half a day gives 0.
            return (long)(interval == DateInterval.Day ? span.TotalDays : span.TotalHours);
        }
    }
}

namespace WACommon.Web
{
    public class WebUser
    {
        public bool IsAuthenticated { get; set; }
        public int UserId { get; set; }
        public string DisplayName { get; set; }
    }

    public class BasePage : System.Web.UI.Page
    {
        public WebUser CurrentUser
        {
            get
            {
                WebUser user = new WebUser();
                IIdentity identity = User.Identity;
                if (identity.IsAuthenticated)
                {
                    user.IsAuthenticated = true;
                    // Needs a forms identity whose name is a numeric user id, or int.Parse and the
                    // FormsIdentity cast below throw. Signed-out requests get the defaults false,
                    // 0 and null.
                    user.UserId = int.Parse(identity.Name);
                    user.DisplayName = ((FormsIdentity)identity).Ticket.UserData;
                }

                return user;
            }
        }
    }

    public static class QueryHelper
    {
        public static string QueryString(string name)
        {
            return HttpContext.Current.Request.QueryString[name];
        }
    }
}

namespace QuasaLia.WACommon
{
    public static class Utility
    {
        public static string GetPictureUrl(string photo, string size)
        {
            // Inserts _size before the extension: "a/b.jpg" with "220" gives "a/b_220.jpg", and
            // "x" gives "x_220".
            return Path.ChangeExtension(photo, null) + "_" + size + Path.GetExtension(photo);
        }
    }
}

namespace QuasaLia.WACommon.Log
{
    public static class Logger
    {
        public static void WriteErrorLog(object error)
        {
            string folder = Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data");
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, "error.log"), DateTime.Now + " " + error + Environment.NewLine);
        }
    }
}
