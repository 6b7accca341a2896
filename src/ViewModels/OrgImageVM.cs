/*
 * Lets the user view, replace or clear one of two signature images on an organisation entity
 * (T_ORG): the company image (SIGNATURE) or the designated person's image (SIGNATURE_NOTIFIER). An
 * event-aggregator CommandEvent addressed to "OrgImageVM" sets the state first: the entity, the
 * image type, whether the edit controls show, and the preview. Select opens a JPEG dialog and
 * loads the chosen file into the preview. Delete asks for confirmation and clears the entity's
 * image bytes. Confirm writes the file's bytes to the entity unless a delete came after the last
 * selection, and then always publishes "SelectImageOK" to OrgUserMgrVM. ImageType,
 * FileSelectedPhoto and DeleteState carry the state from one of these steps to the next.
 */
using System;
using System.IO;
using CommonSL;
using SystemLib.IServices;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Commands;
using System.ComponentModel.Composition;
using RIASvc.Services;
using System.Linq.Expressions;
using RIASvc.Web.EntityModel;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Regions;
using System.Windows.Media.Imaging;

namespace SystemApp.ViewModels
{
    /// <summary>
    /// Exported under its concrete type. With NonShared, each import gets its own instance and its
    /// own subscription.
    /// </summary>
    [Export(typeof(OrgImageVM)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class OrgImageVM : BaseViewModel
    {
        IOrgUserSvc _svc = null;
        IEventAggregator _eventAggregator = null;
        /// <summary>
        /// Chooses which of the entity's two image properties Select, Confirm and Delete work on.
        /// Each incoming command sets it again.
        /// </summary>
        private string ImageType = "Company";
        /// <summary>
        /// The file from the last successful selection. Confirm opens it again to read the bytes it
        /// stores.
        /// </summary>
        private FileInfo FileSelectedPhoto = null;
        /// <summary>
        /// Set to 1 by a confirmed delete and back to 0 when a file is selected. Confirm writes
        /// file bytes only while it is 0.
        /// </summary>
        private int DeleteState = 0;     //0表示正常显示或者上传，1表示删除置空

        #region Commands
        private DelegateCommand _commandSelect = null;
        public DelegateCommand CommandSelect
        {
            get
            {
                if (_commandSelect == null)
                {
                    _commandSelect = new DelegateCommand(this.MethodSelect);
                }
                return _commandSelect;
            }
        }

        private DelegateCommand _commandConfirm = null;
        public DelegateCommand CommandConfirm
        {
            get
            {
                if (_commandConfirm == null)
                {
                    _commandConfirm = new DelegateCommand(this.MethodConfirm);
                }
                return _commandConfirm;
            }
        }

        private DelegateCommand _commandDelete = null;
        public DelegateCommand CommandDelete
        {
            get
            {
                if (_commandDelete == null)
                {
                    _commandDelete = new DelegateCommand(this.MethodDelete);
                }
                return _commandDelete;
            }
        }
      
        #endregion
        [ImportingConstructor]
        public OrgImageVM(IOrgUserSvc svc)
        {
            this._svc = svc;
            _eventAggregator = EventAggregatorRepository.EventAggregator;
            // Prism delivers the event on the UI thread and keeps a strong reference to this
            // subscriber. The filter lets through only events whose Target is "OrgImageVM".
            _eventAggregator.GetEvent<CommandEvent>().Subscribe(CommandEventMethod, ThreadOption.UIThread, true, p => p.Target == "OrgImageVM");
            _svc.PropertyChanged += new PropertyChangedEventHandler(svc_PropertyChanged);
        }

        /// <summary>
        /// The "Select" commands discard pending service changes and show the edit controls. The
        /// "View" commands only hide them. Both load the entity and its current image into the
        /// preview. Any other command name is ignored.
        /// </summary>
        private void CommandEventMethod(CommandEventPara para)
        {
            if (para.CommandName == "SelectOrgImageCorp")         //上传单位签章图片
            {
                _svc.RejectChanges();
                ImageOprt = Visibility.Visible;
                CurrentEntity = para.Entity as T_ORG;
                ImageType = "Company";
                ImageView = CurrentEntity.Signature;
            }
            else if (para.CommandName == "ViewOrgImageCorp")      //查看单位签章图片
            {
                ImageOprt = Visibility.Collapsed;
                CurrentEntity = para.Entity as T_ORG;
                ImageType = "Company";
                ImageView = CurrentEntity.Signature;
            }
            else if (para.CommandName == "SelectOrgImagePerson")       //上传指定个人签章图片
            {
                _svc.RejectChanges();
                ImageOprt = Visibility.Visible;
                CurrentEntity = para.Entity as T_ORG;
                ImageType = "Person";
                ImageView = CurrentEntity.Signature_Notifier;
            }
            else if (para.CommandName == "ViewOrgImagePerson")         //查看指定个人签章图片
            {
                ImageOprt = Visibility.Collapsed;
                CurrentEntity = para.Entity as T_ORG;
                ImageType = "Person";
                ImageView = CurrentEntity.Signature_Notifier;
            }
        }

        /// <summary>
        /// HasChanges needs no action here. IsBusy is copied from the service for binding.
        /// </summary>
        private void svc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "HasChanges":
                    break;
                case "IsBusy":
                    IsBusy = _svc.IsBusy;
                    break;
            }
        }

        //选择图片
        private void MethodSelect()
        {
            // The company and person branches differ only in the dialog's filter label. The image
            // bytes are stored later by Confirm, according to ImageType.
            if (ImageType == "Company")     //单位签章
            {
                try
                {
                    OpenFileDialog dlg = new OpenFileDialog();
                    // Single selection, so the loop below sees at most one file. It stops at the
                    // first file anyway.
                    dlg.Multiselect = false;
                    dlg.Filter = "单位签章 (*.jpg,*.jpeg)|*.jpg;*.jpeg";
                    if (dlg.ShowDialog() == true)
                    {
                        // Get information about the selected file.
                        foreach (FileInfo fileInfo in dlg.Files)
                        {
                            FileSelectedPhoto = fileInfo;
                            FullNameSelectedPhoto = fileInfo.Name;
                            // Pending service changes are discarded when a new file is chosen,
                            // before anything is written to the entity.
                            _svc.RejectChanges();
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("操作出错:" + ex.Message);
                }
                // If the dialog is cancelled after an earlier selection, the earlier file is read
                // again into the preview.
                if (FileSelectedPhoto != null)
                {
                    using (Stream s = FileSelectedPhoto.OpenRead())
                    {
                        long length = s.Length - s.Position;
                        // The read is capped at 2097152 bytes. For example, a 3,000,000-byte file
                        // gives a 2,097,152-byte buffer, and a 150,000-byte file gives a
                        // 150,000-byte buffer.
                        int size = (length >= 2097152) ? 2097152 : (int)length;
                        byte[] bytes = new byte[size];
                        s.Read(bytes, 0, size);
                        // Reloads the bitmap object that ImageView already holds, so no change
                        // notification is raised for ImageView itself.
                        ImageView.SetSource(new MemoryStream(bytes));
                    }
                }
            }
            else if (ImageType == "Person")    //指定个人签章
            {
                // Same steps as the company branch, for the designated person's image.
                try
                {
                    OpenFileDialog dlg = new OpenFileDialog();
                    dlg.Multiselect = false;
                    dlg.Filter = "单位指定个人签章 (*.jpg,*.jpeg)|*.jpg;*.jpeg";
                    if (dlg.ShowDialog() == true)
                    {
                        // Get information about the selected file.
                        foreach (FileInfo fileInfo in dlg.Files)
                        {
                            FileSelectedPhoto = fileInfo;
                            FullNameSelectedPhoto = fileInfo.Name;
                            _svc.RejectChanges();
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("操作出错:" + ex.Message);
                }
                if (FileSelectedPhoto != null)
                {
                    using (Stream s = FileSelectedPhoto.OpenRead())
                    {
                        long length = s.Length - s.Position;
                        int size = (length >= 2097152) ? 2097152 : (int)length;
                        byte[] bytes = new byte[size];
                        s.Read(bytes, 0, size);
                        ImageView.SetSource(new MemoryStream(bytes));
                    }
                }
            }
            // Choosing a file cancels any earlier clear and enables Confirm; with no file ever
            // chosen there is nothing to confirm.
            if (FileSelectedPhoto != null) { DeleteState = 0; IsConfirmEnable = true; }
        }

        //图片保存
        private void MethodConfirm()
        {
            // Reads the file again from disk with the same 2097152-byte cap, instead of taking the
            // bytes from the preview. After a confirmed delete (DeleteState 1), the entity keeps
            // the value that was cleared.
            if (ImageType == "Company")      //单位签章
            {
                if (ImageView != null && DeleteState == 0)
                {
                    using (Stream s = FileSelectedPhoto.OpenRead())
                    {
                        long length = s.Length - s.Position;
                        int size = (length >= 2097152) ? 2097152 : (int)length;
                        byte[] bytes = new byte[size];
                        s.Read(bytes, 0, size);
                        CurrentEntity.SIGNATURE = bytes;
                        // Reloads the preview from the entity, so the preview matches what was
                        // stored.
                        ImageView = CurrentEntity.Signature;
                    }
                }
            }
            else if (ImageType == "Person")     //指定个人签章图片
            {
                if (ImageView != null && DeleteState == 0)
                {
                    using (Stream s = FileSelectedPhoto.OpenRead())
                    {
                        long length = s.Length - s.Position;
                        int size = (length >= 2097152) ? 2097152 : (int)length;
                        byte[] bytes = new byte[size];
                        s.Read(bytes, 0, size);
                        CurrentEntity.SIGNATURE_NOTIFIER = bytes;
                        ImageView = CurrentEntity.Signature_Notifier;
                    }
                }
            }
            // Published in every case, including when nothing was written, so OrgUserMgrVM always
            // gets the entity back after Confirm.
            _eventAggregator.GetEvent<CommandEvent>().Publish(new CommandEventPara() { CommandName = "SelectImageOK", Entity = CurrentEntity, Target = "OrgUserMgrVM" });
        }

        //图片删除置空
        private void MethodDelete()
        {
            // The state is set only when the delete is confirmed, so a declined or no-op delete
            // leaves a chosen file to be written by Confirm.
            if (ImageType == "Company")     //单位签章
            {
                // Returns without a prompt when there is no stored image to clear.
                if (CurrentEntity.SIGNATURE == null) return;
                if (MessageBox.Show("确定要删除该项？", "删除确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    DeleteState = 1;
                    CurrentEntity.SIGNATURE = null;
                    ImageView = CurrentEntity.Signature;
                    // Enables Confirm so the cleared image can be sent back through the
                    // SelectImageOK event.
                    IsConfirmEnable = true;
                }
            }
            else if (ImageType == "Person")   //指定个人签章
            {
                if (CurrentEntity.SIGNATURE_NOTIFIER == null) return;
                if (MessageBox.Show("确定要删除该项？", "删除确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    DeleteState = 1;
                    CurrentEntity.SIGNATURE_NOTIFIER = null;
                    ImageView = CurrentEntity.Signature_Notifier;
                    IsConfirmEnable = true;
                }
            }
        }

        private T_ORG _currentEntity;
        public T_ORG CurrentEntity
        {
            get
            {
                return _currentEntity;
            }
            set
            {
                // Compared by reference, so setting the same entity again raises no change.
                if (!object.ReferenceEquals(_currentEntity, value))
                {
                    _currentEntity = value;
                    RaisePropertyChanged(() => this.CurrentEntity);
                }
            }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            private set
            {
                if (value != _isBusy)
                {
                    _isBusy = value;
                    RaisePropertyChanged(() => this.IsBusy);
                }
            }
        }

        private string _FullNameSelectedPhoto;
        /// <summary>
        /// Holds FileInfo.Name, which is the file name without its directory. The setter compares
        /// references, so an equal string held in a different instance still raises a change.
        /// </summary>
        public string FullNameSelectedPhoto
        {
            get
            {
                return _FullNameSelectedPhoto;
            }
            set
            {
                if (!object.ReferenceEquals(_FullNameSelectedPhoto, value))
                {
                    _FullNameSelectedPhoto = value;
                    RaisePropertyChanged(() => this.FullNameSelectedPhoto);
                }
            }
        }

        private bool _isConfirmEnable = false;
        /// <summary>
        /// Starts as false. A file selection or a confirmed delete turns it on.
        /// </summary>
        public bool IsConfirmEnable
        {
            get { return _isConfirmEnable; }
            private set
            {
                if (value != _isConfirmEnable)
                {
                    _isConfirmEnable = value;
                    RaisePropertyChanged(() => this.IsConfirmEnable);
                }
            }
        }

        private BitmapImage _imageView;
        public BitmapImage ImageView
        {
            private set
            {
                // Compared by reference. Setting the same bitmap object again raises nothing,
                // which is why the in-place SetSource calls do not notify.
                if (value != _imageView)
                {
                    _imageView = value;
                    RaisePropertyChanged(() => this.ImageView);
                }
            }
            get { return _imageView; }
        }

        /// <summary>
        /// Starts as Collapsed. The "Select" commands show the edit controls and the "View"
        /// commands hide them.
        /// </summary>
        private Visibility _imageOprt = Visibility.Collapsed;
        public Visibility ImageOprt
        {
            private set
            {
                if (value != _imageOprt)
                {
                    _imageOprt = value;
                    RaisePropertyChanged(() => this.ImageOprt);
                }
            }
            get { return _imageOprt; }
        }
    }
}
