using System.Windows;

namespace GameFriend;

public partial class App : Application
{
}
