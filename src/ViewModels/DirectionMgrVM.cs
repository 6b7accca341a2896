/*
 * Backs a screen for listing, adding, editing and deleting T_DIRECTION records through an injected
 * IDirectionSvc, whose asynchronous calls report back through events the constructor subscribes
 * to. Loaded starts the fetch, and its completion replaces LstDirection, sorted by DIRECTION, and
 * selects the first item. The commands edit CurrentEntity and call SaveChangesAsync, and
 * svc_SaveChangesComplete then updates the list, writes an operation log entry and relocks the
 * form. IsReadOnlyID, IsReadOnly and Opacity are always set together as one form state: locked
 * (true, true, "0.1"), new (false, false, "1") or modify (true, false, "1"). The part is exported
 * as shared, so one instance per container serves every view that imports it, and UnLoaded resets
 * it for the next one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Commands;

using CommonSL;
using RIASvc.Web.EntityModel;
using RIASvc.Services;
using System.ComponentModel;
using SystemLib.IServices;

namespace SystemApp.ViewModels
{
    [Export(typeof(DirectionMgrVM))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DirectionMgrVM : BaseViewModel
    {
        #region Variable

        /// <summary>
        /// Holds the pending changes; its completion and property-change events feed the list, the
        /// busy flag and the Save command.
        /// </summary>
        private IDirectionSvc _svc;

        private SequenceSvc _sequenceSvc;

        #endregion


        #region Constructor

        /// <summary>
        /// Subscribing in the constructor means a shared instance listens only once, however many
        /// views import it.
        /// </summary>
        [ImportingConstructor]
        public DirectionMgrVM(IDirectionSvc svc)
        {
            _svc = svc;
            _svc.GetDirectionByComplete += svc_GetDirectionByComplete;
            _svc.SaveChangesComplete += svc_SaveChangesComplete;

            _svc.PropertyChanged += new PropertyChangedEventHandler(svc_PropertyChanged);

        }

        private void svc_GetDirectionByComplete(object sender, EntityResultsArgs<T_DIRECTION> e)
        {
            if (!e.HasError)
            {
                // Sorts ascending by DIRECTION, so records B, A load as A, B and the setter then
                // selects A. On error the current list is left unchanged.
                this.LstDirection = new ObservableCollection<T_DIRECTION>(from g in e.Results orderby g.DIRECTION select g);
            }
        }

        /// <summary>
        /// Of added and modified, only the first non-empty kind is handled; removed is handled as
        /// well. Within a kind only the first entity is logged. A successful add or modify locks
        /// the form.
        /// </summary>
        private void svc_SaveChangesComplete(object sender, SubmitOperationEventArgs e)
        {
            if (e.HasError)
            {
                MessageBox.Show(e.Error.Message, "保存出错", MessageBoxButton.OK);
            }
            else if (e.SubmitOp.ChangeSet.AddedEntities.Count > 0)
            {
                T_DIRECTION entity = e.SubmitOp.ChangeSet.AddedEntities[0] as T_DIRECTION;
                // The Contains check keeps a re-raised completion from adding the same entity
                // twice; the list is gone once the screen is left.
                if (entity != null && this.LstDirection != null && !this.LstDirection.Contains(entity))
                {
                    this.LstDirection.Add(entity);
                    this.CurrentEntity = entity;
                }
                // The entry is logged whether or not the list was updated, so an add is still
                // recorded after the screen has been left.
                if (entity != null) _svc.AddOprtLog("新增方向值", "新增的方向内容为：" + entity.ToString());

                IsReadOnlyID = true;
                IsReadOnly = true;
                Opacity = "0.1";
            }
            else if (e.SubmitOp.ChangeSet.ModifiedEntities.Count > 0)
            {
                T_DIRECTION entity = e.SubmitOp.ChangeSet.ModifiedEntities[0] as T_DIRECTION;
                if (entity != null) _svc.AddOprtLog("更新方向值", "更新的方向内容为：" + entity.ToString());

                IsReadOnlyID = true;
                IsReadOnly = true;
                Opacity = "0.1";
                // After a modify the form is locked with nothing selected until the user picks a
                // row again.
                this.CurrentEntity = null;
            }
            // This is checked outside the add/modify chain, so a change set holding both an
            // addition and a removal handles both.
            if (!e.HasError && e.SubmitOp.ChangeSet.RemovedEntities.Count > 0)
            {
                T_DIRECTION entity = e.SubmitOp.ChangeSet.RemovedEntities[0] as T_DIRECTION;
                // Removal is guarded because the list may already have been replaced or cleared by
                // a reload, or dropped when the screen was left.
                if (entity != null && this.LstDirection != null && this.LstDirection.Contains(entity))
                {
                    this.LstDirection.Remove(entity);
                }
                if (entity != null) _svc.AddOprtLog("删除方向值", "删除的方向内容为：" + entity.ToString());
            }
        }

        private void svc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "HasChanges":
                    // Lets the Save button re-query whether it can run as pending edits appear or
                    // disappear.
                    this.CommandSave.RaiseCanExecuteChanged();
                    break;
                case "IsBusy":
                    // Mirrors the service's busy flag for binding; the private setter skips the
                    // notification when the value is unchanged.
                    this.IsBusy = _svc.IsBusy;
                    break;
            }
        }

        #endregion


        #region Commands

        DelegateCommand _commandNew = null;
        public DelegateCommand CommandNew
        {
            get
            {
                if (_commandNew == null)
                {
                    // Created on first read and then reused, so every binding gets the same
                    // command instance.
                    _commandNew = new DelegateCommand(MethodNew);
                }
                return _commandNew;
            }
        }

        private void MethodNew()
        {
            // Earlier unsaved edits are discarded first so the new entity starts a clean change
            // set; the key field is unlocked only in this mode.
            _svc.RejectChanges();
            this.CurrentEntity = _svc.CreateDirection();
            IsReadOnlyID = false;
            IsReadOnly = false;
            Opacity = "1";
        }

        DelegateCommand _commandModify = null;
        public DelegateCommand CommandModify
        {
            get
            {
                if (_commandModify == null)
                {
                    _commandModify = new DelegateCommand(MethodModify);
                }
                return _commandModify;
            }
        }

        private void MethodModify()
        {
            if (this.CurrentEntity == null)
            {
                MessageBox.Show("请选择要修改的项！");
                return;
            }
            // Discards earlier unsaved edits; the key stays locked, so only the other fields can
            // change.
            _svc.RejectChanges();
            IsReadOnlyID = true;
            IsReadOnly = false;
            Opacity = "1";
        }

        DelegateCommand _commandDelete = null;
        public DelegateCommand CommandDelete
        {
            get
            {
                if (_commandDelete == null)
                {
                    _commandDelete = new DelegateCommand(MethodDelete);
                }
                return _commandDelete;
            }
        }

        private void MethodDelete()
        {
            if (this.CurrentEntity == null)
            {
                MessageBox.Show("请选择要删除的项！");
            }
            else
            {
                if (MessageBox.Show("确定要删除该项？", "删除确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // The deletion is submitted at once; the list changes only when
                    // svc_SaveChangesComplete reports the removal.
                    _svc.DeleteDirection(CurrentEntity);
                    _svc.SaveChangesAsync();
                }
            }
        }

        DelegateCommand _commandSave = null;
        public DelegateCommand CommandSave
        {
            get
            {
                if (_commandSave == null)
                {
                    _commandSave = new DelegateCommand(MethodSave);
                }
                return _commandSave;
            }
        }

        private void MethodSave()
        {
            // With nothing pending, the form is only relocked and the selection is kept.
            if (_svc.HasChanges == false)
            {
                MessageBox.Show("没有需要保存的修改!");
                IsReadOnlyID = true;
                IsReadOnly = true;
                Opacity = "0.1";
            }
            else
            {
                // Stamped just before the submit, so the new time goes out with the same change
                // set.
                CurrentEntity.UPDATE_TIME = DateTime.Now;
                // The submit is asynchronous. The form is locked and the selection cleared only
                // when the result arrives, so a refused save stays open for correction.
                _svc.SaveChangesAsync();
            }
        }

        DelegateCommand _commandCancel = null;
        public DelegateCommand CommandCancel
        {
            get
            {
                if (_commandCancel == null)
                {
                    _commandCancel = new DelegateCommand(MethodCancel);
                }
                return _commandCancel;
            }
        }

        private void MethodCancel()
        {
            // Rolls back the unsaved changes and returns to the locked state with nothing
            // selected.
            _svc.RejectChanges();
            IsReadOnly = true;
            IsReadOnlyID = true;
            Opacity = "0.1";
            this.CurrentEntity = null;
        }
        #endregion

        #region Properties

        private ObservableCollection<T_DIRECTION> _lstDirection;
        public ObservableCollection<T_DIRECTION> LstDirection
        {
            get
            {
                return _lstDirection;
            }
            set
            {
                // A reference check: assigning the same collection again does nothing, while a new
                // collection with equal contents still replaces it.
                if (!ReferenceEquals(_lstDirection, value))
                {
                    _lstDirection = value;
                    // A non-empty list selects its first item, so [A, B] selects A; a null or
                    // empty list leaves CurrentEntity as it was. The selection's notification
                    // fires before the list's own.
                    if (LstDirection != null && LstDirection.Count() >= 1)
                    {
                        IEnumerator<T_DIRECTION> enumerator = LstDirection.GetEnumerator();
                        enumerator.MoveNext();
                        CurrentEntity = enumerator.Current;
                    }
                    this.RaisePropertyChanged(() => this.LstDirection);
                }
            }
        }


        private T_DIRECTION _currentEntity;
        public T_DIRECTION CurrentEntity
        {
            get
            {
                return _currentEntity;
            }
            set
            {
                // Uses reference equality, so setting the same entity again raises no
                // notification.
                if (!ReferenceEquals(_currentEntity, value))
                {
                    _currentEntity = value;
                    this.RaisePropertyChanged(() => this.CurrentEntity);
                }
            }
        }


        private bool _isBusy = false;
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            private set
            {
                if (value != _isBusy)
                {
                    _isBusy = value;
                    this.RaisePropertyChanged(() => this.IsBusy);
                }
            }
        }

        /// <summary>
        /// False only in new mode, so a saved record's key cannot be edited.
        /// </summary>
        private bool _isReadOnlyID = true;
        public bool IsReadOnlyID
        {
            get
            {
                return _isReadOnlyID;
            }
            private set
            {
                if (value != _isReadOnlyID)
                {
                    _isReadOnlyID = value;
                    this.RaisePropertyChanged(() => this.IsReadOnlyID);
                }
            }
        }

        /// <summary>
        /// Held as a string that follows the lock state: "0.1" when locked, "1" while editing.
        /// </summary>
        private string _opacity = "0.1";
        public string Opacity
        {
            get
            {
                return _opacity;
            }
            private set
            {
                if (value != _opacity)
                {
                    _opacity = value;
                    this.RaisePropertyChanged(() => this.Opacity);
                }
            }
        }

        private bool _isReadOnly = true;
        public bool IsReadOnly
        {
            get
            {
                return _isReadOnly;
            }
            private set
            {
                if (value != _isReadOnly)
                {
                    _isReadOnly = value;
                    this.RaisePropertyChanged(() => this.IsReadOnly);
                }
            }
        }

        #endregion

        #region 操作代码

        /// <summary>
        /// 查看权限控制
        /// </summary>
        public string OprtCode_DirectionQuery
        {
            get
            {
                return OprtCode.SystemMgr.DirectionQuery;
            }
        }

        /// <summary>
        /// 管理权限控制
        /// </summary>
        public string OprtCode_DirectionMgr
        {
            get
            {
                return OprtCode.SystemMgr.DirectionMgr;
            }
        }

        #endregion
        public void Loaded()
        {
            // Only starts the fetch; the list arrives later in svc_GetDirectionByComplete.
            this._svc.GetDirectionByAsync();
        }

        public void UnLoaded()
        {
            // Clearing through the setter notifies the view, but CurrentEntity keeps its value
            // because a null list selects nothing.
            if (this.LstDirection != null)
                this.LstDirection = null;
            // Relocking here means the shared instance gives the next view a locked form.
            this.IsReadOnly = true;
            this.IsReadOnlyID = true;
            this.Opacity = "0.1";
        }
    }
}
