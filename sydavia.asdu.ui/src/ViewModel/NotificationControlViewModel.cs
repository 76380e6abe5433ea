/*
 * Holds the title, message and kind of one software notification for binding; each setter raises
 * PropertyChanged only when the new value differs.
 */
using sydavia.asdu.common.Enums;
using GalaSoft.MvvmLight;

namespace sydavia.asdu.ui.ViewModel
{
  public class NotificationControlViewModel : ViewModelBase
  {
    private string _title;
    private string _message;
    private SoftwareNotificationType _type;

    public string Title
    {
      get { return _title; }
      set { Set(ref _title, value); }
    }

    public string Message
    {
      get { return _message; }
      set { Set(ref _message, value); }
    }

    public SoftwareNotificationType Type
    {
      get { return _type; }
      set { Set(ref _type, value); }
    }
  }
}
