/*
 * Shows the organisation tree as a picker for other view models and sends back the chosen
 * organisation, all through Prism CommandEvent messages. A SelectParentOrg or SelectUserOrg
 * request records the request and its organisation, then rebuilds the static _treeView from
 * SysInitSvc.GetSelfAndSonOrg() and selects that organisation's node. CommandSelect replies with
 * the selected node's organisation to the target named in the request organisation's Remark, and
 * CommandCancel sends CloseOrg instead. The view must assign _treeView before a request arrives,
 * or loading stops without building anything.
 */
using System;
using System.Windows;
using CommonSL;
using RIASvc.Web.EntityModel;
using System.ComponentModel.Composition;
using SystemLib.IServices;
using System.Linq;
using RIASvc.Services;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Practices.Prism.Commands;
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace SystemApp.ViewModels
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class OrgTreeVM : BaseViewModel
    {
        private IOrgUserSvc _svc;
        private IEventAggregator _eventAggregator;
        /// <summary>
        /// Static and assigned from outside this class; loadOrg leaves the tree untouched while it
        /// is null.
        /// </summary>
        public static TreeView _treeView;

        /// <summary>
        /// Every organisation from the last load, ordered by ORG_LEVEL; loadTreeView searches it
        /// for each node's children.
        /// </summary>
        private List<T_ORG> _lstOrg;
        /// <summary>
        /// The organisation from the request, used to pick the node to preselect and whose Remark
        /// names the reply target; MethodSelect replaces it with the chosen one.
        /// </summary>
        private T_ORG _orgUnit;
        /// <summary>
        /// The last request, kept so MethodSelect can tell which reply command name to send.
        /// </summary>
        private CommonSL.CommandEventPara _para;

        [ImportingConstructor]
        public OrgTreeVM(IOrgUserSvc svc)
        {
            _svc = svc;
            _eventAggregator = EventAggregatorRepository.EventAggregator;
            // Only events whose Target is "OrgTreeVM" reach the handler, and it runs on the UI
            // thread because it rebuilds TreeView items; the subscriber reference is kept alive.
            _eventAggregator.GetEvent<CommandEvent>().Subscribe(CommandEventMethod, ThreadOption.UIThread, true, p => p.Target == "OrgTreeVM");
        }

        private void CommandEventMethod(CommandEventPara para)
        {
            _para = para;
            if (para.CommandName == "SelectParentOrg" || para.CommandName == "SelectUserOrg")
            {
                var org = para.Entity as T_ORG;
                // A request without a T_ORG keeps the previously stored organisation as the one to
                // preselect.
                if (org != null)
                {
                    _orgUnit = org;
                }
                loadOrg();
            }
        }

        #region TreeView操作

        private void loadOrg()
        {
            _lstOrg = SysInitSvc.GetSelfAndSonOrg().OrderBy(z => z.ORG_LEVEL).ToList();
            if (null == _lstOrg || _lstOrg.Count == 0)
                return;
            if (null == _treeView)
                return;
            _treeView.Items.Clear();
            // Because the list is ordered by ORG_LEVEL, the first entry has the smallest level;
            // with levels {2,3,3,4} every level-2 organisation becomes a root.
            T_ORG orgTop = _lstOrg.FirstOrDefault();
            if (null != orgTop)
            {
                var orgLevel = orgTop.ORG_LEVEL;
                var lstTopOrg = _lstOrg.Where(z => z.ORG_LEVEL == orgLevel).ToList();

                if (null == lstTopOrg || lstTopOrg.Count == 0)
                    return;
                // Only the roots are passed in; deeper levels are reached by recursion, so an
                // organisation whose parent is not in the list and whose level is not the smallest
                // never appears.
                loadTreeView(_treeView.Items, lstTopOrg);
            }
        }

        private void loadTreeView(ItemCollection items, List<T_ORG> lstLevelOrg)
        {
            foreach (var item in lstLevelOrg)
            {
                var node = new TreeViewItem();
                node.Header = item.ORG_NAME;
                node.DataContext = item;
                items.Add(node);
                if (item.ORG_ID == _orgUnit.ORG_ID)
                {
                    node.IsSelected = true;
                    // Expands every ancestor, so the selected node is in view.
                    for (var up = node.Parent as TreeViewItem; up != null; up = up.Parent as TreeViewItem) up.IsExpanded = true;
                }
                // Children are found by scanning the whole list for PARENT_ORG_ID equal to this
                // node's ORG_ID, and each child is added under this node's Items.
                var lstSonOrg = _lstOrg.Where(z => z.PARENT_ORG_ID == item.ORG_ID).ToList();
                if (null == lstSonOrg || lstSonOrg.Count == 0)
                    continue;

                loadTreeView(node.Items, lstSonOrg);
            }
        }

        private void MethodSelect()
        {
            TreeViewItem item = _treeView.SelectedItem as TreeViewItem;
            // Until a node is chosen there is nothing to answer with.
            if (item == null) return;
            // Read before _orgUnit is replaced, so the reply goes to the target carried by the
            // request organisation and not by the chosen one.
            string replyTarget = _orgUnit.Remark;
            _orgUnit = item.DataContext as T_ORG;

            string commandName = "ReturnSelectOrg";
            // A SelectUserOrg request is answered with ReturnSelectOrgToUser; any other is
            // answered with ReturnSelectOrg.
            if (_para.CommandName == "SelectUserOrg")
                commandName = "ReturnSelectOrgToUser";

            _eventAggregator.GetEvent<CommandEvent>().Publish(new CommandEventPara { CommandName = commandName, Entity = _orgUnit, Target = replyTarget });
        }

        private void MethodCancel()
        {
            _eventAggregator.GetEvent<CommandEvent>().Publish(new CommandEventPara { CommandName = "CloseOrg", Target = _orgUnit.Remark });
        }

        #endregion TreeView操作

        private DelegateCommand _commandSelect = null;

        public DelegateCommand CommandSelect
        {
            get
            {
                // Created on first read, so bindings get the same command instance every time.
                if (this._commandSelect == null)
                {
                    this._commandSelect = new DelegateCommand(this.MethodSelect);
                }
                return this._commandSelect;
            }
        }

        private DelegateCommand _commandCancel = null;

        public DelegateCommand CommandCancel
        {
            get
            {
                if (this._commandCancel == null)
                {
                    this._commandCancel = new DelegateCommand(this.MethodCancel);
                }
                return this._commandCancel;
            }
        }

        private bool _isBusy;

        public bool IsBusy
        {
            get
            { return _isBusy; }
            private set
            {
                // Notifies only on a real change.
                if (value != _isBusy)
                {
                    _isBusy = value;
                    this.RaisePropertyChanged(() => this.IsBusy);
                }
            }
        }
    }
}
