/*
 * A User row is mapped to the "User" table through SugarMapping attributes, one column per
 * property, and the class derives from ViewModelBase. Every setter except Id's goes through
 * SetProperty, passing a string taken from an a.bs call.
 */
using OpcUaGateway.ViewModel;
using SQLiteSugar;
using System;

namespace OpcUaGateway.Entity
{
    [SugarMapping(TableName = "User")]
    public class User : ViewModelBase
    {
        private int id;
        /// <summary>
        /// Unlike the other properties here, Id's setter writes the field directly and skips
        /// SetProperty.
        /// </summary>
        [SugarMapping(ColumnName = "Id")]
        public int Id { get => id; set => id = value; }

        private string name;
        [SugarMapping(ColumnName = "Name")]
        public string Name { get => name; set => SetProperty(ref name, value, a.bs.bxn()); }


        private string password;
        [SugarMapping(ColumnName = "Password")]
        public string Password { get => password; set => SetProperty(ref password, value, a.bs.aml()); }

        private bool isadmin;

        /// <summary>
        /// 是否是管理员
        /// </summary>
        [SugarMapping(ColumnName = "IsAdmin")]
        public bool IsAdmin { get => isadmin; set => SetProperty(ref isadmin, value, a.bs.cqa()); }

        private DateTime created;
        [SugarMapping(ColumnName = "Created")]
        public DateTime Created { get => created; set => SetProperty(ref created, value, a.bs.cqb()); }

        private string mark;
        [SugarMapping(ColumnName = "Mark")]
        public string Mark { get => mark; set => SetProperty(ref mark, value, a.bs.cqc()); }

        /// <summary>
        /// IsOnlyRead is stored separately from IsAdmin, and nothing in this class stops both flags
        /// from being true at once.
        /// </summary>
        private bool isonlyread;
        /// <summary>
        /// 是否是只读权限
        /// </summary>
        [SugarMapping(ColumnName = "IsOnlyRead")]
        public bool IsOnlyRead { get => isonlyread; set => SetProperty(ref isonlyread, value, a.bs.als()); }
    }
}
