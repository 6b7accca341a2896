/*
 * Concrete data services, exported through MEF for the IServices contracts. Each is NonShared, so
 * every import gets a fresh instance with its own context and pending changes. Each load passes a
 * query to BaseSvc.Load and forwards the result to its Complete event. Some loads first link the
 * rows to other rows from the same load, from a second load, or from CacheSvc's static lists,
 * which must already be loaded when those handlers run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.ServiceModel.DomainServices.Client;
using CommonSL;
using RIASvc.Services;
using RIASvc.Web.EntityModel;
using SystemLib.IServices;

namespace SystemLib.Services
{
    /// <summary>
    /// NonShared: two screens that import ICodeSvc each get their own instance and never see each
    /// other's unsaved edits.
    /// </summary>
    [Export(typeof(ICodeSvc)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class CodeSvc : BaseSvc, ICodeSvc
    {
        public event EventHandler<EntityResultsArgs<T_CODE>> GetCodeComplete;

        public void GetCodeAsync()
        {
            // No order is applied, so codes arrive in the order the server returns them.
            Load(Context.GetQuery<T_CODE>(), e => { if (GetCodeComplete != null) GetCodeComplete(this, e); });
        }

        public T_CODE CreateCode() { return Create<T_CODE>(); }
        public void DeleteCode(T_CODE code) { Delete(code); }
    }

    [Export(typeof(IDirectionSvc)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class DirectionSvc : BaseSvc, IDirectionSvc
    {
        public event EventHandler<EntityResultsArgs<T_DIRECTION>> GetDirectionByComplete;

        public void GetDirectionByAsync()
        {
            Load(Context.GetQuery<T_DIRECTION>(), e => { if (GetDirectionByComplete != null) GetDirectionByComplete(this, e); });
        }

        public T_DIRECTION CreateDirection() { return Create<T_DIRECTION>(); }
        public void DeleteDirection(T_DIRECTION direction) { Delete(direction); }
    }

    [Export(typeof(IActionCodeSvc)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class ActionCodeSvc : BaseSvc, IActionCodeSvc
    {
        public event EventHandler<EntityResultsArgs<T_ACTION_CODE>> GetActionCodeByComplete;

        public void GetActionCodeByAsync()
        {
            Load(Context.GetQuery<T_ACTION_CODE>(), e => { if (GetActionCodeByComplete != null) GetActionCodeByComplete(this, e); });
        }

        public T_ACTION_CODE CreateActionCode() { return Create<T_ACTION_CODE>(); }
        public void DeleteActionCode(T_ACTION_CODE actionCode) { Delete(actionCode); }
    }

    [Export(typeof(ILogSvc)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class LogSvc : BaseSvc, ILogSvc
    {
        public event EventHandler<EntityResultsArgs<T_LOGGER>> GetLogByComplete;
        public event EventHandler<IntResultsArgs> GetLogCountByComplete;

        /// <summary>One page of the rows in the query's time window, newest first.</summary>
        public void GetLogByAsync(LogQueryEntity query)
        {
            // The times are copied into locals so the query expression captures plain values.
            var start = query.TimeStart;
            var end = query.TimeEnd;
            // The bounds are inclusive at both ends. CurrentPage 3 with PageSize 20 skips 40 rows
            // and takes 20, giving rows 41 to 60, newest first; CurrentPage 1 skips none.
            Load(Context.GetQuery<T_LOGGER>()
                    .Where(t => t.OPERATION_TIME >= start && t.OPERATION_TIME <= end)
                    .OrderByDescending(t => t.OPERATION_TIME)
                    .Skip((query.CurrentPage - 1) * query.PageSize)
                    .Take(query.PageSize),
                e => { if (GetLogByComplete != null) GetLogByComplete(this, e); });
        }

        public void GetLogCountByAsync(LogQueryEntity query)
        {
            // The count comes from a separate server operation over the same inclusive window, and
            // paging ignores it.
            Context.GetLogCount(query.TimeStart, query.TimeEnd, op =>
            {
                if (GetLogCountByComplete != null)
                    GetLogCountByComplete(this, op.HasError ? new IntResultsArgs(op.Error) : new IntResultsArgs(op.Value));
            }, null);
        }

        public void DeleteLog(T_LOGGER log) { Delete(log); }
    }

    [Export(typeof(IOrgUserSvc)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class OrgUserSvc : BaseSvc, IOrgUserSvc
    {
        public event EventHandler<EntityResultsArgs<T_ORG>> GetOrgByComplete;
        public event EventHandler<EntityResultsArgs<T_USER>> GetUserByComplete;

        /// <summary>The orgs, each with its parent org and its level's code.</summary>
        public void GetOrgByAsync()
        {
            Load(Context.GetQuery<T_ORG>(), e =>
            {
                // The list holds the same entity objects that e carries, so the handler receives
                // them already linked.
                var orgs = e.Results.ToList();
                foreach (var org in orgs)
                {
                    // A parent is looked up only among the orgs in this load; a null PARENT_ORG_ID
                    // or a missing parent leaves ParentOrg null.
                    org.ParentOrg = orgs.FirstOrDefault(p => p.ORG_ID == org.PARENT_ORG_ID);
                    // Indexing by ORG_LEVEL requires CacheSvc.LoadCache to have finished with that
                    // code type; an unknown level code leaves OrgLevel null.
                    org.OrgLevel = CacheSvc.LstSysCode[SysCodeType.ORG_LEVEL].FirstOrDefault(c => c.CODE_NO == org.ORG_LEVEL);
                }
                if (GetOrgByComplete != null) GetOrgByComplete(this, e);
            });
        }

        /// <summary>The users, each with its org from the org cache.</summary>
        public void GetUserByAsync()
        {
            Load(Context.GetQuery<T_USER>(), e =>
            {
                // Org is the cached instance from CacheSvc.LstOrg, not an entity of this service's
                // context; a user whose org is not cached gets null.
                foreach (var user in e.Results)
                    user.Org = CacheSvc.LstOrg.FirstOrDefault(o => o.ORG_ID == user.ORG_ID);
                if (GetUserByComplete != null) GetUserByComplete(this, e);
            });
        }

        public T_ORG CreateOrg() { return Create<T_ORG>(); }
        public void DeleteOrg(T_ORG org) { Delete(org); }
        public T_USER CreateUser() { return Create<T_USER>(); }
        public void DeleteUser(T_USER user) { Delete(user); }
    }

    [Export(typeof(IRoleSvc)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class RoleSvc : BaseSvc, IRoleSvc
    {
        public event EventHandler<EntityResultsArgs<T_ROLE>> GetRoleByComplete;
        public event EventHandler<EntityResultsArgs<T_MENU>> GetMenuComplete;
        public event EventHandler<EntityResultsArgs<T_OPERATION>> GetOperationComplete;
        public event EventHandler<EntityResultsArgs<T_ASSO_ROLE_OPER>> GetOprtInRoleComplete;
        public event EventHandler<EntityResultsArgs<T_ASSO_USER_ROLE>> GetRoleInUserComplete;
        public event Action<InvokeOperation<int>> SaveOprtInRoleComplete;
        public event Action<InvokeOperation<int>> OprtUserRoleComplete;

        public void GetRoleByAsync()
        {
            Load(Context.GetQuery<T_ROLE>().OrderBy(r => r.ROLE_ID), e => { if (GetRoleByComplete != null) GetRoleByComplete(this, e); });
        }

        public T_ROLE CreateRole() { return Create<T_ROLE>(); }
        public void DeleteRole(T_ROLE role) { Delete(role); }

        public void GetMenuAsync()
        {
            Load(Context.GetQuery<T_MENU>().OrderBy(m => m.MENU_CODE), e => { if (GetMenuComplete != null) GetMenuComplete(this, e); });
        }

        public void GetOperationAsync()
        {
            Load(Context.GetQuery<T_OPERATION>().OrderBy(o => o.OPERATION_CODE), e => { if (GetOperationComplete != null) GetOperationComplete(this, e); });
        }

        public void GetOprtInRoleAsync(int roleId)
        {
            // This is a two-step load: first the role's rights, then every operation, linked to
            // the rights by OPERATION_ID.
            Load(Context.GetQuery<T_ASSO_ROLE_OPER>().Where(r => r.ROLE_ID == roleId), rights =>
            {
                if (rights.HasError)
                {
                    // If the rights load failed, its args, with the error and no rows, go straight
                    // to the handler.
                    if (GetOprtInRoleComplete != null) GetOprtInRoleComplete(this, rights);
                    return;
                }
                Load(Context.GetQuery<T_OPERATION>(), operations =>
                {
                    // If the operations load failed, its Results is empty, so each right keeps a
                    // null T_OPERATION and the handler then receives the operations error instead.
                    foreach (var right in rights.Results)
                        right.T_OPERATION = operations.Results.FirstOrDefault(o => o.OPERATION_ID == right.OPERATION_ID);
                    if (GetOprtInRoleComplete != null)
                        GetOprtInRoleComplete(this, operations.HasError ? new EntityResultsArgs<T_ASSO_ROLE_OPER>(operations.Error) : rights);
                });
            });
        }

        public void SaveOprtInRoleAsync(List<T_ASSO_ROLE_OPER> rights, int roleId)
        {
            // This is a server operation, not a submit: it leaves this context's pending changes
            // and HasChanges untouched.
            Context.SaveOprtInRole(rights, roleId, op => { if (SaveOprtInRoleComplete != null) SaveOprtInRoleComplete(op); }, null);
        }

        public void GetRoleInUserAsync(string userId)
        {
            Load(Context.GetQuery<T_ASSO_USER_ROLE>().Where(r => r.USER_ID == userId), e => { if (GetRoleInUserComplete != null) GetRoleInUserComplete(this, e); });
        }

        public void OprtUserRole(string userId, List<int> roleIds)
        {
            // Like SaveOprtInRoleAsync, this replaces the rows on the server directly, outside the
            // change set.
            Context.OprtUserRole(userId, roleIds, op => { if (OprtUserRoleComplete != null) OprtUserRoleComplete(op); }, null);
        }
    }
}
