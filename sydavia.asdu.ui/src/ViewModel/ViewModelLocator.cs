/*
 * Gives views one place to get their view models, all resolved from a single static Ninject
 * kernel. The static constructor loads ViewModelModules together with DesignModules when running
 * in the designer, and otherwise with RuntimeModules, so the same view model types get design or
 * real services. Each property asks the kernel on every get, so what comes back depends on the
 * binding scope. Singletons return the same instance, thread-scoped bindings one instance per
 * thread, and unbound concrete types a fresh instance. The static Cleanup walks a fixed set of
 * these view models.
 */
using System;
using System.Collections.Generic;
using sydavia.asdu.common.Interfaces;
using MessageHubAgent;
using MessageHubAgent.Messaging;
using MessageHubCommon;
using sydavia.asdu.ui.Model;
using sydavia.common.ui.Model;
using sydavia.asdu.common;
using sydavia.asdu.common.Security;
using sydavia.asdu.ui.ViewModel.Configuration;
using GalaSoft.MvvmLight;
using Ninject;
using Ninject.Modules;
using sydavia.asdu.ui.Design;
using sydavia.cloud.common;
using sydavia.common.ui.Design;
using sydavia.common.ui.ViewModel;
using sydavia.historianclient;

namespace sydavia.asdu.ui.ViewModel
{
   /// <summary>
   /// This class contains static references to all the view models in the
   /// application and provides an entry point for the bindings.
   /// </summary>
   public class ViewModelLocator
   {
      private static readonly IKernel Kernel;

      static ViewModelLocator()
      {
         // The design-mode check runs once for the type's lifetime, so the kernel's modules are
         // fixed from then on.
         Kernel = ViewModelBase.IsInDesignModeStatic ? new StandardKernel(new ViewModelModules(), new DesignModules()) : new StandardKernel(new ViewModelModules(), new RuntimeModules());
      }

      public MainViewModel Main => Kernel.Get<MainViewModel>();
      public NotifyViewModel NotifyIcon => Kernel.Get<NotifyViewModel>();
      public ConfigurationViewModel Configuration=> Kernel.Get<ConfigurationViewModel>();
      public SoftwarePageViewModel SoftwareSimple => Kernel.Get<SoftwarePageViewModel>();
      public PackagePageViewModel PackagePage => Kernel.Get<PackagePageViewModel>();
      public SettingsPageViewModel Settings => Kernel.Get<SettingsPageViewModel>();
      public AboutViewModel About => Kernel.Get<AboutViewModel>();
      public NoticesViewModel Notices => Kernel.Get<NoticesViewModel>();
      public ApplicationInformationViewModel AppInfo => Kernel.Get<ApplicationInformationViewModel>();
      public IPackageInstaller PackageInstaller => Kernel.Get<IPackageInstaller>();
      /// <summary>
      /// The runtime modules bind SoftwareProvider to both ISoftwareProvider and
      /// INotificationService in one singleton binding, so this yields that same provider instance.
      /// The design modules bind no INotificationService.
      /// </summary>
      internal IEnumerable<INotificationService> NotificationServices => Kernel.GetAll<INotificationService>();
      /// <summary>
      /// The event viewer and test notification view models are not bound, so each get makes a new
      /// one; the last one a view got is kept for Cleanup.
      /// </summary>
      private static EventViewerViewModel _eventViewer;
      private static TestNotificationViewModel _testNotification;
      public EventViewerViewModel EventViewer => _eventViewer = Kernel.Get<EventViewerViewModel>();
      public NotificationControlViewModel NotificationContext => Kernel.Get<DesignNotificationContextProvider>()?.Model;
      public static bool IsDebugMode { get; set; } = false;

      public TestNotificationViewModel TestNotificationViewModel =>
         _testNotification = Kernel.Get<TestNotificationViewModel>();
      /// <summary>
      /// Cleanup resolves the singletons in this order, so a view model not yet created is
      /// constructed here only to be cleaned up; of the event viewer and test notification view
      /// models, only the last ones the views got are cleaned.
      /// </summary>
      public static void Cleanup()
      {
         Kernel.Get<NotifyViewModel>().Cleanup();
         Kernel.Get<MainViewModel>().Cleanup();
         Kernel.Get<ConfigurationViewModel>().Cleanup();
         Kernel.Get<SettingsPageViewModel>().Cleanup();
         _eventViewer?.Cleanup();
         Kernel.Get<SoftwarePageViewModel>().Cleanup();
         Kernel.Get<PackagePageViewModel>().Cleanup();
         _testNotification?.Cleanup();
      }
   }

