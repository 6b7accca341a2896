// Stand-in for the system's RIA web server (RIASvc.Web), which can't be had: an in-process domain
// service over in-memory tables, filled at start from seed.json beside it. It runs the queries it
// is sent (their filters, sorts and pages), applies submitted change sets, and carries out the
// service's named operations: the sequence, the log count, a role's rights, a user's roles and the
// operation log.
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel.DomainServices.Client;
using System.Text.Json;
using RIASvc.Web.EntityModel;

namespace RIASvc.Web
{
    /// <summary>Marks the service's named operations, which clients call by name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class InvokeAttribute : Attribute
    {
    }

    public sealed class RIADomainService : DomainClient
    {
        private readonly Dictionary<Type, List<Entity>> _tables = new Dictionary<Type, List<Entity>>();
        private readonly Dictionary<Type, int> _identities = new Dictionary<Type, int>();
        private int _seq;

        /// <summary>Starts a server with the seed's data and points this machine's web client at it.</summary>
        public static RIADomainService Start(string seedPath)
        {
            var server = new RIADomainService();
            server.Seed(File.ReadAllText(seedPath));
            WebDomainClient.Host = server;
            return server;
        }

        public static RIADomainService Start()
        {
            return Start(Path.Combine(AppContext.BaseDirectory, "seed.json"));
        }

        /// <summary>
        /// The seed holds "SEQ", where the sequence starts, and per table a list whose first row
        /// names the columns. A number given for a time is that many hours before the start.
        /// </summary>
        private void Seed(string json)
        {
            var started = DateTime.Now;
            using (var doc = JsonDocument.Parse(json))
            {
                foreach (var table in doc.RootElement.EnumerateObject())
                {
                    if (table.Name == "SEQ")
                    {
                        _seq = table.Value.GetInt32();
                        continue;
                    }
                    var type = typeof(T_ORG).Assembly.GetType("RIASvc.Web.EntityModel." + table.Name, true);
                    var rows = table.Value.EnumerateArray().ToList();
                    var columns = rows[0].EnumerateArray().Select(c => type.GetProperty(c.GetString())).ToList();
                    foreach (var row in rows.Skip(1))
                    {
                        var entity = (Entity)Activator.CreateInstance(type);
                        var values = row.EnumerateArray().ToList();
                        for (int i = 0; i < columns.Count; i++)
                        {
                            var column = columns[i];
                            var isTime = (Nullable.GetUnderlyingType(column.PropertyType) ?? column.PropertyType) == typeof(DateTime);
                            object value = isTime && values[i].ValueKind == JsonValueKind.Number
                                ? started.AddHours(-values[i].GetDouble())
                                : values[i].Deserialize(column.PropertyType);
                            column.SetValue(entity, value, null);
                        }
                        Table(type).Add(entity);
                    }
                    var key = IdentityKey(type);
                    if (key != null) _identities[type] = Table(type).Max(e => (int)key.GetValue(e, null));
                }
            }
        }

        private List<Entity> Table(Type type)
        {
            List<Entity> rows;
            if (!_tables.TryGetValue(type, out rows)) _tables[type] = rows = new List<Entity>();
            return rows;
        }

        private IEnumerable<T> Rows<T>() where T : Entity
        {
            return Table(typeof(T)).Cast<T>();
        }

        /// <summary>The one whole-number key of a table whose IDs the server gives, or null.</summary>
        private static PropertyInfo IdentityKey(Type type)
        {
            var keys = type.GetProperties().Where(p => p.IsDefined(typeof(KeyAttribute), true)).ToList();
            return keys.Count == 1 && keys[0].PropertyType == typeof(int) ? keys[0] : null;
        }

        /// <summary>The table's next ID: one more than any it gave or was seeded with, so no ID comes twice.</summary>
        private int NextId(Type type)
        {
            int last;
            _identities.TryGetValue(type, out last);
            return _identities[type] = last + 1;
        }

        private static Entity Copy(Entity entity)
        {
            var copy = (Entity)Activator.CreateInstance(entity.GetType());
            copy.ApplyState(entity.ExtractState());
            return copy;
        }

        private Entity Find(Entity entity)
        {
            var identity = entity.GetIdentity();
            return Table(entity.GetType()).FirstOrDefault(e => Equals(e.GetIdentity(), identity));
        }

