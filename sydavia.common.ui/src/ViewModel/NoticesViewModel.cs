/*
 * Lists third-party notices from an injected provider. On request it opens a notice file with its
 * default program, but only when the file exists and its first line equals its own name without
 * extension.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using sydavia.common.ui.Model;
using GalaSoft.MvvmLight.CommandWpf;

namespace sydavia.common.ui.ViewModel
{
    public class NoticesViewModel : NavigableViewModel
    {
        public ICollection<NoticeInfo> NoticesCollection { get; }
        public RelayCommand<string> OpenLicenseCommand { get; }

        public NoticesViewModel(INoticeProvider noticeProvider)
        {
            // The provider is asked once, at construction; later changes are not picked up.
            NoticesCollection = noticeProvider.GetNotices();
            OpenLicenseCommand = new RelayCommand<string>(OpenNotice);
        }

        private static void OpenNotice(string fileLocation)
        {
            if (!File.Exists(fileLocation))
            {
                return;
            }

            try
            {
                using (var file = File.OpenText(fileLocation))
                {
                    var firstLine = file.ReadLine();
                    var licenseFilename = Path.GetFileNameWithoutExtension(fileLocation);

                    // Example.txt opens only if its first line is exactly "Example", with case
                    // counted. An empty file gives a null line, and the resulting exception is
                    // caught below, so nothing opens.
                    if (!firstLine.Equals(licenseFilename))
                    {
                        return;
                    }
                }

                // Started after the reader is disposed, so the file is no longer held open.
                Process.Start(fileLocation);
            }
            catch (Exception)
            {
                // Just don't load. 
            }
        }
    }
}
