/*
 * ViewModelBase gives WPF bindings change notification through SetProperty, which stores a value
 * and raises PropertyChanged only when the value really changes. ViewModelLocator points
 * CommonServiceLocator at SimpleIoc, registers the view models, services and logger, and provides
 * properties that resolve them. SimpleIoc returns the same default instance for a type each time,
 * so the view models that look each other up through ServiceLocator get the same objects the views
 * are bound to.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Wpf.Ui;

namespace OpcUaGateway.ViewModel
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Example: with member 5, a value of 5 returns false and raises no event, while 6 stores
        /// 6, raises PropertyChanged for the calling property and returns true. CallerMemberName
        /// supplies the property name when this is called from a setter.
        /// </summary>
        protected virtual bool SetProperty<T>(ref T member, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(member, value))
            {
                return false;
            }
            member = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers the null-conditional call raises nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class ViewModelLocator
    {
        public ViewModelLocator()
        {


            // The provider has to be set before any GetInstance call through ServiceLocator,
            // including the ones in the view model constructors.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<ServerViewModel>();
            SimpleIoc.Default.Register<ContentDialogService>();
            // The view models cast or resolve Wpf.Ui.SnackbarService by its concrete type, so it
            // must stay registered under that type.
            SimpleIoc.Default.Register<Wpf.Ui.SnackbarService>();

            SimpleIoc.Default.Register<UserManageViewModel>();
            SimpleIoc.Default.Register<CertificateViewModel>();
            SimpleIoc.Default.Register<NodeManageViewModel>();
            SimpleIoc.Default.Register<ConfigViewModel>();
            SimpleIoc.Default.Register<OpcUaGateway.Common.Logger>();
            SimpleIoc.Default.Register<AboutViewModel>();

            SimpleIoc.Default.Register<ActiveViewModel>();
            SimpleIoc.Default.Register<ModbusConfigurationViewModel>();
        }

        /// <summary>
        /// Each access resolves through ServiceLocator and, because SimpleIoc keeps one instance
        /// per type, returns the same view model each time.
        /// </summary>
        public MainViewModel MainViewModel => ServiceLocator.Current.GetInstance<MainViewModel>();

        public ServerViewModel ServerViewModel => ServiceLocator.Current.GetInstance<ServerViewModel>();

        public ContentDialogService ContentDialogService => ServiceLocator.Current.GetInstance<ContentDialogService>();

        public UserManageViewModel UserManageViewModel => ServiceLocator.Current.GetInstance<UserManageViewModel>();

        public ActiveViewModel ActiveViewModel => ServiceLocator.Current.GetInstance<ActiveViewModel>();

        public AboutViewModel AboutViewModel => ServiceLocator.Current.GetInstance<AboutViewModel>();

        public CertificateViewModel CertificateViewModel => ServiceLocator.Current.GetInstance<CertificateViewModel>();

        public NodeManageViewModel NodeManageViewModel => ServiceLocator.Current.GetInstance<NodeManageViewModel>();

        public ConfigViewModel ConfigViewModel => ServiceLocator.Current.GetInstance<ConfigViewModel>();
        public ModbusConfigurationViewModel ModbusConfigurationViewModel => ServiceLocator.Current.GetInstance<ModbusConfigurationViewModel>();

        public static void Cleanup()
        {
        }
    }
}
