/*
 * Loads the users from UserManager into UserList when the view model is built. It provides a
 * command that opens a dialog to enter a new user, requires a non-empty name and password, stores
 * the user through UserManager and appends it to UserList. Each result is reported in a snackbar.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Command;
using OpcUaGateway.Entity;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using Wpf.Ui;
using Wpf.Ui.Extensions;
using Wpf.Ui.Controls;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using OpcUaGateway.Manager;

namespace OpcUaGateway.ViewModel
{
    public class UserManageViewModel: ViewModelBase
    {
        UserManager userManager = null;
        private ObservableCollection<User> userList = null;

        private SnackbarService SnackbarService = null;

        public UserManageViewModel()
        {
            SnackbarService = ServiceLocator.Current.GetInstance<Wpf.Ui.SnackbarService>();
            userManager = new UserManager();
            IList<User> users = userManager.GetUsers();
            // If GetUsers returns null, UserList stays null, and a later Add in
            // ShowUserDialogCommand throws inside its try block and is shown as an error.
            if(users != null)
            {
                UserList = new ObservableCollection<User>();
                foreach(var user in users)
                {
                    UserList.Add(user);
                }

            }
        }

        public ObservableCollection<User> UserList
        {
            get { return userList; }
            set
            {
                SetProperty(ref userList, value);
            }
        }

        public ICommand DeleteUserCommand
        {
            get
            {
                return new AnotherCommandImplementation(
                    (obj) =>
                    {

                    });
            }
        }

        public ICommand ModifyUserCommand
        {
            get
            {
                return new AnotherCommandImplementation(
                    (obj) =>
                    {
                        
                    });
            }
        }


        /// <summary>
        /// The command parameter must be a StackPanel. A new User becomes its DataContext so that
        /// the panel's bindings edit that user, and the same panel is shown as the dialog content.
        /// </summary>
        public ICommand ShowUserDialogCommand
        {
            get
            {
                return new AnotherCommandImplementation(
                    async (obj) =>
                    {

                        var stackPanel = obj as StackPanel;
                        User user = new User();
                        user.Name = string.Empty;
                        user.Password = string.Empty;
                        // Created is set when the dialog opens, not when it is confirmed.
                        user.Created = DateTime.Now;
                        stackPanel.DataContext = user;
                        var result = await ServiceLocator.Current.GetInstance<Wpf.Ui.ContentDialogService>().ShowSimpleDialogAsync(
                            new SimpleContentDialogCreateOptions()
                            {
                                Title = Language.Strings.UserManageViewModel_1,
                                Content = obj,
                                PrimaryButtonText = Language.Strings.Common_Ok,
                                CloseButtonText = Language.Strings.Common_Cancel
                            }
                        );

                        // Any result other than the primary button ends the command without
                        // saving.
                        if (result == ContentDialogResult.Primary)
                        {
                            // The check runs after the dialog has closed, so a failed check throws
                            // away what was entered.
                            if (string.IsNullOrEmpty(user.Password)||string.IsNullOrEmpty(user.Name))
                            {
                                SnackbarService.Show(Language.Strings.Common_Error, Language.Strings.UserManageViewModel_3, Wpf.Ui.Controls.ControlAppearance.Danger, TimeSpan.FromSeconds(5));
                                return;
                            }
                            try
                            {
                                int newId;
                                // A new UserManager is created for the add instead of using the
                                // field.
                                UserManager userManager = new UserManager();
                                userManager.Add(user,out newId);
                                // The id from Add is set before the user is added to the list, so
                                // the row that appears carries it.
                                user.Id = newId;
                                UserList.Add(user);
                                SnackbarService.Show(Language.Strings.Common_Success, Language.Strings.UserManageViewModel_5, Wpf.Ui.Controls.ControlAppearance.Success, TimeSpan.FromSeconds(3));
                            }
                            catch (Exception ex)
                            {
                                // Any exception from Add or the list update is shown with its
                                // message, and the user is not added.
                                SnackbarService.Show(Language.Strings.Common_Error, ex.Message, Wpf.Ui.Controls.ControlAppearance.Danger, TimeSpan.FromSeconds(5));
                                return;
                            }

                        }
                    });
            }
        }
    }
}
