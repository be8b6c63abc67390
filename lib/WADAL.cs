/*
 * Reaches PostgreSQL through Npgsql. DbHelper runs SQL with positional parameters into a DataSet,
 * maps rows onto model objects by property name, and inserts models whose property names become
 * column names. The per-table classes each pass a fixed query, a table name or a caller's
 * where-clause to those helpers. Parameters are bound by position as p0, p1 and so on, so every
 * query refers to them as @p0, @p1 in the order the values are passed. Conditions given as
 * strWhere, and the order and limit for comments, are pasted into the SQL text as they stand.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Reflection;
using Npgsql;

namespace QuasaLia.WADAL
{
    public static class DbHelper
    {
        public static DataSet Query(string sql, params object[] values)
        {
            DataSet ds = new DataSet();
            // Each call opens its own connection from the "WA" connection string. Fill opens and
            // closes it, and the using disposes it.
            using (NpgsqlConnection conn = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["WA"].ConnectionString))
            {
                NpgsqlCommand cmd = new NpgsqlCommand(sql, conn);
                for (int i = 0; i < values.Length; i++)
                {
                    // Null values become DBNull.Value so they bind as SQL NULL.
                    cmd.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
                }

                new NpgsqlDataAdapter(cmd).Fill(ds);
            }

            return ds;
        }

        public static DataSet GetList(string table, string strWhere)
        {
            // strWhere must be a full condition such as "projectid = 5". An empty string leaves a
            // bare where and the query fails.
            return Query("select * from " + table + " where " + strWhere);
        }

        public static T ToModel<T>(DataRow row) where T : new()
        {
            T model = new T();
            foreach (PropertyInfo property in typeof(T).GetProperties())
            {
                // Column lookup ignores case, so a lower-case column such as categorydesc fills
                // CategoryDesc. Properties without a column, or whose value is DBNull, keep their
                // defaults.
                if (row.Table.Columns.Contains(property.Name) && row[property.Name] != DBNull.Value)
                {
                    property.SetValue(model, row[property.Name], null);
                }
            }

            return model;
        }

        public static List<T> ToModelList<T>(DataSet ds) where T : new()
        {
            List<T> list = new List<T>();
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                list.Add(ToModel<T>(row));
            }

            return list;
        }

        public static T GetModel<T>(string sql, params object[] values) where T : class, new()
        {
            List<T> list = ToModelList<T>(Query(sql, values));
            // Returns the first row's model, or null when the query returns no rows.
            return list.Count > 0 ? list[0] : null;
        }

        // Inserts one row whose columns are named as the model's properties; returns the row's first column, its id.
        public static int Add(string table, object model)
        {
            List<string> columns = new List<string>();
            List<string> names = new List<string>();
            List<object> values = new List<object>();
            foreach (PropertyInfo property in model.GetType().GetProperties())
            {
                // Every public property becomes a column, lower-cased and double-quoted. A
                // property named From therefore writes the column "from", which the quoting allows
                // even though it is a keyword.
                columns.Add("\"" + property.Name.ToLower() + "\"");
                // values.Count is read before the value is added, so each placeholder index
                // matches its parameter: the third property gets @p2 and is bound as p2 in Query.
                names.Add("@p" + values.Count);
                values.Add(property.GetValue(model, null) ?? DBNull.Value);
            }

            string sql = "insert into " + table + " (" + string.Join(",", columns) + ") values (" + string.Join(",", names) + ") returning *";
            return Convert.ToInt32(Query(sql, values.ToArray()).Tables[0].Rows[0][0]);
        }
    }
}

namespace QuasaLia.WADAL.Projects
{
    public class Project
    {
        public WAModel.Projects.Project GetModel(int ProjectID)
        {
            // The left join keeps a project with no category and leaves CategoryDesc null. The
            // alias is what fills CategoryDesc.
            return DbHelper.GetModel<WAModel.Projects.Project>("select p.*, c.categoryname as categorydesc from project p left join category c on c.categoryid = p.categoryid where p.projectid = @p0", ProjectID);
        }
    }

    public class ProjectBack
    {
        public DataSet GetList(string strWhere)
        {
            return DbHelper.GetList("projectback", strWhere);
        }

        public List<WAModel.Projects.ProjectBack> GetModelList(string strWhere)
        {
            return DbHelper.ToModelList<WAModel.Projects.ProjectBack>(GetList(strWhere));
        }

        public DataTable GetBackUserList(string strWhere)
        {
            // Returns each back with its backer's nickname, photo and homepage, ordered by backid.
            return DbHelper.Query("select u.nickname, u.photo, u.homepageaddress, b.amount from projectback b join users u on u.userid = b.userid where " + strWhere + " order by b.backid").Tables[0];
        }
    }

    public class ProjectReward
    {
        public DataTable GetListRewardWithBackInfo(string strWhere)
        {
            // backcount counts only backs whose status equals the name BackStatus.正常, passed as
            // @p0. Rewards come ordered by amount, together with their project's status.
            return DbHelper.Query("select pr.*, p.status as projectstatus, (select count(*) from projectback b where b.rewardid = pr.rewardid and b.status = @p0) as backcount from projectreward pr join project p on p.projectid = pr.projectid where " + strWhere + " order by pr.amount", WAModel.Projects.BackStatus.正常.ToString()).Tables[0];
        }
    }

    public class ProjectUpdate
    {
        public DataSet GetList(string strWhere)
        {
            return DbHelper.GetList("projectupdate", strWhere);
        }

        public DataTable GetUpdateListByProjectID(int ProjectID)
        {
            // Newest update first.
            return DbHelper.Query("select * from projectupdate where projectid = @p0 order by createdtime desc", ProjectID).Tables[0];
        }
    }

    public class ProjectFAQ
    {
        public DataSet GetList(string strWhere)
        {
            return DbHelper.GetList("projectfaq", strWhere);
        }
    }

    public class ProjectComments
    {
        public DataSet GetList(string strWhere)
        {
            return DbHelper.GetList("projectcomments", strWhere);
        }

        public DataSet GetList(int Top, string strWhere, string fieldOrder)
        {
            // For example, Top 5 with "projectid = 3" and "createdtime desc" gives select * from
            // projectcomments where projectid = 3 order by createdtime desc limit 5.
            return DbHelper.Query("select * from projectcomments where " + strWhere + " order by " + fieldOrder + " limit " + Top);
        }

        public int Add(WAModel.Projects.ProjectComments model)
        {
            return DbHelper.Add("projectcomments", model);
        }
    }

    public class PopularizeSource
    {
        public void UpdateAccessCount(int projectID, string source)
        {
            // Works as an upsert: the first visit from a source inserts a count of 1 and each
            // later one adds 1. The on conflict clause needs a unique constraint or index on
            // (projectid, source).
            DbHelper.Query("insert into popularizesource (projectid, source, accesscount) values (@p0, @p1, 1) on conflict (projectid, source) do update set accesscount = popularizesource.accesscount + 1", projectID, source);
        }
    }
}

namespace QuasaLia.WADAL.Users
{
    public class User
    {
        public WAModel.Users.User GetModel(int UserId)
        {
            return DbHelper.GetModel<WAModel.Users.User>("select * from users where userid = @p0", UserId);
        }
    }

    public class Active
    {
        public int Add(WAModel.Users.Active model)
        {
            return DbHelper.Add("active", model);
        }
    }

    public class Message
    {
        public int Add(WAModel.Users.Message model)
        {
            return DbHelper.Add("message", model);
        }
    }
}

namespace QuasaLia.WADAL.Common
{
    public class Location
    {
        public string GetLocationByCityID(string cityCode)
        {
            // Yields "province city" joined with one space. An unknown code gives an empty string.
            DataTable dt = DbHelper.Query("select provincename || ' ' || cityname from location where citycode = @p0", cityCode).Tables[0];
            return dt.Rows.Count > 0 ? dt.Rows[0][0].ToString() : string.Empty;
        }
    }

    public class CompanyProject
    {
        public DataSet GetList(string strWhere)
        {
            return DbHelper.GetList("companyproject", strWhere);
        }
    }

    public class Company
    {
        public WAModel.Common.Company GetModel(int CompanyID)
        {
            return DbHelper.GetModel<WAModel.Common.Company>("select * from company where companyid = @p0", CompanyID);
        }
    }
}

namespace QuasaLia.WADAL.Management
{
    public class Administrators
    {
        public DataSet GetList(string strWhere)
        {
            return DbHelper.GetList("administrators", strWhere);
        }
    }

    public class Subscribe
    {
        public WAModel.Management.Subscribe GetModel(string email, int projectID)
        {
            // Null when this email has no subscription to the project.
            return DbHelper.GetModel<WAModel.Management.Subscribe>("select * from subscribe where email = @p0 and projectid = @p1", email, projectID);
        }

        public int Add(WAModel.Management.Subscribe model)
        {
            return DbHelper.Add("subscribe", model);
        }
    }
}
