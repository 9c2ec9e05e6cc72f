using System;
using System.Windows;
using System.Windows.Controls;

namespace Messenger.ViewModels
{
    class CallerMemberNameAttribute : Attribute
    {
        public CallerMemberNameAttribute()
        { 
        }
    }
}
