/*
 * Wraps a certificate file as an X509Certificate that a view can bind to and delete. The
 * constructor loads the certificate from the file's full path and copies its path, its name and
 * the certificate's Subject into bindable properties. DeleteCertificateCommand asks for
 * confirmation through the ContentDialogService. It then deletes the file and removes this
 * instance from the CertificateViewModel's CertificateList, with both services located through
 * ServiceLocator.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Input;
using Wpf.Ui;
using CommonServiceLocator;
using System.ComponentModel;
using OpcUaGateway.ViewModel;
using Wpf.Ui.Controls;
using Wpf.Ui.Extensions;

namespace OpcUaGateway.Entity
{
    /// <summary>
    /// x509文件数据
    /// </summary>
    public class OblaRexX509Certificate:X509Certificate, INotifyPropertyChanged
    {

        private string fullFileName;

        /// <summary>
        /// 完整文件名
        /// </summary>
        public string FullFileName
        {
            get { return fullFileName; }
            // Assigned directly, so changing it raises no PropertyChanged event, unlike FileName
            // and SubjectMark.
            set { fullFileName = value; }
        }

        private string fileName;

        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName
        {
            get { return fileName; }
            set { SetProperty(ref fileName, value); }
        }

        private string subjectMark;

        /// <summary>
        /// 区分不同配置
        /// </summary>
        public string SubjectMark
        {
            get { return subjectMark; }
            set { SetProperty(ref subjectMark, value); }
        }


        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="file"></param>
        public OblaRexX509Certificate(FileInfo file) : base(file.FullName)
        {
            this.FullFileName = file.FullName;
            this.FileName = file.Name;
            this.SubjectMark = Subject;
        }


        /// <summary>
        /// Each read creates a new command object wrapping DeleteCert.
        /// </summary>
        public ICommand DeleteCertificateCommand => new AnotherCommandImplementation(DeleteCert);

        /// <summary>
        /// The command parameter becomes the dialog content, and only the Primary result deletes;
        /// any other result leaves the file and the list as they are. Any exception from the
        /// dialog, the file delete or the list removal is written to the console instead of
        /// propagating.
        /// </summary>
        async void DeleteCert(object e)
        {
            try
            {
                var result = await ServiceLocator.Current.GetInstance<ContentDialogService>()
                    .ShowSimpleDialogAsync(
                        new SimpleContentDialogCreateOptions()
                        {
                            Title = "删除证书",
                            Content = e,
                            PrimaryButtonText = "确定",
                            CloseButtonText = "取消"
                        });

                switch (result)
                {
                    case ContentDialogResult.Primary:
                        // The file is deleted before the list entry is removed, so if the deletion
                        // throws, the certificate stays listed.
                        File.Delete(FullFileName);
                        ServiceLocator.Current.GetInstance<CertificateViewModel>().CertificateList.Remove(this);
                        break;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        } 

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns false and raises nothing when the new value equals the current one under the
        /// type's default equality; otherwise it stores the value and raises PropertyChanged with
        /// the caller's property name.
        /// </summary>
        protected virtual bool SetProperty<T>(ref T member, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(member, value))
                return false;

            member = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
