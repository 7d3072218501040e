// Stand-in for the SQLiteSugar ORM (not served by any registry here): how an entity maps to a table,
// how values convert to and from SQLite, and how a Where lambda becomes SQL with parameters.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SQLiteSugar
{
    internal sealed class ColumnMap
    {
        public PropertyInfo Property;
        public string Quoted;

        public void Set(object entity, object dbValue)
        {
            object value = SugarConvert.FromDb(dbValue, Property.PropertyType);
            if (value != null || !Property.PropertyType.IsValueType || Nullable.GetUnderlyingType(Property.PropertyType) != null)
            {
                Property.SetValue(entity, value);
            }
        }
    }

    internal sealed class EntityMap
    {
        private static readonly ConcurrentDictionary<Type, EntityMap> Cache = new ConcurrentDictionary<Type, EntityMap>();

        public string Table;
        public List<ColumnMap> Columns;
        public ColumnMap Key;

        public static EntityMap Of(Type type)
        {
            return Cache.GetOrAdd(type, Build);
        }

        public static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        public ColumnMap Find(string name)
        {
            return Columns.FirstOrDefault(c => c.Property.Name == name)
                ?? Columns.FirstOrDefault(c => string.Equals(c.Property.Name, name, StringComparison.OrdinalIgnoreCase)
                    || c.Quoted == Quote(name));
        }

        private static EntityMap Build(Type type)
        {
            SugarMappingAttribute table = type.GetCustomAttribute<SugarMappingAttribute>(true);
            if (table == null || string.IsNullOrEmpty(table.TableName))
            {
                throw new InvalidOperationException(type.FullName + " has no [SugarMapping(TableName = ...)].");
            }
            EntityMap map = new EntityMap { Table = Quote(table.TableName), Columns = new List<ColumnMap>() };
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                SugarMappingAttribute column = property.GetCustomAttribute<SugarMappingAttribute>(true);
                if (column != null && !string.IsNullOrEmpty(column.ColumnName) && property.CanRead && property.CanWrite
                    && property.GetIndexParameters().Length == 0 && map.Columns.All(c => c.Property.Name != property.Name))
                {
                    map.Columns.Add(new ColumnMap { Property = property, Quoted = Quote(column.ColumnName) });
                }
            }
            map.Key = map.Columns.FirstOrDefault(c => c.Property.Name == "Id");
            if (map.Key == null)
            {
                throw new InvalidOperationException(type.FullName + " has no mapped property named Id to use as its key.");
            }
            return map;
        }
    }

    internal static class SugarConvert
    {
        /// <summary>Enums and bools become integers, null becomes NULL; the rest (DateTime too) is left to System.Data.SQLite.</summary>
        public static object ToDb(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            if (value is Enum)
            {
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }
            if (value is bool)
            {
                return (bool)value ? 1L : 0L;
            }
            return value;
        }

        public static object FromDb(object value, Type type)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(value))
            {
                return value;
            }
            string text = value as string;
            if (target.IsEnum)
            {
                return text != null ? Enum.Parse(target, text, true) : Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            if (target == typeof(DateTime) && text != null)
            {
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.None);
            }
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Collects the parameters of one command, named @p0, @p1, ...</summary>
    internal sealed class SqlArgs
    {
        public readonly List<SQLiteParameter> List = new List<SQLiteParameter>();

        public string Add(object value)
        {
            string name = "@p" + List.Count.ToString(CultureInfo.InvariantCulture);
            List.Add(new SQLiteParameter(name, SugarConvert.ToDb(value)));
            return name;
        }
    }

    /// <summary>Turns predicates made of ==, != and && between a mapped property and a value into a WHERE clause.</summary>
    internal static class WhereTranslator
    {
        public static string Clause(IEnumerable<LambdaExpression> wheres, EntityMap map, SqlArgs args)
        {
            List<string> parts = wheres.Select(w => Visit(w.Body, w.Parameters[0], map, args)).ToList();
            return parts.Count == 0 ? string.Empty : " WHERE " + string.Join(" AND ", parts);
        }

        private static string Visit(Expression e, ParameterExpression p, EntityMap map, SqlArgs args)
        {
            switch (e.NodeType)
            {
                case ExpressionType.AndAlso:
                    BinaryExpression and = (BinaryExpression)e;
                    return "(" + Visit(and.Left, p, map, args) + " AND " + Visit(and.Right, p, map, args) + ")";
                case ExpressionType.Equal:
                case ExpressionType.NotEqual:
                    return Compare((BinaryExpression)e, p, map, args);
                default:
                    throw Unsupported(e);
            }
        }

        private static string Compare(BinaryExpression b, ParameterExpression p, EntityMap map, SqlArgs args)
        {
            bool equal = b.NodeType == ExpressionType.Equal;
            ColumnMap column = ColumnOf(b.Left, p, map);
            Expression other = b.Right;
            if (column == null)
            {
                column = ColumnOf(b.Right, p, map);
                other = b.Left;
            }
            ParameterFinder finder = new ParameterFinder { Parameter = p };
            finder.Visit(other);
            if (column == null || finder.Found)
            {
                throw Unsupported(b);
            }
            ConstantExpression constant = other as ConstantExpression;
            object value = constant != null ? constant.Value
                : Expression.Lambda<Func<object>>(Expression.Convert(other, typeof(object))).Compile(true)();
            if (value == null)
            {
                return column.Quoted + (equal ? " IS NULL" : " IS NOT NULL");
            }
            // "IS NOT" keeps C#'s meaning of != when the column holds NULL.
            return column.Quoted + (equal ? " = " : " IS NOT ") + args.Add(value);
        }

        private static ColumnMap ColumnOf(Expression e, ParameterExpression p, EntityMap map)
        {
            while (e.NodeType == ExpressionType.Convert || e.NodeType == ExpressionType.ConvertChecked)
            {
                e = ((UnaryExpression)e).Operand;
            }
            MemberExpression member = e as MemberExpression;
            if (member == null || member.Expression != p)
            {
                return null;
            }
            ColumnMap column = map.Columns.FirstOrDefault(c => c.Property.Name == member.Member.Name);
            if (column == null)
            {
                throw new NotSupportedException("SQLiteSugar: " + member.Member.Name + " is not a mapped column (it has no [SugarMapping(ColumnName = ...)]).");
            }
            return column;
        }

        private static Exception Unsupported(Expression e)
        {
            return new NotSupportedException("SQLiteSugar: cannot translate '" + e + "' (" + e.NodeType
                + "); a Where may only use ==, != and && between a mapped property of the parameter and a value not involving it.");
        }

        private sealed class ParameterFinder : ExpressionVisitor
        {
            public ParameterExpression Parameter;
            public bool Found;

            protected override Expression VisitParameter(ParameterExpression node)
            {
                Found |= node == Parameter;
                return node;
            }
        }
    }
}
