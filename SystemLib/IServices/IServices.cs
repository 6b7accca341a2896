/*
 * Declares the contracts the view models use for data. Each screen's service extends IBaseSvc and
 * follows one pattern: an Async method starts a load, and the matching Complete event delivers an
 * EntityResultsArgs with the rows or the error. Create and Delete only change the service's
 * pending set. Nothing reaches the server until SaveChangesAsync, whose end SaveChangesComplete
 * reports, and RejectChanges discards the pending set. A role's rights and a user's roles are
 * saved differently, by server operations with their own completion events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceModel.DomainServices.Client;
using CommonSL;
using RIASvc.Web.EntityModel;

namespace SystemLib.IServices
{
    /// <summary>
    /// What every data service does: it keeps the screen's pending changes, saves or rejects them,
    /// and writes the operation log.
    /// </summary>
    public interface IBaseSvc : INotifyPropertyChanged
    {
        /// <summary>
        /// Announced through PropertyChanged, so bindings such as a save button can follow it.
        /// </summary>
        bool HasChanges { get; }
        /// <summary>
        /// True while a load or a submit of this service is running.
        /// </summary>
        bool IsBusy { get; }
        event EventHandler<SubmitOperationEventArgs> SaveChangesComplete;
        /// <summary>
        /// Submits every create, delete and edit made through this service since the last save or
        /// reject.
        /// </summary>
        void SaveChangesAsync();
        void RejectChanges();

        /// <summary>Writes a log row for the signed-in user, apart from the pending changes.</summary>
        void AddOprtLog(string operationName, string operationContent);
    }

    public interface ICodeSvc : IBaseSvc
    {
        event EventHandler<EntityResultsArgs<T_CODE>> GetCodeComplete;
        void GetCodeAsync();
        T_CODE CreateCode();
        void DeleteCode(T_CODE code);
    }

    public interface IDirectionSvc : IBaseSvc
    {
        event EventHandler<EntityResultsArgs<T_DIRECTION>> GetDirectionByComplete;
        void GetDirectionByAsync();
        T_DIRECTION CreateDirection();
        void DeleteDirection(T_DIRECTION direction);
    }

    public interface IActionCodeSvc : IBaseSvc
    {
        event EventHandler<EntityResultsArgs<T_ACTION_CODE>> GetActionCodeByComplete;
        void GetActionCodeByAsync();
        T_ACTION_CODE CreateActionCode();
        void DeleteActionCode(T_ACTION_CODE actionCode);
    }

    public interface ILogSvc : IBaseSvc
    {
        event EventHandler<EntityResultsArgs<T_LOGGER>> GetLogByComplete;
        event EventHandler<IntResultsArgs> GetLogCountByComplete;
        /// <summary>
        /// Loads one page of rows; GetLogCountByAsync with the same query gives the total. For
        /// example, 45 rows at PageSize 20 make 3 pages.
        /// </summary>
        void GetLogByAsync(LogQueryEntity query);
        void GetLogCountByAsync(LogQueryEntity query);
        void DeleteLog(T_LOGGER log);
    }

    public interface IOrgUserSvc : IBaseSvc
    {
        event EventHandler<EntityResultsArgs<T_ORG>> GetOrgByComplete;
        event EventHandler<EntityResultsArgs<T_USER>> GetUserByComplete;
        void GetOrgByAsync();
        void GetUserByAsync();
        T_ORG CreateOrg();
        void DeleteOrg(T_ORG org);
        T_USER CreateUser();
        void DeleteUser(T_USER user);
    }

    public interface IRoleSvc : IBaseSvc
    {
        event EventHandler<EntityResultsArgs<T_ROLE>> GetRoleByComplete;
        event EventHandler<EntityResultsArgs<T_MENU>> GetMenuComplete;
        event EventHandler<EntityResultsArgs<T_OPERATION>> GetOperationComplete;
        event EventHandler<EntityResultsArgs<T_ASSO_ROLE_OPER>> GetOprtInRoleComplete;
        event EventHandler<EntityResultsArgs<T_ASSO_USER_ROLE>> GetRoleInUserComplete;
        /// <summary>
        /// Unlike the load events, these pass the raw InvokeOperation, so handlers read
        /// op.HasError, op.Error and op.Value themselves.
        /// </summary>
        event Action<InvokeOperation<int>> SaveOprtInRoleComplete;
        event Action<InvokeOperation<int>> OprtUserRoleComplete;
        void GetRoleByAsync();
        T_ROLE CreateRole();
        void DeleteRole(T_ROLE role);
        void GetMenuAsync();
        void GetOperationAsync();

        /// <summary>The role's rights, each with its T_OPERATION.</summary>
        void GetOprtInRoleAsync(int roleId);

        /// <summary>Replaces the role's rights with these.</summary>
        void SaveOprtInRoleAsync(List<T_ASSO_ROLE_OPER> rights, int roleId);

        void GetRoleInUserAsync(string userId);

        /// <summary>Replaces the user's roles with these.</summary>
        void OprtUserRole(string userId, List<int> roleIds);
    }
}
