/*
 * Reads and writes User records in the database for login checks, read-only lookup and user
 * administration. Each method takes its own client from SugarDao.GetInstance inside a using block,
 * so the client is disposed when the method returns and no client is shared between calls. The
 * lookup methods match on Name and, where given, Password by exact value. The write methods pass
 * the User object straight to Insert, Update or Delete.
 */
using OpcUaGateway.Dao;
using OpcUaGateway.Entity;
using SQLiteSugar;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace OpcUaGateway.Manager
{
    /// <summary>
    /// 用户管理
    /// </summary>
    public class UserManager
    {
        /// <summary>
        /// 验证用户名密码
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public bool Validate(User user)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }
            using (SqlSugarClient client = SugarDao.GetInstance())
            {
                // The nested query filters by Name and then by Password, so both must match, and
                // FirstOrDefault yields null when no row does.
                User dbUser = (from q in (from q in client.Queryable<User>()
                    where q.Name == user.Name
                    select q)
                    where q.Password == user.Password
                    select q).FirstOrDefault();
                if (dbUser != null)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// 只读
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public bool IsOnlyRead(string userName)
        {
            // Null and empty names both throw ArgumentNullException.
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentNullException("userName");
            }
            using (SqlSugarClient client = SugarDao.GetInstance())
            {
                var user = (from q in client.Queryable<User>()
                            where q.Name == userName
                            select q).FirstOrDefault();
                // An unknown user name is reported as not read-only rather than as an error.
                if (user == null)
                {
                    return false;
                }
                return user.IsOnlyRead;
            }
        }

        /// <summary>
        /// Unlike Validate, it has no null check on its arguments, and it returns the matching
        /// User, or null when the name and password match no row.
        /// </summary>
        public User GetUser(string userName, string password)
        {
            User user = null;
            using (SqlSugarClient client = SugarDao.GetInstance())
            {
                user = (from q in (from q in client.Queryable<User>()
                                   where q.Name == userName
                                   select q)
                        where q.Password == password
                        select q).FirstOrDefault();
            }
            return user;
        }

        /// <summary>
        /// 查询系统所有用户
        /// </summary>
        /// <returns></returns>
        public IList<User> GetUsers()
        {
            using (SqlSugarClient client = SugarDao.GetInstance())
            {
                // ToList runs inside the using block, so the rows are loaded before the client is
                // disposed.
                return client.Queryable<User>().ToList();
            }
        }

        /// <summary>
        /// 添加用户
        /// </summary>
        /// <param name="user"></param>
        public void Add(User user)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }
            using (SqlSugarClient client = SugarDao.GetInstance())
            {
                client.Insert(user, true);
            }
        }

        /// <summary>
        /// 添加用户
        /// </summary>
        /// <param name="user"></param>
        /// <param name="id"></param>
        public void Add(User user, out int id)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }
            using (SqlSugarClient client = SugarDao.GetInstance())
            {
                // The value returned by Insert is converted with Convert.ToInt32 and handed back
                // through id.
                id = Convert.ToInt32(client.Insert(user, true));
            }
        }

        /// <summary>
        /// 更新用户
        /// </summary>
        /// <param name="u"></param>
        public void Update(User u)
        {
            if (u == null)
            {
                throw new ArgumentNullException("u");
            }
            using (SqlSugarClient client = SugarDao.GetInstance())
            {
                // Passes the object straight to Update, leaving the choice of row to the mapping
                // of User.
                client.Update(u);
            }
        }

        /// <summary>
        /// 删除用户
        /// </summary>
        /// <param name="u"></param>
        public void Delete(User u)
        {
            if (u == null)
            {
                throw new ArgumentNullException("u");
            }
            using (SqlSugarClient client = SugarDao.GetInstance())
            {
                client.Delete(u);
            }
        }
    }
}
