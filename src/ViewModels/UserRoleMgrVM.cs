/*
 * Lets the user tick the roles of one user in a grid and saves the ticked set. The service's list
 * of all roles is requested once at construction and fills LstRole. An EditUserRole event sets the
 * user, requests that user's roles, and on arrival keeps their ids as the baseline and ticks
 * matching rows in the static _dataGrid. Saving reads the checkboxes back, compares with the
 * baseline, sends the new set to the service and asks OrgUserMgrVM to close the editor. The
 * service's completion callback clears the busy flag and either reports the error or writes an
 * operation log.
 */
using System;
using CommonSL;
using RIASvc.Web.EntityModel;
using System.ComponentModel.Composition;
using SystemLib.IServices;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using Microsoft.Practices.Prism.Commands;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using Microsoft.Practices.Prism.Events;
using System.Collections.Generic;

namespace SystemApp.ViewModels
{
    [Export(typeof(UserRoleMgrVM)), PartCreationPolicy(CreationPolicy.Shared)]
    public class UserRoleMgrVM : BaseViewModel
    {
        private IRoleSvc _svc;
        private IEventAggregator _eventAggregator;

        /// <summary>
        /// The user being edited, set by each EditUserRole event; its USER_ID is used in saving and
        /// in the log.
        /// </summary>
        private T_USER _userCurrent;
        /// <summary>
        /// Role ids the user holds on the server, or null until they load; after a save it holds
        /// the set just sent.
        /// </summary>
        private List<int> _lstUserRole;
        /// <summary>
        /// Static and assigned from outside this class; both loadUserRole and getUserRole read the
        /// checkbox named cbChoice in its first column.
        /// </summary>
        public static DataGrid _dataGrid;

        private ObservableCollection<T_ROLE> _lstRole;

        [ImportingConstructor]
        public UserRoleMgrVM(IRoleSvc svc)
        {
            _svc = svc;
            _eventAggregator = EventAggregatorRepository.EventAggregator;
            _eventAggregator.GetEvent<CommandEvent>().Subscribe(CommandEventMethod, ThreadOption.UIThread, true, p => p.Target == "UserRoleMgrVM");
            // Each service operation reports back through these events, so results are handled in
            // the handlers below and not where the call is made.
            _svc.GetRoleByComplete += new EventHandler<EntityResultsArgs<T_ROLE>>(svc_GetRoleByComplete);
            _svc.GetRoleInUserComplete += new EventHandler<EntityResultsArgs<T_ASSO_USER_ROLE>>(svc_GetRoleInUserComplete);
            _svc.OprtUserRoleComplete += new Action<System.ServiceModel.DomainServices.Client.InvokeOperation<int>>(svc_OprtUserRoleComplete);
            _svc.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(svc_PropertyChanged);
            // With a shared creation policy the container makes one instance, so the full role
            // list is requested only once.
            _svc.GetRoleByAsync();
        }

        #region 响应函数

        private void CommandEventMethod(CommandEventPara para)
        {
            if (para.CommandName == "EditUserRole")
            {
                _userCurrent = para.Entity as T_USER;
                // The user's current roles arrive in svc_GetRoleInUserComplete, and that handler
                // ticks the grid. Until they arrive there is no baseline, so nothing is saved.
                _lstUserRole = null;
                _svc.GetRoleInUserAsync(_userCurrent.USER_ID);
            }
        }

        private void svc_GetRoleByComplete(object sender, EntityResultsArgs<T_ROLE> e)
        {
            if (!e.HasError)
            {
                // A new collection replaces the old reference, so the LstRole setter raises its
                // change notice.
                LstRole = new ObservableCollection<T_ROLE>(e.Results);
            }
        }

        private void svc_GetRoleInUserComplete(object sender, EntityResultsArgs<T_ASSO_USER_ROLE> e)
        {
            if (!e.HasError)
            {
                // Only the role ids are kept; they become the baseline that MethodSave compares
                // against.
                _lstUserRole = e.Results.Select(z => z.ROLE_ID).ToList();
                loadUserRole();
            }
        }

        private void svc_OprtUserRoleComplete(System.ServiceModel.DomainServices.Client.InvokeOperation<int> e)
        {
            // Cleared before the error check, so a failed save also ends the busy state.
            IsBusy = false;
            // A failed save is shown and not logged.
            if (e.HasError)
            {
                MessageBox.Show("保存出错！");
                return;
            }
            _svc.AddOprtLog("更新用户角色", "更新的用户ID为：" + _userCurrent.USER_ID);
        }

