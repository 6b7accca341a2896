/*
 * Drives the image dialog that the organisation screen opens for its two pictures: the seal
 * through CommandImageCorp and the signature through CommandImagePerson. Open runs one of those
 * commands and returns the dialog's view model from the popup. Choose writes bytes to a temp file
 * and hands it over through OpenFileDialog.Chosen, so CommandSelect reads that file. The tests
 * follow the bytes from selection, to the org entity on confirm, to the server on save.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RIASvc.Web.EntityModel;
using SystemApp.ViewModels;
using SystemApp.Views;
using Xunit;
using static SystemApp.Tests.TestShell;

namespace SystemApp.Tests
{
    public class OrgImageTests
    {
        /// <summary>A JPEG of that size in pixels: its frame header, then zeros up to length bytes.</summary>
        private static byte[] Jpeg(int width, int height, int length)
        {
            var bytes = new byte[length];
            // Height and width are written high byte first, so 120 goes in as 0 then 120; every
            // byte after these stays zero up to length.
            new byte[] { 0xFF, 0xD8, 0xFF, 0xC0, 0, 17, 8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 3 }.CopyTo(bytes, 0);
            return bytes;
        }

        private static OrgImageVM Open(OrgUserMgrVM vm, Microsoft.Practices.Prism.Commands.DelegateCommand command)
        {
            command.Execute();
            // OpWindow is the popup, and the dialog's view is its Content.
            Assert.True(vm.OpWindow.IsOpen);
            return (OrgImageVM)((OrgImage)vm.OpWindow.Content).DataContext;
        }

        private static void Choose(byte[] bytes)
        {
            // The name is fixed, so each call overwrites the same file, and the dialog reports
            // "seal.jpg" as the chosen name.
            var file = Path.Combine(Path.GetTempPath(), "seal.jpg");
            File.WriteAllBytes(file, bytes);
            OpenFileDialog.Chosen = new FileInfo(file);
        }

        [Fact]
        public void ACompanySealIsChosenConfirmedSavedAndShown()
        {
            var vm = (OrgUserMgrVM)Start().Show<OrgUserMgr>().DataContext;
            var org = vm.OrgCurrent;
            var seal = Jpeg(120, 80, 1000);
            vm.CommandModifyOrg.Execute();
            // With no seal stored, the button reads "上传图片". Once a seal is saved it reads "查看大图",
            // and the dialog collapses its editing controls.
            Assert.Equal("上传图片", vm.ImageOprt);

            var image = Open(vm, vm.CommandImageCorp);
            Assert.Equal(Visibility.Visible, image.ImageOprt);
            Choose(seal);
            image.CommandSelect.Execute();
            Assert.Equal("seal.jpg", image.FullNameSelectedPhoto);
            Assert.Equal(120, image.ImageView.PixelWidth);
            Assert.True(image.IsConfirmEnable);
            // Confirm closes the popup and puts the bytes on org.SIGNATURE, before any save.
            image.CommandConfirm.Execute();
            Assert.False(vm.OpWindow.IsOpen);
            Assert.Equal(seal, org.SIGNATURE);

            vm.CommandSaveOrg.Execute();
            Assert.Equal(seal, ServerRows<T_ORG>().Single(o => o.ORG_ID == org.ORG_ID).SIGNATURE);
            Assert.Equal("查看大图", vm.ImageOprt);

            image = Open(vm, vm.CommandImageCorp);
            Assert.Equal(Visibility.Collapsed, image.ImageOprt);
            Assert.Equal(80, image.ImageView.PixelHeight);
        }

        [Fact]
        public void ACancelledFileChoiceLeavesNothingToConfirm()
        {
            var vm = (OrgUserMgrVM)Start().Show<OrgUserMgr>().DataContext;
            vm.CommandModifyOrg.Execute();
            var image = Open(vm, vm.CommandImageCorp);
            // With Chosen null, Select gets no file, and Confirm stays disabled.
            OpenFileDialog.Chosen = null;

            image.CommandSelect.Execute();

            Assert.False(image.IsConfirmEnable);
        }

        [Fact]
        public void ASignatureIsCutAtTwoMegabytesAndCanBeCleared()
        {
            var vm = (OrgUserMgrVM)Start().Show<OrgUserMgr>().DataContext;
            var org = vm.OrgCurrent;
            // 3 × 1024 × 1024 = 3,145,728 bytes; the server copy keeps only the first 2,097,152,
            // which is 2 × 1024 × 1024.
            var signature = Jpeg(60, 40, 3 * 1024 * 1024);
            vm.CommandModifyOrg.Execute();
            var image = Open(vm, vm.CommandImagePerson);
            Choose(signature);
            image.CommandSelect.Execute();
            image.CommandConfirm.Execute();
            vm.CommandSaveOrg.Execute();
            Assert.Equal(signature.Take(2097152), ServerRows<T_ORG>().Single(o => o.ORG_ID == org.ORG_ID).SIGNATURE_NOTIFIER);

            vm.CommandModifyOrg.Execute();
            image = Open(vm, vm.CommandImagePerson);
            // Delete empties the preview to width 0; confirming and saving then stores null.
            image.CommandDelete.Execute();
            Assert.Equal(0, image.ImageView.PixelWidth);
            image.CommandConfirm.Execute();
            vm.CommandSaveOrg.Execute();
            Assert.Null(ServerRows<T_ORG>().Single(o => o.ORG_ID == org.ORG_ID).SIGNATURE_NOTIFIER);
        }
    }
}
