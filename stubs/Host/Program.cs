// Stand-in for the phone platform's project (Android/iOS): registers the Bluetooth adapter, starts the app,
// prints the current page as text and reads a user's commands from standard input, one a line:
// "tap TEXT" clicks a button, "select N" selects the Nth item of the list, "back" pops the page, "show" shows it.
using System;
using System.Collections.Generic;
using System.Linq;
using Elvovan;
using Microcharts.Forms;
using Plugin.BluetoothClassic.Abstractions;
using Xamarin.Forms;

DependencyService.RegisterSingleton<IBluetoothAdapter>(new BluetoothAdapter());
var navigationPage = (NavigationPage) new App().MainPage;
// The stub's NavigationPage does not call OnAppearing on its root page, so the host does it here.
navigationPage.CurrentPage.SendAppearing();
Show();

string command;
while ((command = Console.ReadLine()) != null)
{
    var elements = All(navigationPage.CurrentPage).ToList();
    if (command.StartsWith("tap "))
    {
        // Disabled buttons are skipped, as a disabled button on a device ignores taps.
        var button = elements.OfType<Button>().FirstOrDefault(b => b.Text == command[4..] && b.IsEnabled);
        if (button == null) Console.WriteLine("No enabled button: " + command[4..]);
        else button.SendClicked();
    }
    else if (command.StartsWith("select "))
    {
        var listView = elements.OfType<ListView>().FirstOrDefault();
        var items = listView?.ItemsSource?.Cast<object>().ToList() ?? [];
        if (int.TryParse(command[7..], out var number) && number >= 1 && number <= items.Count)
            listView.SelectedItem = items[number - 1];
        else Console.WriteLine("No item: " + command[7..]);
    }
    else if (command == "back") await navigationPage.PopAsync();
    else if (command != "show") Console.WriteLine("Unknown command: " + command);

    Show();
}

void Show()
{
    foreach (var element in All(navigationPage.CurrentPage))
    {
        switch (element)
        {
            case Page page when page.Title != null:
                Console.WriteLine($"===== {page.Title} =====");
                break;
            case Label label:
                Console.WriteLine(label.Text);
                break;
            case Button button:
                Console.WriteLine($"[{button.Text}]" + (button.IsEnabled ? "" : " (disabled)"));
                break;
            case Image image:
                Console.WriteLine($"<image {image.Source}>");
                break;
            case ChartView chartView:
                Console.WriteLine(string.Join(" ", chartView.Chart.Entries.Select(e => $"{e.Value}({e.ValueLabel})")));
                break;
            case ListView listView:
                foreach (var item in listView.ItemsSource ?? Array.Empty<object>())
                {
                    var cell = (TextCell) listView.ItemTemplate.CreateContent();
                    cell.BindingContext = item;
                    Console.WriteLine($"{cell.Text} - {cell.Detail}");
                }
                break;
            case Layout layout when layout.BackgroundColor != default:
                Console.WriteLine($"(background {layout.BackgroundColor})");
                break;
        }
    }
}

static IEnumerable<BindableObject> All(BindableObject element) =>
    element.LogicalChildren.SelectMany(All).Prepend(element);