   public class ViewModelModules : NinjectModule
   {
      /// <summary>
      /// Singleton view models are shared by every view that resolves them. About, Notices and
      /// ApplicationInformation are thread-scoped, so each thread gets its own, and
      /// ViewModelLocator.Cleanup cleans none of these three.
      /// </summary>
      public override void Load()
      {
         this.Bind<NotifyViewModel>().ToSelf().InSingletonScope();
         this.Bind<ConfigurationViewModel>().ToSelf().InSingletonScope();
         this.Bind<PackagePageViewModel>().ToSelf().InSingletonScope();
         this.Bind<SoftwarePageViewModel>().ToSelf().InSingletonScope();
         this.Bind<AboutViewModel>().ToSelf().InThreadScope();
         this.Bind<NoticesViewModel>().ToSelf().InThreadScope();
         this.Bind<ApplicationInformationViewModel>().ToSelf().InThreadScope();
         
         this.Bind<SettingsPageViewModel>().ToSelf().InSingletonScope();
         this.Bind<MainViewModel>().ToSelf().InSingletonScope();
      }
   }

   public class RuntimeModules : NinjectModule
   {
      public override void Load()
      {
         // The factory itself is the singleton; each call with a name builds a new Logger.
         this.Bind<Func<string, ILogger>>().ToMethod(ctx => name => new Logger(name)).InSingletonScope();
         
         // Has no scope, so each resolve builds a new FileValidationTools.
         this.Bind<IFileValidation>().To<FileValidationTools>();
         // ToMethod with singleton scope calls ReleaseNavigation once, on the first resolve, and
         // reuses its result.
         this.Bind<INavigationService>().ToMethod(_ => NavigationRegistration.ReleaseNavigation()).InSingletonScope();
         this.Bind<INoticeProvider>().To<NoticeProvider>().InSingletonScope();
         this.Bind<IMessageClientFactory>().To<SignalRMessageClientFactory>().InSingletonScope();
         
         // The string constructor parameter gets the value SoftwareProviderAgent, and one
         // singleton serves both interfaces.
         this.Bind<ISoftwareProvider, INotificationService>().To<SoftwareProvider>().InSingletonScope().WithConstructorArgument(typeof(string), "SoftwareProviderAgent");
         
         this.Bind<IPackageInstaller>().To<PackageInstaller>().InSingletonScope();
         this.Bind<IArchiveService>().To<MultiRepositoryArchiveService>().InSingletonScope();
         this.Bind<IIotConfiguration>().To<IotConfigurationManager>().InSingletonScope();
         this.Bind<ISchedulerConfigurationService>().To<IniSchedulerConfigurationService>().InSingletonScope();
         // Not a singleton: every resolve creates a new subscriber with HistorianDataAgent as its
         // string argument, and OnUiThread below is likewise built anew each time.
         this.Bind<IHistorianSubscriber>().To<HistorianSubscriber>().WithConstructorArgument(typeof(string), "HistorianDataAgent");
         this.Bind<IOnUiThread>().To<OnUiThread>();
      }
   }

   public class DesignModules : NinjectModule
   {
      public override void Load()
      {
         // Designer replacements for the runtime services. DesignNotificationContextProvider is
         // bound only here, as a singleton, so NotificationContext reads the Model of one shared
         // provider.
         this.Bind<INavigationService>().To<DesignNavigationService>().InSingletonScope();
         this.Bind<INoticeProvider>().To<DesignNoticeProvider>().InSingletonScope();
         this.Bind<Func<string, ILogger>>().ToMethod(ctx => name => new DesignLogger()).InSingletonScope();
         this.Bind<DesignNotificationContextProvider>().To<DesignNotificationContextProvider>().InSingletonScope();
         this.Bind<ISoftwareProvider>().To<DesignSoftwareProvider>().InSingletonScope();
         this.Bind<IPackageInstaller>().To<DesignPackageInstaller>().InSingletonScope();
         this.Bind<IHistorianSubscriber>().To<DesignHistorianClientAgent>().InSingletonScope();
         this.Bind<IOnUiThread>().To<OnUiThread>();
      }
   }
}