        private void svc_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "HasChanges":
                    // Prompts controls bound to CommandSave to query whether it can run again.
                    CommandSave.RaiseCanExecuteChanged();
                    break;
                case "IsBusy":
                    // Mirrors the service's busy state into this view model's IsBusy.
                    IsBusy = _svc.IsBusy;
                    break;
            }
        }

        #endregion 响应函数

        #region 方法

        private void loadUserRole()
        {
            // Rows whose cell is not generated are skipped, so only generated rows get ticked or
            // cleared; getUserRole keeps the loaded roles for the skipped rows.
            foreach (T_ROLE item in _dataGrid.ItemsSource)
            {
                FrameworkElement cell = _dataGrid.Columns[0].GetCellContent(item);
                if (cell == null)
                {
                    continue;
                }
                CheckBox cb = cell.FindName("cbChoice") as CheckBox;
                if (null != cb)
                {
                    // With a baseline of {1,3}, the rows for roles 1 and 3 are ticked and every
                    // other generated row is cleared.
                    cb.IsChecked = _lstUserRole.Contains(item.ROLE_ID);
                }
            }
        }

        /// <summary>
        /// Collects the ROLE_IDs of checked rows in grid order. A null IsChecked counts as false.
        /// A row with no generated cell keeps the role as loaded.
        /// </summary>
        private List<int> getUserRole()
        {
            List<int> lstRoleId = new List<int>();
            foreach (T_ROLE item in _dataGrid.ItemsSource)
            {
                FrameworkElement cell = _dataGrid.Columns[0].GetCellContent(item);
                if (cell == null)
                {
                    if (_lstUserRole != null && _lstUserRole.Contains(item.ROLE_ID)) lstRoleId.Add(item.ROLE_ID);
                    continue;
                }
                CheckBox cb = cell.FindName("cbChoice") as CheckBox;
                if (cb != null && Convert.ToBoolean(cb.IsChecked))
                {
                    lstRoleId.Add(item.ROLE_ID);
                }
            }
            return lstRoleId;
        }

        #endregion 方法

        #region 命令

        private DelegateCommand commandSave = null;

        public DelegateCommand CommandSave
        {
            get
            {
                if (this.commandSave == null)
                {
                    this.commandSave = new DelegateCommand(this.MethodSave);
                }
                return this.commandSave;
            }
        }

        private DelegateCommand commandCancel = null;

        public DelegateCommand CommandCancel
        {
            get
            {
                if (this.commandCancel == null)
                {
                    this.commandCancel = new DelegateCommand(this.MethodCancel);
                }
                return this.commandCancel;
            }
        }

        private void MethodSave()
        {
            List<int> lstRoleId = getUserRole();
            // The comparison ignores order: a baseline of {3,1} and grid order {1,3} are no change.
            // Without a baseline (the user's roles did not load) nothing is saved.
            if (_lstUserRole == null || _lstUserRole.OrderBy(z => z).SequenceEqual(lstRoleId.OrderBy(z => z)))
            {
                MessageBox.Show("没有需要保存的修改!");
                return;
            }
            try
            {
                // Set before the call and cleared by svc_OprtUserRoleComplete when the service
                // answers.
                IsBusy = true;
                // The baseline takes the new set before the server answers, so saving the same
                // ticks again is reported as nothing to save.
                _lstUserRole = lstRoleId;
                _svc.OprtUserRole(_userCurrent.USER_ID, _lstUserRole);
                // The close request goes out as soon as the save starts; its outcome still arrives
                // in svc_OprtUserRoleComplete.
                _eventAggregator.GetEvent<CommandEvent>().Publish(new CommandEventPara { CommandName = "CloseUserRole", Target = "OrgUserMgrVM" });
            }
            catch (Exception ex)
            {
                // Only exceptions thrown while starting the call land here; errors from the server
                // come through the completion handler.
                MessageBox.Show("操作出错:" + ex.Message);
            }
        }

        private void MethodCancel()
        {
            // Closes the editor without saving and leaves the baseline as it is.
            _eventAggregator.GetEvent<CommandEvent>().Publish(new CommandEventPara { CommandName = "CloseUserRole", Target = "OrgUserMgrVM" });
        }

        #endregion 命令

        #region 属性

        public ObservableCollection<T_ROLE> LstRole
        {
            get
            { return _lstRole; }
            set
            {
                // Compared by reference, so only assigning a different collection raises the
                // notice.
                if (!object.ReferenceEquals(_lstRole, value))
                {
                    _lstRole = value;
                    this.RaisePropertyChanged(() => this.LstRole);
                }
            }
        }
        private bool isBusy;
        public bool IsBusy
        {
            get
            { return isBusy; }
            private set
            {
                // Notifies only on a real change.
                if (value != isBusy)
                {
                    isBusy = value;
                    this.RaisePropertyChanged(() => this.IsBusy);
                }
            }
        }

        #endregion 属性
    }
}