        public override IEnumerable<Entity> Query(EntityQuery query)
        {
            if (query.QueryName != "Get" + query.EntityType.Name) throw new InvalidOperationException("No query " + query.QueryName);
            return query.ApplyTo(Table(query.EntityType)).Select(Copy).ToList();
        }

        /// <summary>
        /// Checks the whole change set, then stores it. An added record whose one whole-number key
        /// is 0 gets the table's next ID.
        /// </summary>
        public override IList<IDictionary<string, object>> Submit(EntityChangeSet changeSet)
        {
            var added = changeSet.AddedEntities.Select(Copy).ToList();
            var modified = changeSet.ModifiedEntities.Select(Copy).ToList();
            foreach (var entity in added)
            {
                var key = IdentityKey(entity.GetType());
                if (key != null && (int)key.GetValue(entity, null) == 0)
                    key.SetValue(entity, NextId(entity.GetType()), null);
                if (Find(entity) != null || added.Count(e => e.GetType() == entity.GetType() && Equals(e.GetIdentity(), entity.GetIdentity())) > 1)
                    throw new InvalidOperationException("记录已存在：" + entity);
            }
            foreach (var entity in modified.Concat(changeSet.RemovedEntities))
                if (Find(entity) == null) throw new InvalidOperationException("记录不存在：" + entity);
            foreach (var entity in added.Concat(modified))
                Validator.ValidateObject(entity, new ValidationContext(entity, null, null), true);

            foreach (var entity in changeSet.RemovedEntities)
                Table(entity.GetType()).Remove(Find(entity));
            foreach (var entity in modified)
                Find(entity).ApplyState(entity.ExtractState());
            foreach (var entity in added)
                Table(entity.GetType()).Add(entity);
            return added.Concat(modified).Select(e => e.ExtractState()).ToList();
        }

        public override object Invoke(string operationName, IDictionary<string, object> parameters)
        {
            var method = GetType().GetMethods().FirstOrDefault(m => m.Name == operationName && m.IsDefined(typeof(InvokeAttribute), false));
            if (method == null) throw new InvalidOperationException("No operation " + operationName);
            return method.Invoke(this, method.GetParameters().Select(p => parameters[p.Name]).ToArray());
        }

        [Invoke]
        public int GetSeq()
        {
            return ++_seq;
        }

        [Invoke]
        public int GetLogCount(DateTime timeStart, DateTime timeEnd)
        {
            return Rows<T_LOGGER>().Count(t => t.OPERATION_TIME >= timeStart && t.OPERATION_TIME <= timeEnd);
        }

        /// <summary>Replaces the role's rights with these.</summary>
        [Invoke]
        public int SaveOprtInRole(IEnumerable<T_ASSO_ROLE_OPER> rights, int roleId)
        {
            var table = Table(typeof(T_ASSO_ROLE_OPER));
            table.RemoveAll(r => ((T_ASSO_ROLE_OPER)r).ROLE_ID == roleId);
            foreach (var right in rights)
            {
                var copy = (T_ASSO_ROLE_OPER)Copy(right);
                copy.ROLE_ID = roleId;
                table.Add(copy);
            }
            return rights.Count();
        }

        /// <summary>Replaces the user's roles with these.</summary>
        [Invoke]
        public int OprtUserRole(string userId, IEnumerable<int> roleIds)
        {
            var table = Table(typeof(T_ASSO_USER_ROLE));
            table.RemoveAll(r => ((T_ASSO_USER_ROLE)r).USER_ID == userId);
            foreach (var roleId in roleIds.Distinct())
                table.Add(new T_ASSO_USER_ROLE { USER_ID = userId, ROLE_ID = roleId });
            return roleIds.Count();
        }

        /// <summary>Writes a log row for the user, from this machine, which makes the request.</summary>
        [Invoke]
        public int AddOprtLog(string userId, string operationName, string operationContent)
        {
            var log = new T_LOGGER
            {
                LOG_ID = NextId(typeof(T_LOGGER)),
                USER_ID = userId,
                OPERATION_NAME = operationName,
                OPERATION_CONTENT = operationContent,
                OPERATION_TIME = DateTime.Now,
                COMPUTER_NAME = Environment.MachineName,
                COMPUTER_IP = IPAddress.Loopback.ToString()
            };
            Table(typeof(T_LOGGER)).Add(log);
            return log.LOG_ID;
        }
    }
}
