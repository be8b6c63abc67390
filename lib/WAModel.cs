/*
 * Model classes filled from and written to tables by DbHelper, which pairs each property with the
 * column of the same name, lower-cased on insert. The enums hold status and category values that
 * are stored in text columns by member name, so renaming a member changes the text written or
 * matched.
 */
using System;

namespace QuasaLia.WAModel.Projects
{
    public enum ProjectStatus
    {
        临时保存,
        正在审核,
        审核通过,
        审核未通过,
        已经下架
    }

    public enum BackStatus
    {
        正常,
        过期
    }

    public class Project
    {
        public int UserID { get; set; }
        public int CategoryID { get; set; }
        public string Status { get; set; }
        public string ADPhoto { get; set; }
        public string ADContent { get; set; }
        public string Editor { get; set; }
        public string VideoCode { get; set; }
        public string CityCode { get; set; }
        public string DetailDesc { get; set; }
        /// <summary>
        /// Nullable so a NULL goal or due date stays null, since ToModel skips DBNull columns.
        /// </summary>
        public decimal? Goal { get; set; }
        public DateTime? DueDate { get; set; }
        /// <summary>
        /// Comes from the category name aliased in the project query, not from a project column.
        /// </summary>
        public string CategoryDesc { get; set; }
    }

    public class ProjectBack
    {
        public int BackID { get; set; }
        public decimal? Amount { get; set; }
    }

    public class ProjectComments
    {
        public string Content { get; set; }
        /// <summary>
        /// Add writes every property, so an unset CreatedTime is inserted as DateTime.MinValue.
        /// </summary>
        public DateTime CreatedTime { get; set; }
        public string NickName { get; set; }
        public int ProjectID { get; set; }
        public int UserID { get; set; }
        public bool IsProjectOwner { get; set; }
    }
}

namespace QuasaLia.WAModel.Users
{
    public enum MessageCategory
    {
        自己发起,
        控制信息
    }

    public enum MessageStatus
    {
        未读
    }

    public class User
    {
        public string NickName { get; set; }
        public string HomepageAddress { get; set; }
        public string Address { get; set; }
        public string PersonalIntroduce { get; set; }
        public string Photo { get; set; }
        public string Email { get; set; }
    }

    public class Active
    {
        public int ActiveTypeId { get; set; }
        public DateTime OccurDate { get; set; }
        public int ProjectId { get; set; }
        public int CommentId { get; set; }
        public int UserId { get; set; }
    }

    public class Message
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedTime { get; set; }
        /// <summary>
        /// Inserted as the quoted columns "from" and "to", holding the sender's and the receiver's
        /// user ids.
        /// </summary>
        public int From { get; set; }
        public int To { get; set; }
        public string MsgCategory { get; set; }
        public string Status { get; set; }
        public int ProjectId { get; set; }
    }
}

namespace QuasaLia.WAModel.Common
{
    public class Company
    {
        public string CompanyName { get; set; }
    }
}

namespace QuasaLia.WAModel.Management
{
    /// <summary>
    /// Read and inserted per email and project. Add inserts only these three columns.
    /// </summary>
    public class Subscribe
    {
        public string Email { get; set; }
        public int ProjectID { get; set; }
        public DateTime CreatedTime { get; set; }
    }
}
