/*
 * Code-behind for a WPF page whose list rows carry a User as their DataContext, with one link to
 * delete that user and one to edit it. Each handler gets the dialog and snackbar services from the
 * service locator and shows a dialog. If the primary button is chosen, it calls UserManager to
 * persist the change and reports success or the exception message in a snackbar. Editing binds a
 * shared panel resource straight to the User, so the object changes as the user types and is put
 * back on cancel.
 */
using CommonServiceLocator;
using OpcUaGateway.Entity;
using OpcUaGateway.Manager;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui;
using Wpf.Ui.Controls;
using Wpf.Ui.Extensions;

namespace OpcUaGateway.Pages
{
    /// <summary>
    /// UserManagerPage.xaml 的交互逻辑
    /// </summary>
    public partial class UserManagerPage : Page
    {
        public UserManagerPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Deletes the clicked row's user after confirmation; admin accounts are refused before any
        /// dialog opens.
        /// </summary>
        private async void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is HyperlinkButton button)
            {
                User user = button.DataContext as User;
                SnackbarService _snackbarService = ServiceLocator.Current.GetInstance<SnackbarService>();
                // Admin users get an info snackbar and the handler returns without asking or
                // deleting.
                if (user.IsAdmin)
                {
                    _snackbarService.Show("OPCUa Gateway", "管理员账户不可修改数据！", ControlAppearance.Info, TimeSpan.FromSeconds(3));
                    return;
                }
                var result = await ServiceLocator.Current.GetInstance<ContentDialogService>().ShowSimpleDialogAsync(
                       new SimpleContentDialogCreateOptions()
                       {
                           Title = "删除用户",
                           Content = Resources["_Delete"],
                           PrimaryButtonText = "删除",
                           CloseButtonText = "取消",
                       }
                    );
                // Only the primary "删除" button proceeds; closing or cancelling changes nothing.
                if (result == ContentDialogResult.Primary)
                {
                    //执行删除操作
                    try
                    {
                        UserManager UserManager = new UserManager();
                        // Delete runs before the view model list is touched, so if it throws, the
                        // user stays in UserList and only the error snackbar appears.
                        UserManager.Delete(user);
                        ServiceLocator.Current.GetInstance<ViewModel.UserManageViewModel>().UserList.Remove(user);
                        _snackbarService.Show("OPCUa Gateway", "删除用户成功", ControlAppearance.Success, TimeSpan.FromSeconds(3));
                    }
                    catch (Exception ex)
                    {
                        _snackbarService.Show("删除用户失败", $"{ex.Message}", ControlAppearance.Danger, TimeSpan.FromSeconds(5));
                    }
                }
                user = null;
                _snackbarService = null;
            }
        }

        /// <summary>
        /// Edits the clicked row's user in place through the shared "_UserEdit" panel.
        /// </summary>
        private async void HyperlinkButton_Click_1(object sender, RoutedEventArgs e)
        {
            if (sender is HyperlinkButton button)
            {
                User user = button.DataContext as User;
                // The original values are saved first because the panel is bound to this same
                // User, so typing in the dialog changes the object at once.
                string name = user.Name;
                string password = user.Password;
                string mark = user.Mark;
                bool isonlyread = user.IsOnlyRead;
                ContentDialogService contentDialogService = ServiceLocator.Current.GetInstance<ContentDialogService>();
                // One panel resource is reused for every edit; pointing its DataContext at the
                // current user is what ties the fields to this row.
                StackPanel UserEdit = (StackPanel)Resources["_UserEdit"];
                UserEdit.DataContext = user;
                SnackbarService _snackbarService = ServiceLocator.Current.GetInstance<SnackbarService>();
                var result = await contentDialogService.ShowSimpleDialogAsync(
                    new SimpleContentDialogCreateOptions()
                    {
                        Title = "编辑用户",
                        Content = UserEdit,
                        PrimaryButtonText = "确定",
                        CloseButtonText = "取消"
                    }
                );

                if (result == ContentDialogResult.Primary)
                {
                    //执行保存操作
                    try
                    {
                        UserManager UserManager = new UserManager();
                        // Update receives the object that already holds the edited values.
                        UserManager.Update(user);
                        _snackbarService.Show("OPCUa Gateway", "更改用户信息成功", ControlAppearance.Success, TimeSpan.FromSeconds(3));
                    }
                    catch (Exception ex)
                    {
                        _snackbarService.Show("更改用户信息失败", $"{ex.Message}", ControlAppearance.Danger, TimeSpan.FromSeconds(5));
                    }
                }
                else
                {
                    // On any result other than primary, the saved values are written back so the
                    // list shows the user as it was before the dialog.
                    user.Name = name;
                    user.Password = password;
                    user.Mark = mark;
                    user.IsOnlyRead = isonlyread;
                }

                user = null;
                name = null;
                password = null;
                mark = null;
                _snackbarService = null;
            }
        }
    }
}
