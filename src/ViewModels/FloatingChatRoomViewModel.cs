/*
 * View model for a floating item that stands for one chat room. It exposes the room's name and
 * sequence, a background brush whose colour changes while the room is flagged as blinking, and a
 * command that opens the room's chat window through the main window's model.
 */
using System.Windows.Input;
using System.Windows.Media;
using Messenger.Commands;
using Messenger.Models;
using Messenger.Views;

namespace Messenger.ViewModels
{
  public class FloatingChatRoomViewModel : ViewModelBase
  {
    // ================================================================================
    // Variables
    // ================================================================================
    private bool _isBlink;
    private string _roomName;
    private string _roomSeq;
    public ICommand _openChatRoom;

    // ================================================================================
    // Properties
    // ================================================================================
    public string BackgoundHex
    {
      get
      {
        // Gives white normally and light blue while IsBlink is true; Background turns this string
        // into a brush.
        if (!IsBlink)
        {
          return "#ffffff";
        }
        else
        {
          return "#D9F0FC";
        }
      }
    }

    public Brush Background
    {
      get
      {
        // Builds a new brush on every read, so a binding refreshed by the IsBlink setter gets the
        // current colour.
        return (SolidColorBrush)(new BrushConverter().ConvertFrom(BackgoundHex));
      }
    }

    public bool IsBlink
    {
      get
      {
        return _isBlink;
      }
      set
      {
        // Background is computed from IsBlink, so it changes with it.
        if (SetProperty(ref _isBlink, value))
          OnPropertyChanged("Background");
      }
    }

    public string RoomName
    {
      get
      {
        return _roomName;
      }
      set
      {
        SetProperty(ref _roomName, value);
      }
    }

    public string RoomSeq
    {
      get
      {
        return _roomSeq;
      }
      set
      {
        SetProperty(ref _roomSeq, value);
      }
    }

    // ================================================================================
    // Icommands Event
    // ================================================================================
    public ICommand OpenChatRoom
    {
      get
      {
        // Creates the command on first access and caches it in _openChatRoom, so every read
        // returns the same instance.
        return _openChatRoom ?? (_openChatRoom = new DelegateCommand(delegate ()
        {
          MainWindow mainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;
          // RoomSeq is read when the command runs rather than when it is created, so a later
          // change to RoomSeq opens that room.
          mainWindow.MainWindowModel.CreateChatWindow(RoomSeq, false, true, false, false, false, "", "", "", null, true);
        }));
      }
    }

    // ================================================================================
    // Constructor
    // ================================================================================
    public FloatingChatRoomViewModel(string roomSeq, string roomName, bool isBlink)
    {
      _roomSeq = roomSeq;
      _roomName = roomName;
      // Set through the property, unlike the other two fields, so the starting blink state passes
      // through the same setter as later changes.
      IsBlink = isBlink;
    }
  }
}
