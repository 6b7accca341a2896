/*
 * Wraps the system's domain service for the client. Every service and the cache build their own
 * instance, and each instance keeps its own entity sets and change tracking. Queries are named by
 * convention from the entity type, and the server's named operations are wrapped as typed methods
 * that return an InvokeOperation and report to a callback.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.DomainServices.Client;
using RIASvc.Web.EntityModel;

namespace RIASvc.Web
{
    /// <summary>
    /// The RIA client context of the system's web service: a query per entity ("Get" and the
    /// entity's name) and the service's named operations.
    /// </summary>
    public sealed class RIAContext : DomainContext
    {
        /// <summary>
        /// The address is relative, so it is resolved against the address the application was
        /// loaded from.
        /// </summary>
        public RIAContext()
            : base(new WebDomainClient(new Uri("RIASvc-Web-RIADomainService.svc", UriKind.Relative)))
        {
        }

        public EntityQuery<T> GetQuery<T>() where T : Entity
        {
            // GetQuery<T_ORG>() asks for the server query "GetT_ORG", so renaming an entity class
            // changes the query name it needs.
            return CreateQuery<T>("Get" + typeof(T).Name);
        }

        public InvokeOperation<int> GetSeq(Action<InvokeOperation<int>> callback, object userState)
        {
            // GetSeq takes no parameters, so it passes an empty dictionary.
            return InvokeOperation<int>("GetSeq", new Dictionary<string, object>(), callback, userState);
        }

        public InvokeOperation<int> GetLogCount(DateTime timeStart, DateTime timeEnd, Action<InvokeOperation<int>> callback, object userState)
        {
            // The dictionary keys must match the server operation's parameter names exactly, such
            // as "timeStart" and "timeEnd"; the same holds for the operations below.
            return InvokeOperation<int>("GetLogCount", new Dictionary<string, object> { { "timeStart", timeStart }, { "timeEnd", timeEnd } }, callback, userState);
        }

        public InvokeOperation<int> SaveOprtInRole(IEnumerable<T_ASSO_ROLE_OPER> rights, int roleId, Action<InvokeOperation<int>> callback, object userState)
        {
            return InvokeOperation<int>("SaveOprtInRole", new Dictionary<string, object> { { "rights", rights }, { "roleId", roleId } }, callback, userState);
        }

        public InvokeOperation<int> OprtUserRole(string userId, IEnumerable<int> roleIds, Action<InvokeOperation<int>> callback, object userState)
        {
            return InvokeOperation<int>("OprtUserRole", new Dictionary<string, object> { { "userId", userId }, { "roleIds", roleIds } }, callback, userState);
        }

        public InvokeOperation<int> AddOprtLog(string userId, string operationName, string operationContent, Action<InvokeOperation<int>> callback, object userState)
        {
            return InvokeOperation<int>("AddOprtLog", new Dictionary<string, object> { { "userId", userId }, { "operationName", operationName }, { "operationContent", operationContent } }, callback, userState);
        }
    }
}
